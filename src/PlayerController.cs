/*
 * Runs the player's unit in play. Start caches the mouse ray mask and refreshes the HUD, and for a
 * playing unit it starts two coroutines: one ticks regeneration, lava damage and the tutorial, the
 * other steers auto hunt. Update caches the model, animator and hand transforms when they appear,
 * then reads input, applies charge velocity and avoidance priority, and begins object interactions
 * when the current target comes into range. Interactions chain StartMotion, AnimMotion (applies
 * the effect and marks it done) and AnimStartMotion (repeats or releases), sharing mode,
 * currTarget, carryUnit, motionType and doneMotion. The teleport and finish methods move mode into
 * and out of FINISHED, and CheckInput ignores all input while it is FINISHED.
 */
using UnityEngine;
using UnityEngine.AI;
using System.Collections;

public class PlayerController : UnitController {

	private const float BARE_HANDS_SPEED = 1.0f;	// meters per second
	private const float NORMAL_MOVE_SPEED = 6.0f;
	
	/// <summary>
	/// MouseTarget ignores drag destinations closer than this on the ground plane.
	/// </summary>
	private const float MIN_NAV_MOVE = 0.2f;
	/// <summary>
	/// SetShortMove scales speed linearly below this distance; for example, 0.5 m gives half of
	/// NORMAL_MOVE_SPEED before buffs and slows.
	/// </summary>
	private const float FULL_NAV_MOVE = 1.0f;		// distance from accessiblity to move fast
	/// <summary>
	/// The point is set again every frame while a key is held, so the agent keeps walking without
	/// ever reaching it.
	/// </summary>
	private const float KEY_NAV_MOVE = 1.0f;		// distance from keypress to move point
	/// <summary>
	/// A down click on ground targets the closest enemy if that enemy is within this many meters of
	/// the hit point.
	/// </summary>
	private const float CLICK_HIT_SIZE = 1.2f;		// auto target combat if near click

	/// <summary>
	/// Update uses this value while the agent has a path and moves faster than 1 m/s, and
	/// STOPPED_NAV_PRI otherwise; SetShortMove also sets it on every move order.
	/// </summary>
	private const int PLAYER_NAV_PRI = 50;			// player priority to force the others around
	private const int STOPPED_NAV_PRI = 10;			// lower than enemy priority when stopped
	private const int CHARGE_NAV_PRI = 10;			// special over players and enemies (can't backtrack)
	/// <summary>
	/// Maximum travel of Charge and CrushLeap attacks before the NavMesh raycast shortens it.
	/// </summary>
	private const float CHARGE_DIST = 6.0f;

	private const float MAX_RAY_LENGTH = 100.0f;	// should be enough for all cases, including portal puzzle

	/// <summary>
	/// StartMotion writes the numeric value to the animator's motion number, so the order of
	/// members must match the animator's numbering.
	/// </summary>
	public enum MotionType {
		None,
		PickUp,
		ItemHit,
		ItemSwing,
		ItemDig,
		ItemDown,
		ItemCarve
	}
	
	/// <summary>
	/// CheckTutorial steps through these in order, showing each message once; None stops the
	/// checks.
	/// </summary>
	public enum TutorialStage {
		None,
		Attack,
		UseAbility,
		Potion,
		EndPortal,
		AllStars
	}

	/// <summary>
	/// Set by StartMotion and read by AnimMotion to pick the effect.
	/// </summary>
	private MotionType motionType;
	/// <summary>
	/// Set by AnimMotion; AnimStartMotion only repeats or releases a motion after this is true.
	/// </summary>
	private bool doneMotion;
	
	[HideInInspector] public UMAMaker umaMaker;
	/// <summary>
	/// Changed only through SetCarryUnit so the hand item stays in step; ItemHit effects and the
	/// default interaction need it non-null.
	/// </summary>
	[HideInInspector] public UnitController carryUnit;

	/// <summary>
	/// Layers hit by the mouse ray: terrain, enemies and enemy objects.
	/// </summary>
	private int rayMask;

	// performance caches
	private Transform uma;
	/// <summary>
	/// Shown and hidden by SetVisible.
	/// </summary>
	private Transform umaRoot;

	/// <summary>
	/// Child effect that exists only while lava damage applies; TimeStats destroys it once the
	/// player is out of lava.
	/// </summary>
	private Transform lavaCloud;
	/// <summary>
	/// Created on the first SetVisible call and shown while the model is hidden.
	/// </summary>
	private Transform disguise;

	/// <summary>
	/// While mode is ATTACK and chargeTime is above zero, Update writes this to the agent every
	/// frame and skips the priority change, so CHARGE_NAV_PRI stays in force.
	/// </summary>
	private Vector3 chargeVelocity;
	private float chargeTime;

	/// <summary>
	/// Set only by a down click that hits no unit, so holding the button after clicking an enemy
	/// does not turn into a drag move.
	/// </summary>
	private bool allowDragMove;

	// targeted action
	private bool targetedAction;

	// auto attack engagement
	private UnitController followerEnemy;

	// turtorial helpers
	private TutorialStage nextTutorial = TutorialStage.None;

	// hunter
	private bool autoHunt;		// if player chooses

