/*
 * Runs a dance routine whose pace is set by danciness. StartAnimation hashes the seven trigger
 * names, fires the idle and arms a timer. Each UpdateAnimation call counts the timer down and,
 * when it expires, fires a random move and draws a new wait. Basic dancers turn updates off, so
 * they stay in the idle.
 */
using UnityEngine;

public class EnemyDanceAnimation : EnemyNonCombatAnimation
{
	private const int NumDanceAnimations = 7;
	
	private const string AnimationDanceIdle = "NCDanceIdle";
	private const string AnimationDancePointLeft = "NCDancePointLeft";
	private const string AnimationDancePointRight = "NCDancePointRight";
	private const string AnimationDanceSpinLeft = "NCDanceSpinLeft";
	private const string AnimationDanceSpinRight = "NCDanceSpinRight";
	private const string AnimationDanceHandCircles = "NCDanceHandCircles";
	private const string AnimationDanceSideSwipes = "NCDanceSideSwipes";
	
	[Header("Ignore everything above")]
	public Danciness danciness;
	
	private float timeUntilNextDance;

	/// <summary>
	/// Net spin steps, kept between 0 and 2; starting at 1 allows one spin either way before the
	/// opposite direction is forced.
	/// </summary>
	private byte spinPosition = 1;
	
	/// <summary>
	/// Indexed by the numbers UpdateAnimation draws; slots 3 and 4 must stay the left and right
	/// spins, because the spin checks use those indices.
	/// </summary>
	private int[] danceHashes = new int[NumDanceAnimations];
	
	public enum Danciness
	{
		Basic,
		IntoIt,
		Travolta
	}
	
	public override void StartAnimation(Enemy enemy, Animator animator)
	{
		if(danciness == Danciness.Basic)
		{
			updateRequired = false;
		}
		else
		{
			updateRequired = true;
		}
		
		danceHashes[0] = Animator.StringToHash (AnimationDanceIdle);
		danceHashes[1] = Animator.StringToHash (AnimationDancePointLeft);
		danceHashes[2] = Animator.StringToHash (AnimationDancePointRight);
		danceHashes[3] = Animator.StringToHash (AnimationDanceSpinLeft);
		danceHashes[4] = Animator.StringToHash (AnimationDanceSpinRight);
		danceHashes[5] = Animator.StringToHash (AnimationDanceHandCircles);
		danceHashes[6] = Animator.StringToHash (AnimationDanceSideSwipes);
		
		animator.SetTrigger(danceHashes[0]);										// Set up idle animation
		
		timeUntilNextDance = RandomNextDanceTime();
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
		
		timeUntilNextDance -= Time.deltaTime;
		if(timeUntilNextDance <= 0)
		{
			timeUntilNextDance = RandomNextDanceTime();
		
			// Draws 1 to 6, so the idle in slot 0 is set only by StartAnimation. The loop redraws
			// a left spin at position 0 or a right spin at position 2. For example, a left spin
			// from 1 moves to 0, and the next left spin is redrawn.
			int n = Random.Range(1, NumDanceAnimations);
			while((n == 3 && spinPosition == 0) || (n == 4 && spinPosition == 2))
				n = Random.Range(1, NumDanceAnimations);

			if(n == 3)
			{		// Spin Left
				spinPosition--;

				// Root motion lets the spin clips move the enemy; other moves and StopAnimation
				// turn it off again.
				animator.applyRootMotion = true;
			}
			else if(n == 4)
			{		// Spin Right
				spinPosition++;

				animator.applyRootMotion = true;
			}
			else
			{
				animator.applyRootMotion = false;			
			}

			animator.SetTrigger(danceHashes[n]);
		}
	}

	private float RandomNextDanceTime()
	{		
		switch(danciness)
		{
			case Danciness.Basic:
				return 10000f;
				
			case Danciness.IntoIt:
				return Random.Range(1f, 5f);
				
			case Danciness.Travolta:
				return Random.Range(0.7f, 3f);
				
			default:
				return 1f;
		}		
	}
}
