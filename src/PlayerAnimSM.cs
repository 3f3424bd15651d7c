/*
 * Animator state callback that, on entering a state, reports attacks and motions to the owning
 * unit and sets the atkspeed or movespeed parameter.
 */
using UnityEngine;

// used to signify when state machine transitions should occur
public class PlayerAnimSM : StateMachineBehaviour {

	public int attackNum;
	public int motionNum;

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		UnitController unit = animator.GetComponentInParent<UnitController>();
		if (unit == null) {
			return;
		}
		if (unit is PlayerController) {
			PlayerController player = (PlayerController)unit;
			if (attackNum > 0) {
				player.AnimAttack(attackNum);
				// scale attack speed animations with the current equipped weapon's speed
				float baseSpeed = stateInfo.length * stateInfo.speedMultiplier;
				float weaponSpeed = player.stats.attacks[attackNum - 1].atksPerSec;
				float abilitySpeed = 1 + AbilityInfo.CalcBuff(AbilityInfo.Buff.AttackSpeed);
				// Example: a 0.5 s clip at multiplier 1 with 2 attacks per second gives 1.0, which
				// is then multiplied by 1 plus any attack speed buff. A weapon with no speed
				// leaves only the buff.
				float speed = (weaponSpeed > 0 ? baseSpeed * weaponSpeed : 1) * abilitySpeed;
				animator.SetFloat("atkspeed", speed);
				if (attackNum < 2) {
					if (!player.QueueSpecial()) {
						// for real-time attacks, queue next action right away
						GameManager.am.StartQueuedAction();
					}
				}
			} else if (motionNum > 0) {
				player.AnimStartMotion();
			} else { // move
				float moveSpeed = 1;
				if (player.stats != null) {
					moveSpeed = 1 + AbilityInfo.CalcBuff(AbilityInfo.Buff.MoveSpeed);
				}
				// The factor is averaged with 1, so a 1.4 move speed plays at 1.2.
				animator.SetFloat("movespeed", (moveSpeed + 1) / 2);
			}
		} else { // enemy, follower
			if (attackNum > 0) {
				unit.AnimAttack(attackNum);
				animator.SetFloat("atkspeed", unit.stats.attackSpeedFactor);
			} else {
				// Dividing by x scale slows the walk cycle of larger units.
				float moveSpeed = unit.stats.moveSpeedFactor / unit.transform.localScale.x;
				animator.SetFloat("movespeed", (moveSpeed + 1) / 2);
			}
		}
	}
}
