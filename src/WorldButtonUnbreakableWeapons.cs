/*
 * Sets CheatsManager.UnbreakableWeapons while the button is pressed and clears it on release.
 */
using UnityEngine;

public class WorldButtonUnbreakableWeapons : WorldButtonAction
{
	public override void DoPressAction()
	{
		CheatsManager.UnbreakableWeapons = true;
	}

	public override void DoUnpressAction()
	{
		CheatsManager.UnbreakableWeapons = false;
	}
}