	/// <summary>
	/// The ray mask is built from layer names once; the coroutines start only when playing is set
	/// at this point.
	/// </summary>
	void Start() {
		rayMask = LayerMask.GetMask("Terrain", "Enemy", "EnemyObject");
		
		umaMaker = GetComponent<UMAMaker> ();

		if (this == PlayerManager.current) {
			// keep the movement matching the UI
			transform.localRotation = GameManager.cameraDir;
		}

		normalSpeed = NORMAL_MOVE_SPEED;

		HudController.UpdateHealth (this);
		HudController.UpdateEnergy (this);
		HudController.UpdateMana (this);

		// Campaign stages whose tutorial is still pending begin the sequence at Attack.
		if (playing) {
	        if ( GameManager.IsCampaignStage() && TutorialSystem.IsReady( TutorialSystem.ID.Campaign ) ) {
	        	// already shown the cave message
	        	nextTutorial = TutorialStage.Attack;
	        }
		
            StartCoroutine( TimeStats() );
			StartCoroutine( AutoHunter() );
		}
	}
	
	void Update() {
		// These lookups repeat each frame until a child named UMA and its Root exist, so they pick
		// up a model that is built later.
		if (uma == null) {
			uma = transform.Find("UMA");
		}
		if (umaRoot == null && uma != null) {
			umaRoot = uma.Find("Root");
		}
	
		// Root motion is turned off so the animator does not move the transform, leaving position
		// to the nav agent; dual wield is set once stats are present.
		if (anim == null && uma != null) {
			anim = uma.GetComponent<Animator>();
			if (anim != null) {
				anim.applyRootMotion = false;
				if (stats != null) {
					anim.SetBool (Names.AnimDualWield, stats.dualWielding);
				}
			}
		}

		// A null missileSpawn, such as after UpdateAnimations, makes this choose again: a bow
		// shoots from the left hand, and anything else from the right hand with the left as the
		// off-hand spawn.
		if (missileSpawn == null && umaMaker.leftHand != null) {
			PlayerBags pb = PlayerManager.bags;
			Item mainItem = pb.EquippedItem(EquipLocn.MAIN_HAND);
			if (mainItem != null && mainItem.type.id == ItemType.Id.Bow) {
				missileSpawn = umaMaker.leftHand;
			} else {
				missileSpawn = umaMaker.rightHand;
				missileOffSpawn = umaMaker.leftHand;
			}
		}

		// while this unit is active
		if (playing && health > 0) {
			CheckInput();
			
			TargetUpdate();

			// The charge velocity is applied again each frame so the agent's own steering does not
			// replace it, until chargeTime runs out.
			if (mode == Mode.ATTACK && chargeTime > 0.0f) {
				// keep forward move, but on top
				nav.velocity = chargeVelocity;
				chargeTime -= Time.deltaTime;
			} else {
				// A squared speed above 1 means faster than 1 m/s.
				int newPri = (nav.hasPath && nav.velocity.sqrMagnitude > 1.0f) ? PLAYER_NAV_PRI : STOPPED_NAV_PRI;
				if (nav.avoidancePriority != newPri) {
					nav.avoidancePriority = newPri;
				}
			}
			
			// Stunned or busy units skip interactions; pickups start within 0.5 m, and live switch
			// objects go to CheckSwitchObj.
			if (mode != Mode.STUN && mode != Mode.MOTION &&
					currTarget != null ) {

				// hit logic for target
				if (currTarget.stats.build == UnitStats.Build.PickUpObj && !((SwitchController)currTarget).disabled) {
					float dist = TargetDist();
					if (dist < 0.5f) {
						StartMotion( MotionType.PickUp );
					}
				} else if (currTarget.stats.build == UnitStats.Build.SwitchObj && currTarget.health > 0) {
					CheckSwitchObj();
				}
			}
		
			AnimUpdate();
		}
	}
	
	/// <summary>
	/// Looks up the target's group and, within that group's range, starts its interaction and
	/// returns true; AnimStartMotion uses a false result to release the unit to IDLE.
	/// </summary>
	private bool CheckSwitchObj() {
		float dist = TargetDist();
		switch( EnemyInfo.GetGrp(currTarget.stats.type) ) {
		case UnitType.HelpBook:
			if (dist < 1.5f) {
				StopMove();
				SetTarget( null );
				HudController.inst.ShowHelpBook();
				return true;
			}
			break;
		case UnitType.MineBlockage:
			// Only LabyrinthBlock (3.2 m) and MineBlockage (3 m) react in this group, and both
			// need carryUnit before AnimMotion applies the hit.
			if (currTarget.stats.type == UnitType.LabyrinthBlock) {
				if (dist < 3.2f) {
					StartMotion (MotionType.ItemHit);
					return true;
				}
			} else if (currTarget.stats.type == UnitType.MineBlockage) {
				if (dist < 3f) {
					StartMotion (MotionType.ItemHit);
					return true;
				}
			}
			break;
		case UnitType.MineCart:
			// show each time you get close to shop
			if (dist < 2.5f || (currTarget.stats.type != UnitType.MineCart && dist < 4f)) {
				SwitchController sc = (SwitchController)currTarget;
				StopMove();
				SetTarget( null );
				IdleMineController.inst.ClickStore(sc);
				return true;
			}
			break;
		case UnitType.MineTree:
			if (dist < 1f) {
				// IdleMineController decides which gather motion fits this target.
				MotionType motionType = IdleMineController.inst.StartGather( currTarget );
				StartMotion( motionType );
				return true;
			}
			break;
		case UnitType.MineGold:
			if (dist < 1f) {
				// The yield text is indexed by the type's offset from GoldRock, so GoldRock itself
				// reads element 0.
				string rockInfo = MineZoneController.rockYields[(int)currTarget.stats.type - (int)UnitType.GoldRock];
				StopMove();
				SetTarget( null );
				GameManager.ShowMessage("Mining Rocks", "The workers will mine the rocks.\nThis rock will give " + rockInfo + ".");
				return true;
			}
			break;
		case UnitType.GateSwitch:
			if (dist < 5f) {
				StopMove();
				SetTarget( null );
				if (RoyalDragonController.inst != null) {
					RoyalDragonController.inst.HitGate( (SwitchController)currTarget );
				}
				return true;
			}
			break;
		case UnitType.Incubator:
			if (dist < 1.5f) {
				// Without a carried unit the None motion stops the player and clears the target,
				// then the incubator is reported; with one, an ItemHit motion starts.
				StartMotion( carryUnit != null ? MotionType.ItemHit : MotionType.None );
				if (carryUnit == null) {
					if (RoyalDragonController.inst != null) {
						RoyalDragonController.inst.ReportIncubator();
					}
				}
				return true;
			}
			break;
		default:
			// subclass
			if (carryUnit != null && dist < 1.1f) {
				StartMotion( MotionType.ItemHit );
				return true;
			}
			break;
		}
		return false;
	}
	
