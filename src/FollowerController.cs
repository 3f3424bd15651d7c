/*
 * Drives an allied unit each frame in one of two roles. Miners walk to their target and attack
 * within mine range. When the player is beyond the active range, they hide their mesh and pause
 * for one second. Other followers chase the player when too far, stop near the player, pick a
 * close unchased enemy once their target is gone, or take on the player's own target while idle.
 * On death the unit waits, sinks below y -10 and is destroyed.
 */
using UnityEngine;    

public class FollowerController : UnitController {
	
	const float IDLE_FOLLOW_RANGE = 6f;
	const float MUST_FOLLOW_RANGE = 10f;
	const float STOP_FOLLOW_RANGE = 4f;
	const float AGRO_LOCAL_RANGE = 6f;
	const float MINER_ACTIVE_RANGE = 15f;
	const float MINER_MINE_RANGE = 1.5f;
	
	public bool isMiner = false;
	private float dormantTime = 0f;
	public bool checkAnim = true;

	void Start() {
		if (healthBar != null) {
			healthBar.gameObject.SetActive(true);
		}
		alwaysAgro = true;
	}

	void Update() {
		// While dormant, the whole update is skipped until the countdown runs out, including the
		// play and health checks.
		if (dormantTime > 0) {
			dormantTime -= Time.deltaTime;
			return;
		}
		if (playing && health > 0) {
			if (isMiner) {
				UpdateMiner();
			} else {
				UpdateFollower();
			}
		}
	}
	
	private void UpdateMiner() {
		if (currTarget == null) {
			StopMove();
		} else if (TargetDist() <= MINER_MINE_RANGE) {
			Attack();
		} else {
			Move(currTarget.transform.position, false);
		}

		PlayerController player = PlayerManager.current;
		float dist = (player.transform.position - transform.position).magnitude;
		GameObject mesh = transform.GetChild(0).gameObject;
		if (dist > MINER_ACTIVE_RANGE) {
			dormantTime = 1;
			mesh.SetActive(false);
			anim.enabled = false;
		} else if (!mesh.activeSelf) {
			anim.enabled = true;
			mesh.SetActive(true);
		}

		AnimUpdate();
	}

	private void UpdateFollower() {
		if (anim == null && checkAnim) {
			if (GetComponent<UMAMaker>() == null) {
				checkAnim = false;
			} else {
				Transform uma = transform.Find("UMA");
				if (uma != null) {
					anim = uma.GetComponent<Animator>();
				}
			}
		}
		
		PlayerController player = PlayerManager.current;
		float dist = (player.transform.position - transform.position).magnitude;
		// Idle followers rejoin at 6 units, and any follower rejoins at 10 or more unless chased
		// is set. For example, a fighting follower 8 units away keeps its current target.
		if ((mode == Mode.IDLE && dist >= IDLE_FOLLOW_RANGE) || (dist >= MUST_FOLLOW_RANGE && !chased)) {
			SetTarget(player);
		} else if (currTarget == player && dist <= STOP_FOLLOW_RANGE) {
			SetTarget(null);
			StopMove();
		} else if ((currTarget == null || currTarget.health <= 0) && Time.time > targetTime + 0.5f) {
			UnitController enemy = EnemyManager.ClosestEnemy(transform.position, false);
			if (enemy != null) {
				if (enemy.chased || (enemy.transform.position - transform.position).magnitude > AGRO_LOCAL_RANGE) {
					enemy = null;
				}
			}
			SetTarget(enemy);
			if (enemy == null) {
				StopMove();
			}
		} else if (mode == Mode.IDLE) {
			UnitController playerTarget = player.GetTarget();
			if (playerTarget == null) {
				playerTarget = player.GetFollowerEnemy();
			}
			if (playerTarget != null) {
				if (playerTarget.stats.IsEnemy() && !playerTarget.chased) {
					SetTarget(playerTarget);
				}
			}
		}
		TargetUpdate();
		AnimUpdate();
	}
	
	public void AnimMotion() {
		if (isMiner) {
			PlayerController player = PlayerManager.current;
			float dist = (player.transform.position - transform.position).magnitude;
			if (dist < 6f) {
				GameManager.sm.PlaySound3D(aud, SoundManager.Sound.OtherMelee);
			}
		}
	}

	protected override System.Collections.IEnumerator Died() {
		yield return deathWait;
		while (transform.position.y > -10) {
			transform.Translate(-Vector3.up * (Time.deltaTime * 2));
			yield return null;
		}
		Destroy(gameObject);
	}
}
