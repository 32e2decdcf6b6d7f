/*
 * Input settings screen that opens the control remapper and, on the frame it sees the remapper
 * close, reselects its first item.
 */
using UnityEngine;
using UnityEngine.UI;

public class InputOptionsMenu : SettingsUI
{
	public void OpenControlsRemapper ()
	{
		ControlMapperHelper.ShowControlMapper ();
	}

	bool controlMapperShowing = false;

	private void Update ()
	{
		if (controlMapperShowing && !ControlMapperHelper.IsControlMapperOpen ())
		{
			InputSystem.SelectUIObject (firstSelectedItem);
		}
		controlMapperShowing = ControlMapperHelper.IsControlMapperOpen ();
	}
}
