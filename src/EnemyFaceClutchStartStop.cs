/*
 * Keeps the enemy's face-clutch flag true only while the animator is inside this behaviour's
 * state.
 */
using UnityEngine;

public class EnemyFaceClutchStartStop : StateMachineBehaviour
{

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		Enemy enemy =	animator.GetComponent<Enemy>();
			
		enemy.inFaceClutchAnimation = true;
	}
	
	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{	
		Enemy enemy =	animator.GetComponent<Enemy>();
			
		enemy.inFaceClutchAnimation = false;
	}
}
