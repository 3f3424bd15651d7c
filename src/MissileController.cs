using System.Collections;
using UnityEngine;

// A shot or spell spawned by MissileManager. Without SetTarget it is only a visual (lava cloud, disguise).
public class MissileController : MonoBehaviour {

	private const float SPEED = 15f;			// meters per second
	private const float HIT_DIST = 0.5f;
	private const float MAX_FLIGHT = 2f;		// seconds before a missed shot is removed
	private const float LINGER = 1.5f;			// seconds a spell stays after its last hit
	private const float TRAP_TIME = 60f;		// unsprung traps disappear after this
	private const float LINE_LENGTH = 10f;
	private const float LINE_WIDTH = 1.5f;

	private UnitController attacker;
	private UnitStats.Attack atk;
	private UnitController target;
	private Vector3 dir;
	private AudioSource aud;

	public void SetTarget(UnitController attacker, UnitStats.Attack atk, UnitController target, float angleOffset) {
		this.attacker = attacker;
		this.atk = atk;
		this.target = target;
		aud = GetComponent<AudioSource>();
		GameManager.sm.PlaySound3D(aud, MissileManager.MissileSound(atk.missile));

		Vector3 aim = target != null && target != attacker ? target.transform.position - transform.position : attacker.transform.forward;
		aim.y = 0f;
		dir = Quaternion.AngleAxis(angleOffset, Vector3.up) * (aim.sqrMagnitude > 0.001f ? aim.normalized : Vector3.forward);
		transform.rotation = Quaternion.LookRotation(dir);

		switch (atk.aoe) {
		case UnitStats.AoE.Single:
			StartCoroutine(Fly(angleOffset == 0f));
			break;
		case UnitStats.AoE.Direct:
			StartCoroutine(Attached());
			break;
		case UnitStats.AoE.TrapMedium:
			StartCoroutine(Trap());
			break;
		default:
			StartCoroutine(Area());
			break;
		}
	}

	// straight at the target (homing), or along the multi-shot angle hitting the first enemy met
	private IEnumerator Fly(bool homing) {
		float endTime = Time.time + MAX_FLIGHT;
		while (Time.time < endTime) {
			UnitController hit = null;
			if (homing && target != null && target.health > 0) {
				Vector3 aim = target.transform.position + Vector3.up - transform.position;
				if (aim.magnitude <= HIT_DIST + SPEED * Time.deltaTime) {
					hit = target;
				} else {
					transform.rotation = Quaternion.LookRotation(aim);
				}
			} else if (!homing) {
				UnitController close = attacker.stats.IsFriendly() ? EnemyManager.ClosestEnemy(transform.position, false) : PlayerManager.ClosestFriendly(transform.position);
				if (close != null && close.health > 0 && (close.transform.position - transform.position).sqrMagnitude < 1f) {
					hit = close;
				}
			}
			if (hit != null) {
				Hit(hit);
				break;
			}
			transform.position += transform.forward * SPEED * Time.deltaTime;
			yield return null;
		}
		Destroy(gameObject);
	}

	private void Hit(UnitController unit) {
		GameManager.sm.PlaySound3D(aud, MissileManager.HitSound(atk.missile));
		if (atk.missile == MissileManager.MissileType.Piercing && attacker.stats.IsFriendly()) {
			// through the target and the enemies behind it
			Vector3 start = unit.transform.position - dir;
			EnemyManager.HitCloseEnemies(attacker, atk, start + dir * LINE_LENGTH / 2f, LINE_LENGTH / 2f + 1f,
				Vector3.zero, 0f, Quaternion.LookRotation(dir), 1f, 0, null);
		} else {
			unit.TakeHit(attacker, atk);
		}
	}

	// parented to the target by the caller; astral blades ride on the player while the flag lasts
	private IEnumerator Attached() {
		if (target != null && target != attacker) {
			Hit(target);
			yield return new WaitForSeconds(LINGER);
		} else {
			while (AbilityManager.GetFlag(AbilityInfo.Flag.AstralBlades)) {
				yield return null;
			}
		}
		Destroy(gameObject);
	}

	// waits for an enemy to step close, then works as an area
	private IEnumerator Trap() {
		float endTime = Time.time + TRAP_TIME;
		float radius = Radius(atk.aoe);
		while (Time.time < endTime) {
			UnitController close = EnemyManager.ClosestEnemy(transform.position, false);
			if (close != null && (close.transform.position - transform.position).sqrMagnitude < radius * radius / 4f) {
				yield return Area();
				yield break;
			}
			yield return null;
		}
		Destroy(gameObject);
	}

	// hits around itself (or along a line, or heals) once or every second for the spell's time
	private IEnumerator Area() {
		float duration = Duration(atk.missile);
		float period = atk.missile == MissileManager.MissileType.Eruption ? 0.5f : 1f;
		WaitForSeconds wait = new WaitForSeconds(period);
		float endTime = Time.time + duration;
		do {
			if (attacker == null) {
				break;
			}
			if (atk.aoe == UnitStats.AoE.Heal) {
				transform.position = attacker.transform.position;
				PlayerController player = attacker as PlayerController;
				if (player != null) {
					player.Heal(atk.minDamage);
				}
			} else if (atk.aoe == UnitStats.AoE.LongThrough) {
				EnemyManager.HitCloseEnemies(attacker, atk, transform.position + dir * LINE_LENGTH / 2f, LINE_LENGTH / 2f + 1f,
					Vector3.zero, 0f, Quaternion.LookRotation(dir), LINE_WIDTH, 0, null);
			} else if (attacker.stats.IsFriendly()) {
				EnemyManager.HitCloseEnemies(attacker, atk, transform.position, Radius(atk.aoe), Vector3.zero, 0f, Quaternion.identity, 0f, 0, null);
			} else {
				PlayerManager.HitCloseFriendlies(attacker, atk, transform.position, Radius(atk.aoe));
			}
			yield return wait;
		} while (Time.time < endTime);
		yield return new WaitForSeconds(LINGER);
		Destroy(gameObject);
	}

	public static float Radius(UnitStats.AoE aoe) {
		switch (aoe) {
		case UnitStats.AoE.TargetSmall: return 2.5f;
		case UnitStats.AoE.TargetMedium: return 3.5f;
		case UnitStats.AoE.TargetLarge: return 5f;
		case UnitStats.AoE.SelfSmall: return 3f;
		case UnitStats.AoE.SelfMedium: return 5f;
		case UnitStats.AoE.SelfLarge: return 8f;
		case UnitStats.AoE.SelfHuge: return 15f;
		case UnitStats.AoE.TrapMedium: return 3.5f;
		}
		return 3f;
	}

	// seconds of the spells that keep hitting (from the ability texts); 0 hits once
	private static float Duration(MissileManager.MissileType type) {
		switch (type) {
		case MissileManager.MissileType.FireRain:
		case MissileManager.MissileType.DarkBlaze:
		case MissileManager.MissileType.DarkPrison:
		case MissileManager.MissileType.HealingMist:
		case MissileManager.MissileType.FlameTrap:
			return 6f;
		case MissileManager.MissileType.HolyQuake:
		case MissileManager.MissileType.Plague:
		case MissileManager.MissileType.FrostTrap:
			return 8f;
		case MissileManager.MissileType.Eruption:
			return 1.5f;
		}
		return 0f;
	}
}
