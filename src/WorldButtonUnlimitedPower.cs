/*
 * Sets CheatsManager.UnlimitedPower while the button is pressed and clears it on release.
 */
using UnityEngine;

public class WorldButtonUnlimitedPower : WorldButtonAction
{
	public override void DoPressAction()
	{
		CheatsManager.UnlimitedPower = true;
	}

	public override void DoUnpressAction()
	{
		CheatsManager.UnlimitedPower = false;
	}
}
