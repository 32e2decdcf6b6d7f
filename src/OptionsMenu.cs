/*
 * Options root that opens graphics, audio or input screens beside itself and hides while one of
 * them or the control mapper is open. The return action closes the mapper first, then an open
 * screen, then this menu.
 */
using UnityEngine;

public class OptionsMenu : SettingsUI
{
	private CanvasGroup canvasGroup;

	public GameObject settingsUIGraphics;
	public GameObject settingsUIAudio;
	public GameObject settingsUIInput;
	private GameObject settingsUIInstance;

	protected override void OnEnable ()
	{
		base.OnEnable ();
		canvasGroup = GetComponent<CanvasGroup> ();
	}

	private void Update ()
	{
		if (InputSystem.GetButtonDown (RewiredConsts.Action.PauseAndUIReturn))
		{
			if (ControlMapperHelper.IsControlMapperOpen ())
			{
				ControlMapperHelper.HideControlMapper ();
			}
			else if (settingsUIInstance)
			{
				Destroy (settingsUIInstance);
				settingsUIInstance = null;
			}
			else
			{
				CloseSettings ();
			}
		}
		if (settingsUIInstance || ControlMapperHelper.IsControlMapperOpen ())
		{
			canvasGroup.alpha = 0f;
			canvasGroup.blocksRaycasts = false;
			canvasGroup.interactable = false;
		}
		else
		{
			if (settingsWasShowing)
			{
				// A sub-screen existed last frame, so focus goes back to this menu's first item.
				InputSystem.SelectUIObject (firstSelectedItem);
			}
			canvasGroup.alpha = 1f;
			canvasGroup.blocksRaycasts = true;
			canvasGroup.interactable = true;
		}
		settingsWasShowing = settingsUIInstance != null;
	}

	private void LateUpdate ()
	{
		// Destroying a sub-screen clears the shared SettingsShowing flag through
		// SettingsUI.OnDestroy; setting it every frame keeps it true while this menu is open.
		SettingsShowing = true;
	}

	bool settingsWasShowing;

	public void OpenGraphicsOptions ()
	{
		OpenSettings (settingsUIGraphics);
	}
	public void OpenAudioOptions ()
	{
		OpenSettings (settingsUIAudio);
	}
	public void OpenInputOptions ()
	{
		OpenSettings (settingsUIInput);
	}

	/// <summary>
	/// Any open screen is dropped first and nothing opens while a GIF is encoding; the new screen
	/// goes under this menu's parent at zero position and unit scale.
	/// </summary>
	public void OpenSettings (GameObject settingsUI)
	{
		if (settingsUIInstance)
		{
			Destroy (settingsUIInstance);
			settingsUIInstance = null;
		}
		if (!GifEncode.CreatingGif && !settingsUIInstance)
		{
			settingsUIInstance = GameObject.Instantiate (settingsUI);
			InputSystem.SelectUIObject (settingsUIInstance.GetComponent<SettingsUI>().firstSelectedItem);
			Transform t = settingsUIInstance.transform;
			t.SetParent (transform.parent);
			t.localPosition = new Vector3 ();
			t.localScale = new Vector3 (1f, 1f, 1f);
		}
	}
}
