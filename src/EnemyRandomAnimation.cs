/*
 * Cycles an enemy through a configured list of non-combat triggers. It fires a random one on start
 * and another each time a wait of randomMin to randomMax seconds runs out.
 */
using UnityEngine;

public class EnemyRandomAnimation : EnemyNonCombatAnimation
{
	public AnimationTriggers[] randomAnimations;
	
	public float randomMin = 5;
	public float randomMax = 10;
	
	private float timeUntilNextAnim;
	
	public override void StartAnimation(Enemy enemy, Animator animator)
	{
		updateRequired = true;

		// The integer overload excludes Length, so every entry can be drawn; an empty array makes
		// the lookup throw.
		int n = Random.Range(0, randomAnimations.Length);
		animator.SetTrigger(randomAnimations[n].ToString());
		
		timeUntilNextAnim = RandomNextAnimTime();
	}

	public override void StopAnimation(Animator animator)
	{
		updateRequired = false;
	}
	
	public override void UpdateAnimation(Animator animator)
	{
		if(updateRequired == false)
			return;
		
		timeUntilNextAnim -= Time.deltaTime;
		if(timeUntilNextAnim <= 0)
		{					
			int n = Random.Range(0, randomAnimations.Length);
			animator.SetTrigger(randomAnimations[n].ToString());

			timeUntilNextAnim = RandomNextAnimTime();
		}
	}
	
	private float RandomNextAnimTime()
	{				
		return Random.Range(randomMin, randomMax);
	}
}
