/*
 * Writes end-of-level results into two text blocks: combat time as mm:ss.hh plus kills, and the
 * per-level weapon and power counters.
 */
using UnityEngine;
using UnityEngine.UI;

public class EndOfLevelStats : MonoBehaviour
{
	private const float SecondsToMinutes = 1f / 60f;
	
	public Text leftSideText;
	public Text rightSideText;
	
	public void ShowStats()
	{
		// For 125.5 s of combat this gives 2 minutes, then 5 seconds and 50 hundredths, shown as
		// "02:05.50". More than 99 minutes shows three digits.
		int minutes = Mathf.FloorToInt(GameManager.LevelTimeInCombat * SecondsToMinutes);
		int seconds = Mathf.FloorToInt(GameManager.LevelTimeInCombat - (minutes * 60));
		// Hundredths are truncated, not rounded, so 0.999 of a second shows as 99.
		int hundreths = Mathf.FloorToInt((GameManager.LevelTimeInCombat - Mathf.Floor(GameManager.LevelTimeInCombat)) * 100);
		
		string minutesString = minutes.ToString();
		// One zero is prepended when under 2 characters: 2 becomes "02", and 12 stays "12".
		if (minutesString.Length < 2)
		{
			minutesString = "0" + minutesString;
		}
		string secondsString = seconds.ToString();
		if (secondsString.Length < 2)
		{
			secondsString = "0" + secondsString;
		}
		string hundrethsString = hundreths.ToString();
		if (hundrethsString.Length < 2)
		{
			hundrethsString = "0" + hundrethsString;
		}
		
		string timeText = string.Format("{0}:{1}.{2}", minutesString, secondsString, hundrethsString);
		
		LevelProgression levelProgression = FindObjectOfType<LevelProgression>();
		string killsText;
		// With no LevelProgression in the scene, only the raw kill count is shown, without a
		// total.
		if (levelProgression != null)
		{
			killsText = string.Format("{0} / {1}", CharacterManager.EnemiesKilled, levelProgression.totalEnemies);
		}
		else
		{
			killsText = string.Format("{0}", CharacterManager.EnemiesKilled);
		}
        // Left-pads to 16 characters so the kills line up with the time above. For example, "7 /
        // 30" gets 10 leading spaces.
        while (killsText.Length < 16)
        {
            killsText = " " + killsText;
        }
		
		leftSideText.text = string.Format("TIME:         {0}\nKILLS:{1}", timeText, killsText);
		
		rightSideText.text = string.Format("WEAPONS USED:        {0}\nWEAPONS BROKEN:      {1}\nSHOCKWAVES:          {2}\nBERSERKS:            {3}\nSMITES:              {4}",
				StatsManager.CurrentLevelWeaponsUsed, StatsManager.CurrentLevelWeaponsBroken, StatsManager.CurrentLevelShockwaves, StatsManager.CurrentLevelBerserks, StatsManager.CurrentLevelSmites);
		
	}
}
