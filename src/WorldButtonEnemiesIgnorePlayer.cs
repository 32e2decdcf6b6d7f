/*
 * Sets CheatsManager.EnemiesIgnorePlayer while the button is pressed and clears it on release.
 */
using UnityEngine;

public class WorldButtonEnemiesIgnorePlayer : WorldButtonAction
{
	public override void DoPressAction()
	{
		CheatsManager.EnemiesIgnorePlayer = true;
	}

	public override void DoUnpressAction()
	{
		CheatsManager.EnemiesIgnorePlayer = false;
	}
}
