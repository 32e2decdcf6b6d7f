/*
 * Activates the assigned object when the button is pressed and deactivates it when it is released.
 */
using UnityEngine;

public class WorldButtonObjectActiveToggle : WorldButtonAction
{
	public GameObject objectToToggle;

	public override void DoPressAction()
	{
		objectToToggle.SetActive(true);
	}

	public override void DoUnpressAction()
	{
		objectToToggle.SetActive(false);
	}
}
