/*
 * Sets CheatsManager.AlwaysKOKick while the button is pressed and clears it on release.
 */
using UnityEngine;

public class WorldButtonAlwaysKOKick : WorldButtonAction
{
	public override void DoPressAction()
	{
		CheatsManager.AlwaysKOKick = true;
	}

	public override void DoUnpressAction()
	{
		CheatsManager.AlwaysKOKick = false;
	}
}
