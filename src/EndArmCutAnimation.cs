/*
 * Clears the enemy's arm-cut flag when the animator leaves the state this behaviour sits on.
 */
using UnityEngine;

public class EndArmCutAnimation : StateMachineBehaviour
{
	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		Enemy enemy = animator.GetComponent<Enemy>();
		
		enemy.inArmCutAnimation = false;
	}
}
