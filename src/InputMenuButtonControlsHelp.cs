/*
 * Toggle for controls help; the tick mirrors the stored flag on enable and is re-read after each
 * press flips it.
 */
using UnityEngine;

public class InputMenuButtonControlsHelp : OptionsMenuToggleButton
{
	private void OnEnable ()
	{
		tickImage.enabled = ControlsHelp.ShowControlsHelp;
	}

	public override void ButtonPressed ()
	{
		ControlsHelp.SetHelpVisibility (!ControlsHelp.ShowControlsHelp);
		tickImage.enabled = ControlsHelp.ShowControlsHelp;
	}
}
