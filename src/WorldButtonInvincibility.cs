/*
 * Sets CheatsManager.Invincibility while the button is pressed and clears it on release.
 */
using UnityEngine;

public class WorldButtonInvincibility : WorldButtonAction
{
	public override void DoPressAction()
	{
		CheatsManager.Invincibility = true;
	}

	public override void DoUnpressAction()
	{
		CheatsManager.Invincibility = false;
	}
}
