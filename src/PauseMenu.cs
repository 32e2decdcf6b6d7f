/*
 * Drives the pause menu from LateUpdate: while paused it counts frames, labels Resume and Restart
 * by GIF encoding or upload state, routes the return action, and shows the GIF maker panel when
 * nothing else is open. A settings screen or the control mapper fades this menu out; when one
 * closes, focus returns to the first item. On unpause it stops taking input and hides the GIF
 * maker.
 */
using UnityEngine;
using UnityEngine.UI;

public class PauseMenu : MonoBehaviour 
{
	private const string buttonText_ResumeNormal = "RESUME";
	private const string buttonText_ResumeCreatingGIF = "WAITING FOR GIF...";
	private const string buttonText_RestartLevelNormal = "RESTART LEVEL";
	private const string buttonText_RestartLevelCreatingGIF = "WAITING FOR GIF...";

	public Text resumeButtonText;
	public Text restartLevelButtonText;

	public GameObject settingsUIGraphics;
	public GameObject settingsUIAudio;
	public GameObject settingsUIInput;
	public Transform settingsUIParent;
	private GameObject settingsUIInstance;
	public CanvasGroup gifMakerGroup;
	private CanvasGroup canvasGroup;

	/// <summary>
	/// Frames since the game paused; 0 while running.
	/// </summary>
	private int framesPaused = 0;
	private bool settingsWasShowing;
	private bool controlMapperWasShowing;

	private void Start ()
	{
		canvasGroup = GetComponent<CanvasGroup>();
	}

	private void LateUpdate ()
	{
		if (GameManager.Paused)
		{
			// Input and the first selection are set up once, on the first paused frame.
			if (framesPaused == 0)
			{
				canvasGroup.blocksRaycasts = true;
				canvasGroup.interactable = true;
				InputSystem.SelectFirstUIObject ();
			}
			framesPaused++;
			// While encoding, both labels show the waiting text and the return action is ignored.
			if (GifEncode.CreatingGif && !DisplayReplayTextures.uploadingGIF)
			{
				resumeButtonText.text = buttonText_ResumeCreatingGIF;
				restartLevelButtonText.text = buttonText_RestartLevelCreatingGIF;

			}
			else
			{
				resumeButtonText.text = buttonText_ResumeNormal;
				if (DisplayReplayTextures.uploadingGIF == false)
				{
					restartLevelButtonText.text = buttonText_RestartLevelNormal;
				}
				else
				{
					restartLevelButtonText.text = buttonText_RestartLevelCreatingGIF;
				}
				// framesPaused is 1 on the first paused frame, so a return press then is not
				// taken; later presses close the mapper, then a settings screen, then resume.
				if (framesPaused > 1 && InputSystem.GetButtonDown (RewiredConsts.Action.PauseAndUIReturn))
				{
					if (ControlMapperHelper.IsControlMapperOpen ())
					{
						ControlMapperHelper.HideControlMapper ();
					}
					else if (settingsUIInstance)
					{	
						// The field is not cleared; Unity's null check treats it as null once the
						// destroy takes effect.
						Destroy (settingsUIInstance);
					}
					else
					{
						GameManager.UnPause ();
					}
				}
			}
			if (!ControlMapperHelper.IsControlMapperOpen () && settingsUIInstance == null && IsGifMakerHidden ())
			{
				ShowGifMaker ();
			}
			if (settingsUIInstance || ControlMapperHelper.IsControlMapperOpen ())
			{
				canvasGroup.alpha = 0f;
				canvasGroup.blocksRaycasts = false;
				canvasGroup.interactable = false;
			}
			else
			{
				if (settingsWasShowing || controlMapperWasShowing)
				{
					InputSystem.SelectFirstUIObject();
				}
				// While a GIF encodes or the main player is dead, the menu shows at 0.4 alpha and
				// takes no input.
				if (GifEncode.CreatingGif || EntityManager.MainPlayer.IsDead ())
				{
					canvasGroup.alpha = 0.4f;
					canvasGroup.blocksRaycasts = false;
					canvasGroup.interactable = false;
				}
				else
				{
					canvasGroup.alpha = 1f;
					canvasGroup.blocksRaycasts = true;
					canvasGroup.interactable = true;
				}
			}
			// Read from the shared static flag, so any SettingsUI counts, not only one opened
			// here.
			settingsWasShowing = SettingsUI.SettingsShowing;
			controlMapperWasShowing = ControlMapperHelper.IsControlMapperOpen ();
		}
		else
		{
			// Input is switched off only on the first unpaused frame.
			if (framesPaused > 0)
			{
				canvasGroup.blocksRaycasts = false;
				canvasGroup.interactable = false;
			}
			framesPaused = 0;
			if (!IsGifMakerHidden ())
			{
				HideGifMaker ();
			}
		}
	}

	private void ShowGifMaker ()
	{
		gifMakerGroup.alpha = 1f;
		gifMakerGroup.blocksRaycasts = true;
	}

	private void HideGifMaker ()
	{
		gifMakerGroup.alpha = 0f;
		gifMakerGroup.blocksRaycasts = false;
	}

	private bool IsGifMakerHidden ()
	{
		// Any alpha below 1 counts as hidden.
		return gifMakerGroup.alpha < 1f;
	}

	/// <summary>
	/// Same steps as OptionsMenu.OpenSettings, but placed under settingsUIParent and hiding the GIF
	/// maker.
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
			t.SetParent(settingsUIParent);
			t.localPosition = new Vector3 ();
			t.localScale = new Vector3 (1f, 1f, 1f);

			HideGifMaker ();
		}
	}
	
	public void OpenGraphicsOptions ()
	{
		OpenSettings (settingsUIGraphics);
	}
	public void OpenInputOptions ()
	{
		OpenSettings (settingsUIInput);
	}
	public void OpenAudioOptions ()
	{
		OpenSettings (settingsUIAudio);
	}

	/// <summary>
	/// Acts only while paused; an open settings screen is removed so the mapper shows alone.
	/// </summary>
	public void OpenInputSettings ()
	{
		if (GameManager.Paused)
		{
			ControlMapperHelper.ShowControlMapper ();

			// remove options menu if it's open
			if (settingsUIInstance)
			{
				Destroy (settingsUIInstance);
			}
			HideGifMaker ();
		}
	}

	public void ResumeGame ()
	{
		if (!GifEncode.CreatingGif)
		{
			GameManager.UnPause ();
		}
	}

	public void RestartLevel ()
	{
		// Restarting waits for GIF encoding and upload to finish.
		if (GameManager.Paused && !GifEncode.CreatingGif && !DisplayReplayTextures.uploadingGIF)
		{
			GameManager.RestartLevel ();
		}
	}

	public void QuitToMenu ()
	{
		if (GameManager.Paused)
		{
			GameManager.LoadMenu();
		}
	}
}
