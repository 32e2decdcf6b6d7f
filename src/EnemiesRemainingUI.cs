/*
 * Shows a remaining-enemies counter whenever the count changes to below 10. It stays fully visible
 * for 6 seconds, then fades over 5. When the count changes to 0, the counter and subtext fade out
 * while the level-complete text fades in. The whole group is hidden once the player is dead or has
 * won.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnemiesRemainingUI : MonoBehaviour
{
	private const float ShowTime = 6;
	private const float FadeTime = 5;
	private const float ShowTimeRecip = 1 / ShowTime;
	private const float FadeTimeRecip = 1 / FadeTime;
	
	private const int MinEnemiesRemaining = 10;

	public CanvasGroup canvasGroup;
	
	public Text counterText;
	public Text subText;
	public Text levelCompleteText;
	
	private Color colour = new Color(1, 1, 1, 1);
	
	private bool levelComplete;

	private int enemiesRemainingPrevious;
	
	private float timeLeft;
	
	private void OnEnable()
	{
        // Starts hidden, with the level-complete text transparent, so only a count change can
        // reveal it.
        canvasGroup.alpha = 0;
		colour.a = 0;
		levelCompleteText.color = colour;
	}
	
	private void Update()
	{
		if (GameManager.DeadOrWon)
		{
			canvasGroup.alpha = 0;
            return;
		}

		// The display reacts only to a change in the count, so a steady count never restarts the
		// timer.
		if (enemiesRemainingPrevious != LevelProgression.EnemiesRemaining)
		{
			enemiesRemainingPrevious = LevelProgression.EnemiesRemaining;
			if (enemiesRemainingPrevious < MinEnemiesRemaining)
			{
				levelComplete = enemiesRemainingPrevious == 0;
				counterText.text = enemiesRemainingPrevious.ToString();
				// 6 + 5 gives 11 s: opaque while more than 5 s are left, then fading.
				timeLeft = ShowTime + FadeTime;
			}
			else
			{
				// A count of 10 or more stops the countdown.
				timeLeft = 0;
			}
		}
		
		if (timeLeft > 0)
		{
			// Unscaled time keeps the display timing independent of slow motion.
			timeLeft -= Time.unscaledDeltaTime;
			
			if (timeLeft > FadeTime)
			{
				canvasGroup.alpha = 1;
			}
			else if (timeLeft > 0)
			{
				// Quadratic. At timeLeft = 2.5 the fade amount is 0.5, giving alpha 0.25.
				float fadeAmount = timeLeft * FadeTimeRecip;
				// At fadeAmount 0.5 both sides have alpha 0.25, a cross-fade. The group alpha
				// stays 1 here, so the complete text stays visible.
				if (levelComplete)
				{
					colour.a = fadeAmount * fadeAmount;
					subText.color = colour;
					counterText.color = colour;
					fadeAmount = 1 - fadeAmount;
					colour.a = fadeAmount * fadeAmount;
					levelCompleteText.color = colour;
				}
				else
				{		
					canvasGroup.alpha = fadeAmount * fadeAmount;			
				}
			}
			else
			{
				// Reached only on the frame timeLeft drops to 0 or below, and snaps everything to
				// its final state.
				if (levelComplete)
				{
					colour.a = 0;
					subText.color = colour;
					counterText.color = colour;
					colour.a = 1;
					levelCompleteText.color = colour;
				}
				else
				{		
					canvasGroup.alpha = 0;
				}
			}
		}
	}
}
