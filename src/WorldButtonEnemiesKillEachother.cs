/*
 * Sets CheatsManager.EnemiesKillEachother while the button is pressed and clears it on release.
 */
using UnityEngine;

public class WorldButtonEnemiesKillEachother : WorldButtonAction
{
	public override void DoPressAction()
	{
		CheatsManager.EnemiesKillEachother = true;
	}

	public override void DoUnpressAction()
	{
		CheatsManager.EnemiesKillEachother = false;
	}
}
