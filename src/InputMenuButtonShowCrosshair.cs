/*
 * Toggle for an always-shown crosshair; the tick mirrors the InputSystem flag on enable and is
 * re-read after each press flips it.
 */
using UnityEngine;

public class InputMenuButtonShowCrosshair : OptionsMenuToggleButton
{
	private void OnEnable ()
	{
		tickImage.enabled = InputSystem.PermanentCrosshair;
	}

	public override void ButtonPressed ()
	{
		InputSystem.SetPermanentCrosshair (!InputSystem.PermanentCrosshair);
		tickImage.enabled = InputSystem.PermanentCrosshair;
	}
}
