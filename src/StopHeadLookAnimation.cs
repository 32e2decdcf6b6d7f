/*
 * Turns the enemy's head look off while the animator is in this behaviour's state and back on when
 * it exits.
 */
using UnityEngine;

public class StopHeadLookAnimation : StateMachineBehaviour
{
		public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
				Enemy enemy = animator.GetComponent<Enemy>();
			
				enemy.allowHeadLook = false;
		}
	
		public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
				Enemy enemy = animator.GetComponent<Enemy>();
			
				enemy.allowHeadLook = true;
		}
}
