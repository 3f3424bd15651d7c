using UnityEngine;

/// <summary>
/// Sets animation speed parameters from the unit's stats when an animator state starts; attackNum 0
/// marks a movement state.
/// </summary>
public class EnemyAnimSM : StateMachineBehaviour
{
	public int attackNum;

	// Called on frame that enters state

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		// Mandatory dependencies

		UnitController enemy = animator.GetComponent<UnitController>();
		if (enemy == null)
		{
			return;
		}

		// Attack state

		if (attackNum > 0)
		{
			// Apply speed factor

			enemy.AnimAttack(attackNum);
			animator.SetFloat("atkspeed", enemy.stats.attackSpeedFactor);
		}
		else // Movement state
		{
			// Apply speed factors

			float moveFactor = enemy.stats.moveSpeedFactor / enemy.transform.localScale.x;

			// Apply speed, factoring in baseline of 1

			animator.SetFloat("movespeed", (1f + moveFactor) / 2f);
		}
	}
}