	/// <summary>
	/// Stops movement and enters MOTION facing the target, or with None just clears the target. The
	/// trigger fires only when entering MOTION; while already in MOTION only the motion number
	/// changes. Uses anim unchecked, so Update must already have found the animator.
	/// </summary>
	public void StartMotion( MotionType motionType ) {
		bool startAnim = ( mode != Mode.MOTION );
		
		StopMove();

		if (motionType == MotionType.None) {
			SetTarget( null );
			return;
		}

		// face target so facing rule works when back at rest
		if (currTarget != null) {
			LookTowards( currTarget.transform.position );
		}

		// rotate for the dig direction
		if (motionType == MotionType.ItemDig) {
			// The dig turn of 45 degrees is added after facing the target.
			transform.localRotation *= Quaternion.AngleAxis( 45.0f, Vector3.up );
		}

		this.motionType = motionType;
		mode = Mode.MOTION;
		doneMotion = false;
		anim.SetInteger( Names.AnimMotionNum, (int)motionType );

		if (startAnim) {
			anim.SetTrigger( Names.AnimMotion );
		}
	}
	
	/// <summary>
	/// Applies the current motion's effect and marks it done. For ItemHit the first live controller
	/// wins: mine, then labyrinth, then dragon, then puzzle. Only the puzzle branch and PickUp
	/// clear the target, so the others can repeat through AnimStartMotion.
	/// </summary>
	public void AnimMotion() {
		doneMotion = true;
		switch(motionType) {
		case MotionType.PickUp:
			if (currTarget != null) {
				// let post handler lock and idle until target is gone
				SetCarryUnit( currTarget );
				SetTarget( null );
			}
			break;
		case MotionType.ItemHit: 
			if (currTarget != null && carryUnit != null) {
				if (IdleMineController.inst != null) {
					IdleMineController.inst.HitBlockage( currTarget as SwitchController );
				} else if (LabyrinthController.inst != null) {
					LabyrinthController.inst.HitBlock( currTarget as SwitchController );
				} else if (RoyalDragonController.inst != null ) {
					RoyalDragonController.inst.HitIncubator( currTarget as SwitchController );
				} else {
					if (Puzzle.curr != null) {
						Puzzle.curr.PuzzleUpdate( currTarget, carryUnit );
					}
					SetTarget(null);
				}
			}
			break;
		case MotionType.ItemSwing:
		case MotionType.ItemDig:
		case MotionType.ItemDown:
		case MotionType.ItemCarve:
			if (currTarget != null && IdleMineController.inst != null) {
				IdleMineController.inst.Gather( (SwitchController)currTarget );
			}
			break;
		}
	}
	
	/// <summary>
	/// After AnimMotion, returns to IDLE if the target is gone or dead, or if CheckSwitchObj finds
	/// nothing to do; otherwise CheckSwitchObj has already restarted the motion without a new
	/// trigger.
	/// </summary>
	public void AnimStartMotion() {
		if (mode == Mode.MOTION && doneMotion ) {
			if (currTarget == null || currTarget.health <= 0 ||	!CheckSwitchObj()) {
				mode = Mode.IDLE;			// release
			}
		}
	}
	
	// change items on hands
	public void SetCarryUnit( UnitController unit ) {
		// Passing null clears the hand item.
		carryUnit = unit;
		umaMaker.SetCarryItem( carryUnit != null ? carryUnit.transform : null );
	}

