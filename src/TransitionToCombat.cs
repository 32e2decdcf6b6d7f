using UnityEngine;

/// <summary>
/// Starts the enemy's combat animation when this state is exited.
/// </summary>
public class TransitionToCombat : StateMachineBehaviour
{
		public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
				Enemy enemy = animator.GetComponent<Enemy>();
			
				// Combat starts with a 0.3 blend as the non-combat state ends.
				enemy.StartCombatAnimation(.3f);
		}
}
