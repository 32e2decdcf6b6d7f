/*
 * Toggle for gamepad vibration; the tick mirrors the InputSystem flag on enable and is re-read
 * after each press flips it.
 */
using UnityEngine;

public class InputMenuButtonGamepadVibration : OptionsMenuToggleButton
{
	private void OnEnable ()
	{
		tickImage.enabled = InputSystem.AllowVibration;
	}

	public override void ButtonPressed ()
	{
		InputSystem.SetAllowVibration (!InputSystem.AllowVibration);
		tickImage.enabled = InputSystem.AllowVibration;
	}
}
