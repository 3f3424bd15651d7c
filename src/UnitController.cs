/*
 * Runs one unit from StartPlaying until it is removed. StartPlaying fills health, energy and mana
 * and adds a health bar and a mini-map icon. Each frame, TargetUpdate chooses to attack, flee,
 * walk up or wait, and AnimUpdate moves timed state along (a swing that never got its hit, the end
 * of a stun or slow, arrival) and then sets the animator flags. TakeHit applies the attacker's
 * boosts and the defender's defences, then adds effects, and at zero health shuts the agent down
 * and starts Died. All of these share mode, swinging and currTarget, so AnimUpdate must run after
 * they change for the animator to keep up.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AI;

// Base of every unit: the player, enemies, followers, switches and bare enemy objects (hazards).
// Attacks run through the animator: Attack() sets "attacking", the state machine calls AnimAttack(n)
// on each swing and the clip's event (forwarded by AnimListener) calls AnimHit(). A swing whose
// event doesn't come lands after its attack period.
public class UnitController : MonoBehaviour {

	/// <summary>
	/// In STUN, MOTION, DEAD, FINISHED and LANDING, TargetUpdate returns at once and does nothing;
	/// Move also refuses to run in DEAD and STUN.
	/// </summary>
	public enum Mode { IDLE, MOVE, ATTACK, STUN, MOTION, WANDER, LANDING, DEAD, FINISHED }

	private const float MELEE_RANGE = 1.8f;
	private const float MISSILE_RANGE = 10f;
	private const float AGRO_RANGE = 8f;
	private const float ACTIVE_RANGE = 25f;		// beyond this from its target a unit goes dormant
	private const float TOUCH_RANGE = 0.8f;		// bare hit on a switch object
	private const float FLEE_RANGE = 5f;
	private const float EFFECT_TIME = 8f;
	private const float STUN_TIME = 3f;

	/// <summary>
	/// Created once for every unit, so Died allocates nothing each time a unit dies.
	/// </summary>
	protected static WaitForSeconds rewardWait = new WaitForSeconds(0.5f);
	protected static WaitForSeconds deathWait = new WaitForSeconds(2f);

	[HideInInspector] public UnitStats stats;
	/// <summary>
	/// StartPlaying refills these to the stats maximums only for a unit that is not playing or is
	/// dead; TakeHit never leaves health below 0.
	/// </summary>
	[HideInInspector] public long health, energy, mana;
	[HideInInspector] public bool chased;		// flees and is left alone by auto targeting
	[HideInInspector] public bool unkillable;
	[HideInInspector] public bool alwaysAgro;	// attacks at any distance, never dormant
	public HealthBar healthBar;
	public Transform missileSpawn, missileOffSpawn;

	protected Mode mode = Mode.IDLE;
	/// <summary>
	/// Set by StartPlaying and cleared on death; the bare Update only acts while it is set.
	/// </summary>
	protected bool playing;
	protected Animator anim;
	protected NavMeshAgent nav;
	protected AudioSource aud;
	protected Transform miniMapImage;

	protected UnitController currTarget;
	/// <summary>
	/// Every SetTarget call refreshes it, even with the same target; the bare Update picks a new
	/// target once it is more than 0.5 s old.
	/// </summary>
	protected float targetTime;
	protected float normalSpeed = 3f, slowSpeed = 1f;
	/// <summary>
	/// currRangeAdj is extra reach against a large target, 0.75 per unit of its scale above 1. For
	/// example, a target at scale 3 adds 1.5; a target smaller than 1 makes it negative.
	/// </summary>
	protected float agroRange, attackRange, currRangeAdj;
	protected bool missileBlocked;
	/// <summary>
	/// The last goal given to Move, taken before any snap to the NavMesh; MoveTo and AnimUpdate
	/// compare against it to decide on a new path and on arrival.
	/// </summary>
	protected Vector3 lastNavDestPos;
	protected float lastNavDestTime;
	/// <summary>
	/// Read by the Charge area in DoHit. attackNum is 1-based as AnimAttack sets it; 0 is treated
	/// as the first attack.
	/// </summary>
	protected Vector3 chargeFrom;
	protected float chargeDist;
	protected int attackNum;

	/// <summary>
	/// The mode seen on the previous TargetUpdate, so an ATTACK set from outside without Attack()
	/// still starts a swing timer.
	/// </summary>
	private Mode lastMode;
	/// <summary>
	/// A swing is pending from StartSwing until AnimHit. While it is pending, TargetUpdate neither
	/// stops nor restarts the attack, and AnimUpdate calls AnimHit itself once SwingPeriod has
	/// passed since swingTime.
	/// </summary>
	private bool swinging;
	private float swingTime;
	/// <summary>
	/// Steps through TripleAtkMulti in DoHit; AnimAttack sets it back to 0 when a new attack state
	/// starts.
	/// </summary>
	private int tripleIdx;
	/// <summary>
	/// Set when a non-friendly unit is hit by another unit, and never cleared here; it lets the
	/// unit engage beyond agro range.
	/// </summary>
	private bool provoked;
	/// <summary>
	/// End times measured against Time.time. AnimUpdate clears the stun and the slow once they
	/// pass, and TakeHit reads the attacker's curseTime.
	/// </summary>
	private float stunTime, slowTime, curseTime;

	void Awake() {
		nav = GetComponent<NavMeshAgent>();
		aud = GetComponent<AudioSource>();
		anim = GetComponent<Animator>();
		// The Animator may sit on a child model, so the search falls back to the children.
		if (anim == null) {
			anim = GetComponentInChildren<Animator>();
		}
	}

	// only bare units (enemy objects) get here, the subclasses have their own Update
	void Update() {
		// IsUnit reads stats.build, so stats is checked first; switches, pick ups and remote
		// objects never look for a target.
		if (playing && health > 0 && stats != null && IsUnit(this)) {
			// Picks a new target when the old one is gone or dead, or every 0.5 s, so the unit
			// follows whichever friendly is now closest.
			if (currTarget == null || currTarget.health <= 0 || Time.time > targetTime + 0.5f) {
				SetTarget(PlayerManager.ClosestFriendly(transform.position));
			}
			TargetUpdate();
			AnimUpdate();
		}
	}

	/// <summary>
	/// Calling it again on a living unit refreshes ranges and speed without refilling health; with
	/// no stats it does nothing.
	/// </summary>
	public void StartPlaying() {
		if (stats == null) {
			return;
		}
		if (!playing || health <= 0) {
			health = stats.maxHealth;
			energy = stats.maxEnergy;
			mana = stats.maxMana;
		}
		playing = true;
		if (mode == Mode.DEAD) {
			mode = Mode.IDLE;
		}
		SetAttackRange();
		UpdateSpeed();

		// Made once from the enemy manager's prefab, 2.5 above the pivot, and scaled to the unit.
		if (healthBar == null && GameManager.em != null && GameManager.em.healthBar != null) {
			healthBar = Instantiate(GameManager.em.healthBar);
			healthBar.transform.SetParent(transform, false);
			healthBar.transform.localPosition = Vector3.up * 2.5f;
			healthBar.SetBarScale(transform.localScale.x);
		}
		if (healthBar != null) {
			healthBar.SetFill((float)health / stats.maxHealth);
		}

		if (miniMapImage == null && IsUnit(this)) {
			Transform icon = null;
			if (stats.build == UnitStats.Build.Follower && GameManager.pm != null) {
				icon = GameManager.pm.followerMiniMap;
			} else if (stats.IsEnemy() && GameManager.em != null) {
				icon = stats.IsBossType() ? GameManager.em.bossMiniMap : GameManager.em.enemyMiniMap;
			}
			if (icon != null) {
				miniMapImage = Instantiate(icon);
				miniMapImage.SetParent(transform, false);
				miniMapImage.localPosition = Vector3.up * 10f;
				miniMapImage.gameObject.SetActive(mode != Mode.LANDING);
			}
		}
		AnimUpdate();
	}

	/// <summary>
	/// Melee reach grows with size, so the attack range is worked out again along with the speed.
	/// </summary>
	public void SetScale(float scale, float navSpeed) {
		transform.localScale = Vector3.one * scale;
		normalSpeed = navSpeed;
		if (healthBar != null) {
			healthBar.SetBarScale(scale);
		}
		SetAttackRange();
		UpdateSpeed();
	}

	/// <summary>
	/// A missile attack reaches MISSILE_RANGE at any scale, except an area centred on the unit,
	/// which uses that area's radius; melee reach is 1.8 × scale. Agro range is at least 2 more
	/// than attack range: at scale 5, melee gives 9, so agro is 11.
	/// </summary>
	public void SetAttackRange() {
		float scale = transform.localScale.x;
		bool missile = stats != null && stats.attacks.Length > 0 && stats.attacks[0].missile != MissileManager.MissileType.None;
		attackRange = missile ? MISSILE_RANGE : MELEE_RANGE * scale;
		if (missile && stats.attacks[0].aoe >= UnitStats.AoE.SelfSmall && stats.attacks[0].aoe <= UnitStats.AoE.SelfHuge) {
			attackRange = MissileController.Radius(stats.attacks[0].aoe);
		}
		agroRange = Mathf.Max(AGRO_RANGE, attackRange + 2f);
	}

	/// <summary>
	/// Speed is the base speed times the current slow (1 with none, 0 when stuck) times the stats
	/// factor.
	/// </summary>
	private void UpdateSpeed() {
		if (nav != null) {
			nav.speed = normalSpeed * slowSpeed * (stats != null ? stats.moveSpeedFactor : 1f);
		}
	}

	public Animator GetAnimator() {
		return anim;
	}

	public AudioSource GetAudSource() {
		return aud;
	}

	//----- movement

	protected void Move(Vector3 dest, bool check) {
		if (nav == null || !nav.enabled || mode == Mode.DEAD || mode == Mode.STUN) {
			return;
		}
		lastNavDestPos = dest;
		lastNavDestTime = Time.time;
		NavMeshHit hit;
		if (check && NavMesh.SamplePosition(dest, out hit, 2f, nav.areaMask)) {
			dest = hit.position;
		}
		nav.SetDestination(dest);
		// A finished unit may still walk, but it keeps its FINISHED mode.
		if (mode != Mode.FINISHED) {
			mode = Mode.MOVE;
		}
	}

	public void StopMove() {
		if (nav != null && nav.enabled) {
			nav.ResetPath();
			nav.velocity = Vector3.zero;
		}
		// ATTACK and STUN are left as they are; only walking modes drop to IDLE.
		if (mode == Mode.MOVE || mode == Mode.WANDER) {
			mode = Mode.IDLE;
		}
	}

	public void LookTowards(Vector3 pos) {
		Vector3 dir = pos - transform.position;
		dir.y = 0f;
		// Skips a near-zero direction, which would give LookRotation no heading.
		if (dir.sqrMagnitude > 0.0001f) {
			transform.rotation = Quaternion.LookRotation(dir);
		}
	}

	//----- targets

	public void SetTarget(UnitController target) {
		targetTime = Time.time;
		if (target == currTarget) {
			return;
		}
		// Only the player tells a switch it is targeted and updates the HUD target view.
		bool isPlayer = this == PlayerManager.current;
		if (isPlayer && currTarget is SwitchController) {
			((SwitchController)currTarget).PlayerTarget(false);
		}
		currTarget = target;
		currRangeAdj = target != null ? 0.75f * (target.transform.localScale.x - 1f) : 0f;
		// A swing in progress keeps going; TargetUpdate ends the attack after the hit lands.
		if (target == null && mode == Mode.ATTACK && !swinging) {
			StopAttack();
		}
		if (isPlayer) {
			if (target is SwitchController) {
				((SwitchController)target).PlayerTarget(true);
			}
			if (HudController.inst != null) {
				HudController.UpdateTargetView(target);
			}
		}
	}

	public UnitController GetTarget() {
		return currTarget;
	}

	/// <summary>
	/// Measures on the horizontal only, so height differences never affect range checks; with no
	/// target, MaxValue fails every range test.
	/// </summary>
	protected float TargetDist() {
		if (currTarget == null) {
			return float.MaxValue;
		}
		Vector3 disp = currTarget.transform.position - transform.position;
		disp.y = 0f;
		return disp.magnitude;
	}

	// a fighting unit, not a switch, pick up or remote object
	private static bool IsUnit(UnitController unit) {
		UnitStats.Build b = unit.stats.build;
		return b != UnitStats.Build.SwitchObj && b != UnitStats.Build.PickUpObj && b != UnitStats.Build.RemoteObj;
	}

	private bool IsOpponent(UnitController unit) {
		// Both must be fighting units with stats, and exactly one of them friendly.
		if (unit.stats == null || !IsUnit(unit) || !IsUnit(this) || unit.stats.IsFriendly() == stats.IsFriendly()) {
			return false;
		}
		// hidden or invisible players can't be targeted by enemies
		return !(unit.stats.build == UnitStats.Build.Player &&
			(AbilityManager.GetFlag(AbilityInfo.Flag.Hidden) || AbilityManager.GetFlag(AbilityInfo.Flag.Invisible)));
	}

	// Chases and attacks an opposing target, walks up to anything else; false when the target is too
	// far away for the unit to stay active.
	protected bool TargetUpdate() {
		if (mode == Mode.ATTACK && lastMode != Mode.ATTACK) {
			// a special attack started elsewhere (StartAttackNum)
			StartSwing();
		}
		lastMode = mode;
		if (mode == Mode.STUN || mode == Mode.MOTION || mode == Mode.DEAD || mode == Mode.FINISHED || mode == Mode.LANDING) {
			return true;
		}
		if (currTarget == null || currTarget.health <= 0 || currTarget.stats == null) {
			if (mode == Mode.ATTACK && !swinging) {
				StopAttack();
			}
			// With no live target, the unit reports itself active only if it is alwaysAgro or
			// playing.
			return alwaysAgro || playing;
		}

		float dist = TargetDist();
		// Friendly and alwaysAgro units never go dormant; any other unit stops walking and
		// attacking and reports itself inactive.
		if (dist > ACTIVE_RANGE && !alwaysAgro && !stats.IsFriendly()) {
			if (mode == Mode.MOVE || mode == Mode.ATTACK) {
				StopAttack();
				StopMove();
			}
			return false;
		}

		// The target is on the same side, is not a fighting unit, or is a hidden player.
		if (!IsOpponent(currTarget)) {
			if (mode == Mode.ATTACK) {
				// one bare hit per click on a switch
				if (!swinging) {
					StopAttack();
					SetTarget(null);
				}
			} else if (stats.IsEnemy()) {
				// its target hides
			} else if (currTarget.stats.build == UnitStats.Build.SwitchObj && dist <= TOUCH_RANGE + currRangeAdj) {
				Attack();
			} else if (dist > TOUCH_RANGE) {
				MoveTo(currTarget.transform.position);
			}
			return true;
		}

		if (chased) {
			if (dist < FLEE_RANGE) {
				Vector3 away = transform.position - currTarget.transform.position;
				away.y = 0f;
				// The flee goal is FLEE_RANGE away from where the unit stands now, and is worked
				// out again each frame until the gap is larger than that.
				MoveTo(transform.position + away.normalized * FLEE_RANGE);
			}
			return true;
		}

		// A unit already walking or attacking counts as engaged, so once it starts chasing it
		// follows beyond agro range up to ACTIVE_RANGE.
		bool engaged = alwaysAgro || provoked || stats.IsFriendly() || mode == Mode.ATTACK || mode == Mode.MOVE;
		if (!engaged && dist > agroRange) {
			return true;
		}
		if (dist <= attackRange + currRangeAdj) {
			if (mode != Mode.ATTACK || !swinging) {
				Attack();
			}
			if (stats.hasMissiles) {
				NavMeshHit hit;
				// True when a straight trace over the NavMesh toward the target meets an edge.
				missileBlocked = NavMesh.Raycast(transform.position, currTarget.transform.position, out hit, NavMesh.AllAreas);
			}
		} else if (mode != Mode.ATTACK || !swinging) {
			if (mode == Mode.ATTACK) {
				StopAttack();
			}
			MoveTo(currTarget.transform.position);
		}
		return true;
	}

	// re-issues the path only when the goal moved or a while has passed
	private void MoveTo(Vector3 pos) {
		// For example, a goal that moved more than 0.5 (0.25 squared) or a path older than 0.5 s
		// gets a new path.
		if (mode != Mode.MOVE || (pos - lastNavDestPos).sqrMagnitude > 0.25f || Time.time > lastNavDestTime + 0.5f) {
			Move(pos, false);
		}
	}

	/// <summary>
	/// With t given, it also refuses dead targets and non-opponents; a hidden player can't attack
	/// at all.
	/// </summary>
	public bool CannotAttack(UnitController t = null) {
		if (health <= 0 || mode == Mode.STUN || mode == Mode.DEAD || mode == Mode.FINISHED || mode == Mode.LANDING) {
			return true;
		}
		if (stats.build == UnitStats.Build.Player && AbilityManager.GetFlag(AbilityInfo.Flag.Hidden)) {
			return true;
		}
		return t != null && (t.health <= 0 || !IsOpponent(t));
	}

	public bool InMeleeRange(float dist) {
		return dist <= MELEE_RANGE * transform.localScale.x + currRangeAdj;
	}

	//----- attacks

	protected void Attack() {
		if (CannotAttack()) {
			return;
		}
		// Clears the path so the unit stops where it stands for the swing.
		if (nav != null && nav.enabled) {
			nav.ResetPath();
		}
		if (currTarget != null) {
			LookTowards(currTarget.transform.position);
		}
		// Keeps the timer of a swing already running, so calling this every frame doesn't push
		// back the fallback hit.
		if (mode != Mode.ATTACK || !swinging) {
			StartSwing();
		}
		mode = Mode.ATTACK;
		// lastMode is set too, so TargetUpdate doesn't start a second timer for the same attack.
		lastMode = mode;
		AnimUpdate();
	}

	public void StopAttack() {
		swinging = false;
		if (mode == Mode.ATTACK) {
			mode = Mode.IDLE;
		}
		AnimUpdate();
	}

	private void StartSwing() {
		swinging = true;
		swingTime = Time.time;
	}

	/// <summary>
	/// Seconds per swing, from the current attack's rate times attackSpeedFactor. The rate is at
	/// least 0.1, so a swing takes at most 10 s, and a rate of 0 counts as 1; for example, 2 per
	/// second at factor 1.5 gives 1/3 s.
	/// </summary>
	private float SwingPeriod() {
		UnitStats.Attack atk = stats.attacks[Mathf.Clamp(attackNum, 1, stats.attacks.Length) - 1];
		float rate = (atk.atksPerSec > 0f ? atk.atksPerSec : 1f) * stats.attackSpeedFactor;
		return 1f / Mathf.Max(rate, 0.1f);
	}

	// animator state entered: which attack this swing is
	public void AnimAttack(int n) {
		attackNum = n;
		tripleIdx = 0;
		StartSwing();
		if (currTarget != null) {
			LookTowards(currTarget.transform.position);
		}
	}

	// animation event: the swing lands
	public void AnimHit() {
		// Cleared first so AnimUpdate's fallback won't fire this swing again.
		swinging = false;
		int n = attackNum > 0 ? attackNum : 1;
		if (mode != Mode.ATTACK || health <= 0 || stats == null || n > stats.attacks.Length) {
			return;
		}
		UnitStats.Attack atk = stats.attacks[n - 1];
		if (atk.missile != MissileManager.MissileType.None) {
			if (currTarget == null || currTarget.health <= 0) {
				return;
			}
			// The second attack fires from the off-hand spawn point when there is one.
			Transform spawn = (n == 2 && missileOffSpawn != null) ? missileOffSpawn : missileSpawn;
			// With no spawn point, the shot starts one scaled unit height above the pivot.
			Vector3 pos = spawn != null ? spawn.position : transform.position + Vector3.up * transform.localScale.y;
			MissileManager.ShootMissiles(pos, this, atk, currTarget);
			if (stats.build == UnitStats.Build.Player && AbilityManager.GetFlag(AbilityInfo.Flag.DoubleShot)) {
				// The second shot is a single missile fired 0.15 s later at the same target, only
				// if it is still alive.
				StartCoroutine(SecondShot(pos, atk, currTarget));
			}
			return;
		}
		if (atk.breath != MissileManager.BreathType.None) {
			Breath(atk);
			return;
		}
		GameManager.sm.PlaySound3D(aud, atk.triggerSound);
		DoHit(atk, currTarget != null ? currTarget.transform.position : transform.position);
	}

	private IEnumerator SecondShot(Vector3 pos, UnitStats.Attack atk, UnitController target) {
		yield return new WaitForSeconds(0.15f);
		if (target != null && target.health > 0) {
			MissileManager.SpawnMissile(pos, this, atk, target, 0f);
		}
	}

	private void Breath(UnitStats.Attack atk) {
		Transform[] breaths = GameManager.mm.breaths;
		int idx = (int)atk.breath;
		if (breaths != null && idx < breaths.Length && breaths[idx] != null) {
			// The effect lasts 1.5 s and is parented to the spawn point so it moves with it. The
			// damage hits friendlies within reach (2 × scale) of a point that far ahead.
			Transform spawn = missileSpawn != null ? missileSpawn : transform;
			Transform breath = Instantiate(breaths[idx], spawn.position, transform.rotation);
			breath.SetParent(spawn);
			Destroy(breath.gameObject, 1.5f);
		}
		GameManager.sm.PlaySound3D(aud, MissileManager.BreathSound(atk.breath));
		float reach = 2f * transform.localScale.x;
		PlayerManager.HitCloseFriendlies(this, atk, transform.position + transform.forward * reach, reach);
	}

	// applies a melee attack or melee ability at once, by its area
	public void DoHit(UnitStats.Attack atk, Vector3 targetPos) {
		bool player = stats.build == UnitStats.Build.Player;
		if (atk.effect == UnitStats.Effect.TripleAtk) {
			// Each hit of a triple attack takes the next multiplier in turn, wrapping back to the
			// first after the last.
			atk = Scaled(atk, UnitStats.TripleAtkMulti[tripleIdx++ % UnitStats.TripleAtkMulti.Length], atk.effect);
		}
		Vector3 pos = transform.position;
		Vector3 fwd = transform.forward;
		switch (atk.aoe) {
		case UnitStats.AoE.Single:
		case UnitStats.AoE.Direct:
		case UnitStats.AoE.Heal:
			// Single needs melee reach at the moment of the hit; Direct and Heal reach at any
			// distance.
			if (currTarget == null || currTarget.health <= 0 || atk.aoe == UnitStats.AoE.Single && !InMeleeRange(TargetDist())) {
				return;
			}
			// Only the player's first two attacks count for BlazingStrikes. It doubles the damage
			// and splashes it over 1.5 × melee range around the unit, leaving out the target,
			// which takes its doubled hit below.
			bool normal = player && attackNum <= 2;
			if (normal && AbilityManager.GetFlag(AbilityInfo.Flag.BlazingStrikes)) {
				atk = Scaled(atk, 2f, atk.effect);
				HitArea(atk, pos, MELEE_RANGE * 1.5f, Quaternion.identity, 0f, 0, currTarget);
			}
			currTarget.TakeHit(this, atk);
			if (player && AbilityManager.GetFlag(AbilityInfo.Flag.DoubleStrike) && currTarget.health > 0) {
				currTarget.TakeHit(this, atk);
			}
			// Splashes 20% of the damage (after any doubling), with no effect, over a radius of 3
			// around the unit, leaving out the target.
			if (player && AbilityManager.GetFlag(AbilityInfo.Flag.BlessedWeapon)) {
				HitArea(Scaled(atk, 0.2f, UnitStats.Effect.Normal), pos, 3f, Quaternion.identity, 0f, 0, currTarget);
			}
			return;
		case UnitStats.AoE.SmallArc:
			HitArea(atk, pos + fwd * 1.5f, 2f, Quaternion.identity, 0f, 0, null);
			return;
		case UnitStats.AoE.LargeArc:
			HitArea(atk, pos + fwd * 1.5f, 3.5f, Quaternion.identity, 0f, 0, null);
			return;
		case UnitStats.AoE.SelfRandom3:
			HitArea(atk, pos, 3f, Quaternion.identity, 0f, 3, null);
			return;
		case UnitStats.AoE.Charge:
			// Centred halfway along the charge, with a radius of half the charge plus 1, turned
			// with the unit and given width 1.5.
			HitArea(atk, chargeFrom + fwd * chargeDist / 2f, chargeDist / 2f + 1f, transform.rotation, 1.5f, 0, null);
			return;
		case UnitStats.AoE.ShortThrough:
			HitArea(atk, pos + fwd * 2.5f, 2.5f, transform.rotation, 1f, 0, null);
			return;
		case UnitStats.AoE.LongThrough:
			HitArea(atk, pos + fwd * 5f, 5f, transform.rotation, 1.5f, 0, null);
			return;
		case UnitStats.AoE.CrushLeap:
		case UnitStats.AoE.SelfSmall:
		case UnitStats.AoE.SelfMedium:
		case UnitStats.AoE.SelfLarge:
		case UnitStats.AoE.SelfHuge:
			HitArea(atk, pos, MissileController.Radius(atk.aoe), Quaternion.identity, 0f, 0, null);
			return;
		default:
			// Other areas are centred on the target position given by the caller.
			HitArea(atk, targetPos, MissileController.Radius(atk.aoe), Quaternion.identity, 0f, 0, null);
			return;
		}
	}

	private void HitArea(UnitStats.Attack atk, Vector3 center, float radius, Quaternion rot, float width, int maxHits, UnitController ignore) {
		// Friendly attackers use the enemy manager's shaped search; enemy attackers hit friendlies
		// in a plain circle, so rot, width, maxHits and ignore are dropped.
		if (stats.IsFriendly()) {
			EnemyManager.HitCloseEnemies(this, atk, center, radius, Vector3.zero, 0f, rot, width, maxHits, ignore);
		} else {
			PlayerManager.HitCloseFriendlies(this, atk, center, radius);
		}
	}

	/// <summary>
	/// Builds a new Attack, leaving the one passed in unchanged; damage is rounded to the nearest
	/// whole number, so 10-15 at 0.4 becomes 4-6.
	/// </summary>
	private static UnitStats.Attack Scaled(UnitStats.Attack atk, float factor, UnitStats.Effect effect) {
		UnitStats.Attack copy = new UnitStats.Attack();
		copy.magic = atk.magic;
		copy.missile = atk.missile;
		copy.breath = atk.breath;
		copy.effect = effect;
		copy.aoe = atk.aoe;
		copy.minDamage = (long)Mathf.Round(atk.minDamage * factor);
		copy.maxDamage = (long)Mathf.Round(atk.maxDamage * factor);
		copy.atksPerSec = atk.atksPerSec;
		copy.triggerSound = atk.triggerSound;
		return copy;
	}

	//----- damage

	public void TakeHit(UnitController attacker, UnitStats.Attack atk) {
		if (health <= 0 || mode == Mode.DEAD || stats == null) {
			return;
		}
		bool player = stats.build == UnitStats.Build.Player;
		bool fromPlayer = attacker != null && attacker.stats != null && attacker.stats.build == UnitStats.Build.Player;
		// The order is: the roll, the attacker's boosts and crit, curse, double damage, then the
		// defender's dodge, resistances and block, and finally rounding.
		float dmg = Random.Range((float)atk.minDamage, (float)atk.maxDamage);
		bool crit = false;

		if (fromPlayer) {
			if (!atk.magic) {
				dmg *= 1f + AbilityInfo.CalcBuff(AbilityInfo.Buff.WeaponDamage);
				if (AbilityManager.GetFlag(AbilityInfo.Flag.ImbueWeapon)) {
					dmg += PlayerManager.SpellPower(15f);
				}
			}
			if (atk.effect == UnitStats.Effect.ShadowStrike) {
				dmg += PlayerManager.SpellPower(1.5f);
			}
			crit = Random.value < AbilityInfo.CalcBuff(atk.magic ? AbilityInfo.Buff.MagicCrit : AbilityInfo.Buff.WeaponCrit);
			if (crit) {
				// For example, 100 damage with a 0.3 crit damage buff becomes 180.
				dmg *= 1.5f + AbilityInfo.CalcBuff(AbilityInfo.Buff.WeaponCritDmg);
			}
		} else if (attacker != null && attacker.stats != null && Random.value < attacker.stats.critChance) {
			crit = true;
			dmg *= 1.5f + attacker.stats.critDamage;
		}
		// A cursed attacker deals 60% damage.
		if (attacker != null && Time.time < attacker.curseTime) {
			dmg *= 0.6f;
		}
		if (atk.effect == UnitStats.Effect.DblDmg) {
			dmg *= 2f;
		}

		// defence, none against hazards (no attacker)
		if (attacker != null && player) {
			if (Random.value < AbilityInfo.CalcBuff(AbilityInfo.Buff.Dodge)) {
				return;
			}
			if (AbilityManager.flags != null && AbilityManager.flags[(int)AbilityInfo.Flag.Block3] &&
					AbilityManager.GetFlag(AbilityInfo.Flag.Block3)) {
				return;
			}
			// Resistance is capped at 90% before the flat reduction; for example, 200 with 0.5
			// physical resistance and 0.1 reduction becomes 90.
			dmg *= 1f - Mathf.Clamp(AbilityInfo.CalcBuff(atk.magic ? AbilityInfo.Buff.MagicRes : AbilityInfo.Buff.PhysRes), 0f, 0.9f);
			dmg *= 1f - Mathf.Clamp01(AbilityInfo.CalcBuff(AbilityInfo.Buff.ReduceDamage));
			if (!atk.magic && Random.value < AbilityInfo.CalcBuff(AbilityInfo.Buff.BlockChance)) {
				dmg -= AbilityInfo.CalcBuff(AbilityInfo.Buff.BlockValue);
			}
		} else if (attacker != null) {
			if (Random.value < stats.dodgeChance) {
				return;
			}
			dmg *= 1f - Mathf.Clamp(atk.magic ? stats.magicRes : stats.physicalRes, 0f, 0.9f);
			if (!atk.magic && Random.value < stats.blockChance) {
				dmg -= stats.blockValue;
			}
		}

		// Damage pushed below zero by a block becomes 0; the hit still provokes the unit and can
		// still apply its effect.
		long amount = (long)Mathf.Max(0f, Mathf.Round(dmg));
		health -= amount;
		if (unkillable && health < 1) {
			health = 1;
		}
		if (healthBar != null) {
			if (amount > 0) {
				healthBar.ShowHit(amount, crit ? DamageText.Type.Crit : DamageText.Type.Normal);
			}
			healthBar.SetFill((float)health / stats.maxHealth);
		}

		// The reactions below are skipped for self-damage and for hazards with no attacker.
		if (attacker != null && attacker != this) {
			if (!stats.IsFriendly()) {
				provoked = true;
			}
			if (atk.effect == UnitStats.Effect.DrainLife && attacker is PlayerController) {
				((PlayerController)attacker).Heal(amount * 0.02f);
			}
			// Splashes 40% with no effect over a radius of 3 around the unit that was hit, leaving
			// that unit out.
			if (atk.effect == UnitStats.Effect.Blast40 && attacker.stats.IsFriendly()) {
				EnemyManager.HitCloseEnemies(attacker, Scaled(atk, 0.4f, UnitStats.Effect.Normal), transform.position, 3f,
					Vector3.zero, 0f, Quaternion.identity, 0f, 0, this);
			}
			if (player && AbilityManager.GetFlag(AbilityInfo.Flag.AstralBlades) && attacker.health > 0) {
				// Each hit on the player sends a magic hit of SpellPower(20f) back at the attacker
				// while it is alive.
				UnitStats.Attack astral = new UnitStats.Attack();
				astral.magic = true;
				astral.minDamage = astral.maxDamage = PlayerManager.SpellPower(20f);
				attacker.TakeHit(this, astral);
			}
		}
		if (health > 0) {
			Effect(attacker, atk);
		}
		if (PlayerManager.current != null && PlayerManager.current.currTarget == this && HudController.inst != null) {
			HudController.UpdateTargetView(this);
		}

		// Runs before the death handling, so subclasses can still see health below 0 here.
		HealthChanged();

		// Death clears and disables the agent and hides the icon; Died then removes the object
		// after 2 s.
		if (health <= 0) {
			health = 0;
			mode = Mode.DEAD;
			playing = false;
			swinging = false;
			if (nav != null && nav.enabled) {
				nav.ResetPath();
				nav.enabled = false;
			}
			if (miniMapImage != null) {
				miniMapImage.gameObject.SetActive(false);
			}
			AnimUpdate();
			StartCoroutine(Died());
		}
	}

	private void Effect(UnitController attacker, UnitStats.Attack atk) {
		switch (atk.effect) {
		case UnitStats.Effect.KnockBack:
			// Knock back is a 0.5 s stun with a push.
			Stun(attacker, true, 0.5f);
			break;
		case UnitStats.Effect.Stun:
			Stun(attacker, false, STUN_TIME);
			break;
		case UnitStats.Effect.Slow:
			Slow(0.5f, EFFECT_TIME);
			break;
		case UnitStats.Effect.VerySlow:
			Slow(0.2f, EFFECT_TIME);
			break;
		case UnitStats.Effect.Stuck:
			// Stuck sets speed to 0 for 1.5 s.
			Slow(0f, 1.5f);
			break;
		case UnitStats.Effect.Curse:
			Slow(0.6f, EFFECT_TIME);
			// Curse slows the unit and also weakens its own hits for the same time.
			curseTime = Time.time + EFFECT_TIME;
			break;
		case UnitStats.Effect.ViperSting:
			StartCoroutine(Poison(attacker, Scaled(atk, 0.4f / 1.8f, UnitStats.Effect.Normal), 15));
			break;
		}
	}

	private void Slow(float factor, float secs) {
		// A new slow replaces the current one, even if it is weaker or shorter.
		slowSpeed = factor;
		slowTime = Time.time + secs;
		UpdateSpeed();
	}

	private IEnumerator Poison(UnitController attacker, UnitStats.Attack tick, int secs) {
		WaitForSeconds wait = new WaitForSeconds(1f);
		// Up to 15 ticks one second apart, stopping once the unit dies; each tick carries no
		// effect, so ticks don't poison again.
		for (int i = 0; i < secs && health > 0; i++) {
			yield return wait;
			TakeHit(attacker, tick);
		}
	}

	public void Stun(UnitController source, bool knockBack, float secs) {
		if (health <= 0 || mode == Mode.DEAD || mode == Mode.FINISHED || mode == Mode.LANDING) {
			return;
		}
		// Cancels walking and any pending swing.
		StopMove();
		swinging = false;
		mode = Mode.STUN;
		stunTime = Time.time + secs;
		if (knockBack && source != null && nav != null && nav.enabled) {
			Vector3 away = transform.position - source.transform.position;
			away.y = 0f;
			// A knock back moves the unit 1 unit straight away from the source on the horizontal.
			nav.Warp(transform.position + away.normalized);
			GameManager.sm.PlaySound3D(aud, SoundManager.Sound.KnockBack);
		}
		AnimUpdate();
	}

	protected virtual void HealthChanged() {
	}

	/// <summary>
	/// Subclasses override this to change how and when the unit is removed.
	/// </summary>
	protected virtual IEnumerator Died() {
		yield return deathWait;
		Destroy(gameObject);
	}

	//----- animator

	public void AnimUpdate() {
		// The fallback hit runs before the mode checks, so a late swing still lands while the unit
		// is in ATTACK.
		if (swinging && mode == Mode.ATTACK && Time.time >= swingTime + SwingPeriod()) {
			AnimHit();
		}
		if (mode == Mode.STUN && Time.time >= stunTime) {
			mode = Mode.IDLE;
		}
		if (slowTime > 0f && Time.time >= slowTime) {
			slowTime = 0f;
			slowSpeed = 1f;
			UpdateSpeed();
		}
		bool navActive = nav != null && nav.enabled;
		if ((mode == Mode.MOVE || mode == Mode.WANDER) && navActive) {
			Vector3 disp = lastNavDestPos - transform.position;
			disp.y = 0f;
			// The walk ends within 0.3 of the goal (0.09 squared), or once the agent has had 0.5 s
			// and still has no path.
			if (disp.sqrMagnitude < 0.09f || (!nav.hasPath && Time.time > lastNavDestTime + 0.5f)) {
				mode = Mode.IDLE;
			}
		}
		// The timers above run even when no animator is enabled.
		if (anim == null || !anim.enabled) {
			return;
		}
		// The moving flag follows the agent's real speed, not the mode.
		anim.SetBool(Names.AnimMoving, navActive && nav.velocity.sqrMagnitude > 0.01f);
		anim.SetBool(Names.AnimAttacking, mode == Mode.ATTACK);
		anim.SetBool(Names.AnimDead, mode == Mode.DEAD);
	}
}