	// regen, lava, show hud
	private IEnumerator TimeStats() {
		// Each 0.5 s tick adds 1% of max health, 2.5% of energy and 0.5% of mana, or 2%, 5% and 1%
		// per second, scaled by the regen buffs as they stand when the coroutine starts.
		float period = 0.5f;
		float healthRate = stats.maxHealth * 0.02f * period * (1f + AbilityInfo.CalcBuff (AbilityInfo.Buff.HealthRegen));
		float energyRate = stats.maxEnergy * 0.05f * period * (1f + AbilityInfo.CalcBuff (AbilityInfo.Buff.EnergyRegen));
		float manaRate = stats.maxMana * 0.01f * period * (1f + AbilityInfo.CalcBuff (AbilityInfo.Buff.ManaRegen));
		float healthRemain = 0f;
		float energyRemain = 0f;
		float manaRemain = 0f;
		UnitStats.Attack lavaAttack = new UnitStats.Attack();
		// Lava applies only on Plain stages from 6 upward and deals 1% of max health per tick;
		// elsewhere maxDamage stays 0 and lava is off.
		if (GameManager.stageType == GameManager.StageType.Plain && GameManager.stage >= 6) {
			lavaAttack.minDamage = (long)(stats.maxHealth * 0.02f * period);
			lavaAttack.maxDamage = lavaAttack.minDamage;
		}

		WaitForSeconds periodWait = new WaitForSeconds(period);
		while (true) {
			// valid stats and not game over
            yield return periodWait;
            
            // A dead unit skips the tick but the loop keeps running.
            if (health <= 0) {
            	continue;
            }
            
            // Below a height of 2.5 the player takes lava damage and gets no regeneration that
            // tick.
            if (lavaAttack.maxDamage > 0 && transform.position.y < 2.5f) {
            	if (lavaCloud == null) {
            		MissileManager.MissileType missType = MissileManager.MissileType.FireCloud;
            		// Stage 6 uses a poison cloud, stage 10 an ice cloud, and other stages fire.
            		if (GameManager.stage == 6) {
            			missType = MissileManager.MissileType.PoisonCloud;
            		}
            		if (GameManager.stage == 10) {
            			missType = MissileManager.MissileType.IceCloud;
            		}
		            lavaCloud = Instantiate(GameManager.mm.missiles[(int)missType].transform, transform.position, transform.rotation);
		            lavaCloud.SetParent(transform);
		            lavaCloud.localPosition = new Vector3 (0f, 0.6f, 0f);
		            lavaCloud.localScale = new Vector3 (1f, 1.5f, 1f);
		            lavaCloud.gameObject.layer = LayerMask.NameToLayer("Default");
            	}
            	TakeHit(null, lavaAttack);
            } else {
            	if (lavaCloud != null) {
            		Destroy(lavaCloud.gameObject);
            		lavaCloud = null;
            	}

				// Idle units regenerate double, but only the whole part of the accumulated amount
				// is doubled.
				int healFactor = (mode == Mode.IDLE) ? 2 : 1;
				
	            // Fractions accumulate between ticks: at a rate of 0.3 per tick, the fourth tick
	            // reaches 1.2, adds 1 (2 when idle) and keeps 0.2. Reaching max clamps the value
	            // and drops the fraction.
	            if (health < stats.maxHealth) {
					healthRemain += healthRate;
					health += (long)healthRemain * healFactor;
					healthRemain -= (long)healthRemain;
					if (health >= stats.maxHealth) {
						health = stats.maxHealth;
						healthRemain = 0;
					}
		            healthBar.SetFill((float)health / stats.maxHealth);
		            HudController.UpdateHealth(this);
				}
	        
	            if (energy < stats.maxEnergy) {
					energyRemain += energyRate;
	            	energy += (long)energyRemain * healFactor;
					energyRemain -= (long)energyRemain;
					if (energy >= stats.maxEnergy) {
						energy = stats.maxEnergy;
						energyRemain = 0;
					}
		            HudController.UpdateEnergy(this);
		        }
	        
	            if (mana < stats.maxMana) {
					manaRemain += manaRate;
	            	mana += (long)manaRemain * healFactor;
					manaRemain -= (long)manaRemain;
					if (mana >= stats.maxMana) {
						mana = stats.maxMana;
						manaRemain = 0;
					}
		            HudController.UpdateMana(this);
		        }
		    }
		    
	        // The tutorial is checked on every tick that is not skipped for death, lava included.
	        if (nextTutorial != TutorialStage.None) {
	        	CheckTutorial();
	        }
        }
	}
	
	/// <summary>
	/// Each stage shows its box when its condition holds and moves on; Attack shows at once on the
	/// first tick.
	/// </summary>
	private void CheckTutorial() {
		switch (nextTutorial) {
		case TutorialStage.Attack:
			GameManager.ts.Show( TutorialTextBox.Position.Low, "To move, click on the ground.\nTo attack, click on enemies.", true );
			nextTutorial = TutorialStage.UseAbility;
			break;
		case TutorialStage.UseAbility:
			// The Attack message is hidden once the player attacks; the energy message waits for
			// the first kill.
			if (mode == Mode.ATTACK) {
				GameManager.ts.Hide();
			}
			
			// energy abilities recharge
			if (EnemyManager.totalKills >= 1) {
				Transform bar = HudController.inst.actionBar;
				// The energy icon is taken as the fifth child from the end of the action bar and
				// the potion as the last, so the bar's layout must keep those positions.
				Transform energyIcon = bar.GetChild(bar.childCount - 5);
				Transform energyBubble = HudController.inst.energyBubble.transform;
				// low is important for arrow to not collide with temp score bubble
				GameManager.ts.Show( TutorialTextBox.Position.Low, "The orange globe shows energy.\nClick on the 'Jab' ability icon\nto do a quick jab attack.", true )
					.AddArrow( energyIcon, true, 150f )
					.AddArrow( energyBubble, true, -120f );
				nextTutorial = TutorialStage.Potion;
			}
			break;
		case TutorialStage.Potion:
			// poition recharges with kills but also can be convenient after the stars
			if (EnemyManager.totalKills >= 4 || 
				(EnemyManager.totalKills >= 3 && health < 0.8f * stats.maxHealth)) {
				// don't show until after star counter shows up top
				Transform bar = HudController.inst.actionBar;
				Transform potionIcon = bar.GetChild(bar.childCount - 1);
				Transform healthBubble = HudController.inst.healthBubble.transform;
				GameManager.ts.Show( TutorialTextBox.Position.Low, "The red globe shows your health.\nClick on the red potion bottle to\nheal when your health is low.", true )
					.AddArrow( potionIcon, true, -150f )
					.AddArrow( healthBubble, true, 120f );
				nextTutorial = TutorialStage.EndPortal;
			}
			break;
		case TutorialStage.EndPortal:
			// The portal message comes at 5 kills and the stars message at 7; after that,
			// nextTutorial is None and checks stop.
			if (EnemyManager.totalKills >= 5) {
				GameManager.ts.Show( TutorialTextBox.Position.Low, "Find and kill the enemy mini-boss\nto open the end portal.", true );
				nextTutorial = TutorialStage.AllStars;
			}
			break;
		case TutorialStage.AllStars:
			if (EnemyManager.totalKills >= 7) {
				Transform starProgress = HudController.inst.progressBar.transform;
				GameManager.ts.Show( TutorialTextBox.Position.Low, "Kill more enemies to get up\nto 3 stars for better rewards\nwhen entering end portal.", true )
					.AddArrow( starProgress, true, -30f );
				// kickout and let player move hud if he wants
				nextTutorial = TutorialStage.None;
			}
			break;
		}
	}
	
