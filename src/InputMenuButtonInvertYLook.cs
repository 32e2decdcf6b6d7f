/*
 * Toggle for inverted vertical look; the tick mirrors the InputSystem flag on enable and is
 * re-read after each press flips it.
 */
using UnityEngine;

public class InputMenuButtonInvertYLook : OptionsMenuToggleButton
{
	private void OnEnable ()
	{
		tickImage.enabled = InputSystem.ControlsInverted;
	}

	public override void ButtonPressed ()
	{
		InputSystem.SetInvertControls (!InputSystem.ControlsInverted);
		tickImage.enabled = InputSystem.ControlsInverted;
	}
}
