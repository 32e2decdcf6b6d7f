/*
 * Ends the enemy's attack when the animator leaves this behaviour's state.
 */
using UnityEngine;

public class EnemyStopAttack : StateMachineBehaviour
{
	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		Enemy enemy = animator.GetComponent<Enemy>();
		
		enemy.StopAttacking();
	}
}
