/*
 * Loops a DJ enemy's idle. StartAnimation fires the scratch trigger and arms a timer, and each
 * UpdateAnimation call counts the timer down. When it expires, a randomly chosen scratch, cheer or
 * adjust trigger fires.
 */
using UnityEngine;

public class EnemyDJAnimation : EnemyNonCombatAnimation
{
	private const string AnimationDanceScratch = "NCDJScratch";
	private const string AnimationDanceAdjust = "NCDJAdjust";
	private const string AnimationDanceCheer = "NCDJCheer";
	
	private float timeUntilNextAnim;
	
	private bool isScratching;
	
	public override void StartAnimation(Enemy enemy, Animator animator)
	{
		updateRequired = true;
		
		animator.SetTrigger(AnimationDanceScratch);
		
		timeUntilNextAnim = RandomNextAnimTime(true);
	}
	
	public override void StopAnimation(Animator animator)
	{
		animator.applyRootMotion = false;
		
		updateRequired = false;
	}
	
	public override void UpdateAnimation(Animator animator)
	{
		if(updateRequired == false)
			return;
		
		timeUntilNextAnim -= Time.deltaTime;
		if(timeUntilNextAnim <= 0)
		{
			// Integer Random.Range excludes its upper bound, so n is 0, 1 or 2, each with a
			// one-in-three chance.
			int n = Random.Range(0, 3);
			isScratching = n == 0;
			
			if(isScratching)
			{
				animator.SetTrigger(AnimationDanceScratch);
			}
			else if(n == 1)
			{
				animator.SetTrigger(AnimationDanceCheer);
			}
			else
			{
				animator.SetTrigger(AnimationDanceAdjust);
			}
			
			// The wait depends on the move just picked, so a scratch tends to last longer before
			// the next switch.
			timeUntilNextAnim = RandomNextAnimTime(isScratching);
		}
	}
	
	private float RandomNextAnimTime(bool isScratching)
	{
		if(isScratching)
		{
			return Random.Range(1f, 5f);
		}
		
		return Random.Range(0.7f, 3.5f);
	}
}