	/// <summary>
	/// Keys 1 to 5 (Q as well as 5) map to action slots 0 to 4 in combat stages. A fresh click goes
	/// to MouseTarget, a held button drags unless stunned or the click started a targeted action,
	/// and otherwise keys move, Fire1 retargets, or an idle player picks a nearby enemy.
	/// </summary>
	void CheckInput() {
		if (mode == Mode.FINISHED) {
			return;
		}
		
		if (Input.anyKeyDown && GameManager.IsCombatStage()) {
			if (Input.GetKeyDown (KeyCode.Alpha1)) {
				GameManager.am.ClickedAction(0);
			}
			if (Input.GetKeyDown (KeyCode.Alpha2)) {
				GameManager.am.ClickedAction(1);
			}
			if (Input.GetKeyDown (KeyCode.Alpha3)) {
				GameManager.am.ClickedAction(2);
			}
			if (Input.GetKeyDown (KeyCode.Alpha4)) {
				GameManager.am.ClickedAction(3);
			}
			if (Input.GetKeyDown (KeyCode.Alpha5) || Input.GetKeyDown (KeyCode.Q)) {
				GameManager.am.ClickedAction(4);
			}
		}

		if (Input.GetMouseButtonDown(0)) {
			MouseTarget(true);
		} else if (Input.GetMouseButton(0)) {
			if (mode != Mode.STUN && !targetedAction) {
				MouseTarget(false);
			}
		} else {
			float hor = Input.GetAxisRaw("Horizontal");
			float ver = Input.GetAxisRaw("Vertical");
			if (hor != 0 || ver != 0) {
				// means player wants to move direction, so move to nav point in that direction
				Quaternion moveQuat = Quaternion.LookRotation(new Vector3(hor, 0, ver)) * GameManager.cameraDir;
				// -1 selects full speed.
				SetShortMove(-1);
				Move(transform.position + moveQuat * Vector3.forward * KEY_NAV_MOVE, false);
				SetTarget(null);
				// Manual movement and Fire1 cancel auto hunt.
				SetAutoHunt(false);
			} else if (Input.GetAxis("Fire1") != 0) {
				// attack cycle (nonmoving)
				if (currTarget == null || currTarget.health <= 0 ||
						Time.time > targetTime + 0.5f) {
					AutoTarget(agroRange, false);
				}
				SetAutoHunt(false);
			} else if (mode == Mode.IDLE) {
				// passive attack
				float range = attackRange;
				// With a missile queued, the passive range becomes 8 plus half of currRangeAdj
				// instead of attackRange.
				if (GameManager.am.QueuedMissile() != MissileManager.MissileType.None) {
					range = 8f + currRangeAdj / 2f;
				}
				AutoTarget(range, false);
			}
		}
	}
	
	/// <summary>
	/// A dist of zero or less, or at least FULL_NAV_MOVE, gives full speed; for example, 0.5 m with
	/// a 20% move buff and slowSpeed 1 gives 6 × 0.5 × 1.2 = 3.6. The walk flag turns on below half
	/// of the buffed normal speed and off above three quarters. slowSpeed is left out of those
	/// thresholds, so a slow of 0.6 alone gives 3.6, between 3 and 4.5, which keeps the previous
	/// flag.
	/// </summary>
	private void SetShortMove( float dist ) {
		float buffFactor = 1f + AbilityInfo.CalcBuff (AbilityInfo.Buff.MoveSpeed);
		if (nav != null) {
			nav.speed = ((dist > 0f && dist < FULL_NAV_MOVE) ? (NORMAL_MOVE_SPEED * dist / FULL_NAV_MOVE) : NORMAL_MOVE_SPEED) * buffFactor * slowSpeed;
			
			nav.avoidancePriority = PLAYER_NAV_PRI;
		}
		if (anim != null) {
			// hysteresis on walk to avoid glitch
			if (nav.speed > NORMAL_MOVE_SPEED * buffFactor * 0.75f) {
				anim.SetBool(Names.AnimShortMove, false);
			}
			if (nav.speed < NORMAL_MOVE_SPEED * buffFactor * 0.5f) {
				anim.SetBool(Names.AnimShortMove, true);
			}
		}
	}
	
	/// <summary>
	/// The ray also hits trigger colliders, and clicks over UI are ignored. A started targeted
	/// action consumes the click, and targetedAction blocks drags until the next down click. Units
	/// are only chosen on a down click; dragging over an enemy does nothing.
	/// </summary>
	void MouseTarget(bool downClick) {
		Vector2 mousePos = Input.mousePosition;
		Ray ray = Camera.main.ScreenPointToRay(mousePos);
		RaycastHit hit;
		// long ray for final fight to be sure

		if (Physics.Raycast(ray, out hit, MAX_RAY_LENGTH, rayMask, QueryTriggerInteraction.Collide)) {
			// if hit UI, ignore
			if (!UIUtils.MouseIsOverUI()) {
				if (downClick) {
					Vector3 targ = hit.point;
					// Clicks on an enemy aim the targeted action at the enemy's position rather
					// than the surface point.
					if (hit.collider.tag == "Enemy") {
						targ = hit.collider.transform.position;
					}
					targetedAction = GameManager.am.StartTargetedAction( targ );
					if (targetedAction) {
						return;
					}
				} 

				SetAutoHunt(false);

                UnitController hitUnit = null;
				if (hit.collider.tag == "Enemy") {
					if (!downClick) {
						return;		// no drag over enemies
					}
					hitUnit = hit.collider.GetComponent<UnitController>();
				}
				if (hitUnit == null && downClick) {
					// if near an enemy click, target it
					hitUnit = EnemyManager.ClosestEnemy( hit.point, false);
					if (hitUnit != null) {
						if ((hitUnit.transform.position - hit.point).magnitude > CLICK_HIT_SIZE) {
							hitUnit = null;
						}
					}
				}
				
				if (hitUnit != null) {
					allowDragMove = false;
					SetShortMove(-1);
                    // Remote objects are sent to the puzzle without becoming the target; other
                    // units are targeted unless IdleMineController exists and rejects them.
                    if (hitUnit.stats.build == UnitStats.Build.RemoteObj) {
                        if (Puzzle.curr != null) {
                            Puzzle.curr.PuzzleUpdate( hitUnit, carryUnit );
                        }
                    } else if (IdleMineController.inst == null || IdleMineController.inst.CheckCarry(hitUnit)) {
						SetTarget(hitUnit);
                    }
					// Choosing a unit cuts a running motion short.
					if (mode == Mode.MOTION) {
						mode = Mode.IDLE;		// interrupt
					}
				} else {		// allow drag movement of location, even away from enemy
					if (downClick) {
						allowDragMove = true;
					}
					if (allowDragMove) {
						SetTarget(null);
						// Height is dropped so the distance check and the speed scale use ground
						// distance only.
						Vector3 dispToDest = hit.point - transform.position;
						dispToDest.y = 0f;
						float dist = dispToDest.magnitude;
						if (dist > MIN_NAV_MOVE) {
							SetShortMove(dist);
							Move( transform.position + dispToDest, downClick );
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// The nearest enemy, if not already chased, becomes followerEnemy within 8 m and the target
	/// within range. For example, an enemy at 6 m with range 3 is recorded but not targeted.
	/// </summary>
	void AutoTarget( float range, bool bossOnly ) {
		UnitController hitUnit = EnemyManager.ClosestEnemy (transform.position, bossOnly);
		if (hitUnit != null && !hitUnit.chased) {
			float attackEnemyDist = (hitUnit.transform.position - transform.position).magnitude;
			if (attackEnemyDist <= 8f) {
				followerEnemy = hitUnit;
			}
			if (attackEnemyDist <= range) {
				SetShortMove(-1);
				SetTarget(hitUnit);
			}
		}
	}
	
	/// <summary>
	/// Returns the last enemy AutoTarget saw within 8 m; it is not cleared here.
	/// </summary>
	public UnitController GetFollowerEnemy() {
		return followerEnemy;
	}
	
	/// <summary>
	/// Each cycle waits up to five 0.1 s steps and stops waiting early once the unit is IDLE, so
	/// decisions come every 0.1 to 0.5 s.
	/// </summary>
	private IEnumerator AutoHunter() {
		WaitForSeconds smallDelay = new WaitForSeconds(0.1f);
		int numDelays = 5;
		while (true) {
			for (int i = 0 ; i < numDelays ; i++) {
				yield return smallDelay;
				if (mode == Mode.IDLE) {
					break;
				}
			}

			if (autoHunt) {
				if (mode == Mode.ATTACK ) {
					// When the attack's missile is blocked, the unit stops and is forced to move
					// toward a goal before choosing an action.
					if (missileBlocked) {
						StopAttack();
						AutoHuntMove( true );
						GameManager.am.AutoHuntSelect( this, true );
					} else {
			        	// the screen does not update energy or cast while chasing or unblocked, so redo choice
						GameManager.am.AutoHuntSelect( this, false );			// cycle the ones we wont use first, out of range etc.
				        GameManager.am.AutoHuntSelect( this, true );
					}
				} else if (mode == Mode.IDLE || mode == Mode.MOVE) {
					AutoHuntMove( false );
			        GameManager.am.AutoHuntSelect( this, true );
				}
			}
		}
	}
	
	/// <summary>
	/// While star progress is under 3, an enemy within 10 m is targeted directly unless forceMove
	/// is set; otherwise the goal is the nearer of the closest enemy and the closest pending spawn.
	/// A chest wins if it is under twice that distance: an enemy at 20 m loses to a chest at 35 m.
	/// With 3 stars moveDist stays 1000, so any chest under 2000 m is taken.
	/// </summary>
	private void AutoHuntMove( bool forceMove ) {
		Vector3 currPos = transform.position;
		// waiting spawns just are in the way, and you can bring blockage and calvary to it
		// so at first gravitate away from the goal (spawn or portal) until over 10 meters away
		// and then just move to next enemy alone
		Vector3 moveTarg = Vector3.zero;
		float moveDist = 1000f;
		if (EnemyManager.StarProgress() < 3) {
			// get goals
			UnitController enemy = EnemyManager.ClosestEnemy( currPos, false );
			if (enemy != null) {
				Vector3 enemyPos = enemy.transform.position;
				var enemyToPlayerDist = (enemyPos - currPos).magnitude;
				if (enemyToPlayerDist < 10f && !forceMove) {
					SetShortMove(-1);
					SetTarget(enemy);
					return;
				}
				moveTarg = enemyPos;
				moveDist = enemyToPlayerDist;
			}
			EnemySpawn spawn = EnemyManager.ClosestPendingSpawn( currPos );
			if (spawn != null) {
				Vector3 spawnPos = spawn.transform.position;
				var spawnDist = (spawnPos - currPos).magnitude;
				if (spawnDist < moveDist) {
					moveTarg = spawnPos;
					moveDist = spawnDist;
				}
			}
		}
		
		TreasureController chest = TreasureManager.ClosestChest( currPos );
		if (chest != null) {
			// The chest goal is one unit back along the chest's forward axis, not its center.
			Vector3 chestPos = chest.transform.position - chest.transform.forward;
			var chestDist = (chestPos - currPos).magnitude;
			// let chest be 2 times farther away
			if (chestDist < 2f * moveDist) {
				moveTarg = chestPos;
				moveDist = chestDist;
			}
		}
		
		// Vector3.zero means no goal, so the closest portal is used; a goal exactly at the world
		// origin also counts as none.
		if (moveTarg == Vector3.zero) {
			// default if nothing found
			ExitPortal portal = EnemyManager.ClosestPortal( currPos );
			moveTarg = portal.transform.position;
			moveDist = (moveTarg - currPos).magnitude;
		}

		// go to next desired grouping of enemies
        if ( moveTarg != Vector3.zero && moveDist > 0.4f ) {
			// The move order is sent again only when not already moving, when the goal changed, or
			// when 2 s have passed since the last destination, so the path is not rebuilt on every
			// cycle.
			if ( mode != Mode.MOVE ||
					moveTarg != lastNavDestPos ||
					Time.time > lastNavDestTime + 2.0f ) {
	        	
        		// stop from automatically choosing another target
        		SetShortMove(-1);
		    	SetTarget(null);
				Move( moveTarg, false );
			}
        }
	}
	
	public bool GetAutoHunt() {
		return autoHunt;
	}
	
	public void ToggleAutoHunt() {
		SetAutoHunt( !autoHunt );
        if (!autoHunt) {
        	// since this will take a frame or two to update, stop movement
        	StopMove();
        }
	}
	
	/// <summary>
	/// The HUD is told only when the value actually changes.
	/// </summary>
	private void SetAutoHunt( bool hunt ) {
		if (hunt != autoHunt && HudController.inst != null) {
			HudController.inst.ShowAutoHuntOn(hunt);
		}
		autoHunt = hunt;
	}
	
	/// <summary>
	/// attackNum is 1-based into stats.attacks. Charge always travels CHARGE_DIST; CrushLeap
	/// travels the distance to attackPos, capped at CHARGE_DIST. The rate makes the full charge
	/// last one attack period; the NavMesh raycast then shortens distance and time at the first
	/// blocking edge. Example: 6 m at 2 attacks per second gives 12 m/s, and an edge at 3 m cuts
	/// the charge to 0.25 s.
	/// </summary>
	public void StartAttackNum( int attackNum, Vector3 attackPos ) {
		mode = Mode.ATTACK;
		anim.SetInteger( Names.AnimAttackNum, attackNum );
        anim.SetTrigger( Names.AnimSpecAttack );
        
        UnitStats.Attack attack = stats.attacks[attackNum - 1];
        if (attack.aoe == UnitStats.AoE.Charge || attack.aoe == UnitStats.AoE.CrushLeap) {
        	// user start is important near terrain obstacle
        	nav.avoidancePriority = CHARGE_NAV_PRI;
        	
        	// capture for chess start location
        	chargeFrom = transform.position;
        	chargeDist = attack.aoe == UnitStats.AoE.Charge ? CHARGE_DIST : Mathf.Min((attackPos - transform.position).magnitude, CHARGE_DIST);
	        float chargeRate = chargeDist * attack.atksPerSec;
    	    LookTowards( attackPos );
    	    
	        // reduce charge time and distance to max just before terrain obstacle (include sphere size) in future
    	    Vector3 dest = chargeFrom + transform.rotation * Vector3.forward * chargeDist;
    	    NavMeshHit hit;
            if (NavMesh.Raycast( chargeFrom, dest, out hit, nav.areaMask)) {
            	chargeDist = hit.distance;
            }
            
            // force movement for a while so nav doesnt have to work
    	    chargeVelocity = transform.rotation * Vector3.forward * chargeRate;
    	    chargeTime = chargeDist / chargeRate;
        }
        
        if (attack.missile == MissileManager.MissileType.None) {
        	// sound immedidately, both spare and attack hit by last part
        	// attacks per second as period, instead of 1000/attack.typeArg
			float period = 1f / (attack.atksPerSec > 0 ? attack.atksPerSec : 1);
        	switch (attack.aoe) {
	        	case UnitStats.AoE.Single:
	        	case UnitStats.AoE.Direct:
	        		break;
	        	case UnitStats.AoE.Charge:
					GameManager.sm.PlaySound3D(aud, SoundManager.Sound.Charge);
	        		break;
	        	case UnitStats.AoE.SmallArc:
	        	case UnitStats.AoE.LargeArc:
	        	case UnitStats.AoE.SelfRandom3:
	        	case UnitStats.AoE.SelfSmall:
	        		// delay a bit to be in middle of attack
					GameManager.sm.PlaySoundDelayed(aud, SoundManager.Sound.PlayerSwipe, period/2 - 0.3f );
	        		break;
	        	default:
	        		// delay a bit to be in middle of attack
					GameManager.sm.PlaySoundDelayed(aud, SoundManager.Sound.PlayerMelee, period/2 - 0.1f );
	        		break;
	        }
        }
    }

    /// <summary>
    /// Does nothing if the root already has the requested state. With no root cached, only the
    /// disguise is toggled, and it is shown whenever the model is hidden.
    /// </summary>
    public void SetVisible( bool visible ) {
    	if (umaRoot != null) {
    		// dont disable unless root disabled
    		if (umaRoot.gameObject.activeSelf == visible) {
    			return;
    		}
    		umaRoot.gameObject.SetActive( visible );
    	}
    	if (disguise == null) {
		    disguise = Instantiate(GameManager.mm.missiles[(int)MissileManager.MissileType.Disguise].transform, transform.position, transform.rotation);
		    disguise.SetParent(transform);
		    disguise.localPosition = new Vector3 (0f, 1f, 0f);
		    disguise.gameObject.layer = LayerMask.NameToLayer("Default");
    	}
    	disguise.gameObject.SetActive( !visible );
    }

	/// <summary>
	/// Returns false for a dead or full-health unit. The healing buff scales the amount, which is
	/// then rounded up and clamped. The floating text shows the amount before clamping: 10 with a
	/// 25% buff shows 13 even when only 5 is missing.
	/// </summary>
	public bool Heal( float heal ) {
		if (health <= 0 || health >= stats.maxHealth) {
			return false;
		}
		
		heal *= (1f + AbilityInfo.CalcBuff (AbilityInfo.Buff.Healing));

		long healAmt = (long)Mathf.Ceil(heal);
		
		health = (long)Mathf.Min(health + healAmt, stats.maxHealth);

		healthBar.ShowHit(healAmt, DamageText.Type.Heal);

		healthBar.SetFill((float)health / stats.maxHealth);

		HudController.UpdateHealth(this);
		
		return true;
	}
	
	public bool QueueSpecial() {
		// True unless the unit is attacking with an attack number below 2.
		return mode != Mode.ATTACK || attackNum >= 2;
	}
	
	public void UpdateAnimations() {
		// Clearing missileSpawn makes Update choose the spawn hands again on the next frame.
		missileSpawn = null;
		umaMaker.UpdateAnimations();
		if (anim != null && stats != null) {
			anim.SetBool (Names.AnimDualWield, stats.dualWielding);
		}
	}

	protected override void HealthChanged() {
		HudController.UpdateHealth (this);
	}
	
	// both xp and coins in level complete panel state, with delay
	public IEnumerator ShowReward( long xp, long coins ) {
		if (xp > 0) {
			yield return rewardWait;
			healthBar.ShowHit( xp, DamageText.Type.XP );
		}
		if (coins > 0) {
			yield return rewardWait;
			healthBar.ShowHit( coins, DamageText.Type.Coins );
		}
	}
	
	public void ShowReward( DamageText.Type rewardType, long rewardVal ) {
		healthBar.ShowHit( rewardVal, rewardType );
	}

	/// <summary>
	/// FINISHED makes CheckInput ignore input during the death sound and delay before the report.
	/// </summary>
	protected override IEnumerator Died() {
		// no health output when destroyed, since otherwise the fight isnt essentially over
		mode = Mode.FINISHED;
		GameManager.sm.PlaySound3D(aud, SoundManager.Sound.PlayerDeath);
		yield return deathWait;
		GameManager.ShowReport();
	}
	
	/// <summary>
	/// Input stays blocked from here until ResumeNext sets IDLE.
	/// </summary>
	public void TeleportNext( Vector3 pos ) {
		mode = Mode.FINISHED;
		SetShortMove(-1);
		Move( pos, true );
	}

	/// <summary>
	/// Restores normal time, enables and warps the agent unless pos is Vector3.zero, clears the
	/// hand item, removes followers and refills health, energy and mana before returning to IDLE.
	/// </summary>
	public void ResumeNext( Vector3 pos ) {
		Time.timeScale = 1f;
		
		if (nav != null) {
			if (!nav.enabled) {
            	nav.enabled = true;
			}
            if (pos != Vector3.zero) {
            	nav.Warp( pos );
            }
        }
		
		umaMaker.SetCarryItem( null );
		PlayerManager.DestroyFollowers( UnitType.Unknown );
   		health = stats.maxHealth;
        if (healthBar != null) {
          	healthBar.SetFill( 1f );
        }
        HudController.UpdateHealth( this );
        energy = stats.maxEnergy;		// start combat without crippling reload
        HudController.UpdateEnergy( this );

        mana = stats.maxMana;
        HudController.UpdateMana( this );
		mode = Mode.IDLE;
    }
    
    /// <summary>
    /// Reaching the end portal marks the campaign tutorial done, blocks input and opens the report
    /// with the wave marked complete.
    /// </summary>
    public void TeleportFinish( Vector3 pos ) {
        if (GameManager.IsCampaignStage() && TutorialSystem.IsReady( TutorialSystem.ID.Campaign ) ) {
        	TutorialSystem.SetDone( TutorialSystem.ID.Campaign );
        }
        mode = Mode.FINISHED;
		SetShortMove(-1);
		Move( pos, true );
        EnemyManager.waveCompleted = true;	// get into report phase
        GameManager.ShowReport();
    }
    
    /// <summary>
    /// A report closed after a portal finish only restores normal time; one closed during combat
    /// stops the player, sets FINISHED and shows the report.
    /// </summary>
    public void CloseFinish() {
    	// when player closes normal report
		if (mode == Mode.FINISHED) {
	    	// closed report after portal finish
	    	Time.timeScale = 1.0f;
		} else {
	    	// closed while in combat
		   	StopMove();
			mode = Mode.FINISHED;
	        GameManager.ShowReport();
		}
    }
}
