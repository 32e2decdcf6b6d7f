/*
 * Runs a graphics settings screen: on first enable it clones a template row per configured option,
 * turns row 1 into a fullscreen button and the template itself into the resolution button at row
 * 0, and links every row back to this menu. Rows report edits through OptionChanged and
 * OptionUnchanged, which count pending edits to swap Close for Apply and Cancel; ApplyChanges and
 * CancelChanges pass the decision to every row and then recheck presets.
 * FindPresetForCurrentSettings picks the first preset matching the rows' current levels or shows
 * CUSTOM. Update lets a gamepad keep a selection and step options with the stick.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class GraphicsOptionsMenu : SettingsUI
{
	/// <summary>
	/// Named set of levels, one per entry of graphicsOptions in the same order; a negative level
	/// means the preset ignores that option.
	/// </summary>
	[Serializable]
	public class GraphicsMenuPreset
	{
		public string name;
		public int[] optionQualities;
	}

	[Serializable]
	public class GraphicsMenuOption
	{
		public string name;
		public short graphicsOption = -1;
		public int[] qualityLevels;
		public string[] qualityLevelName;
	}

	private const string PRESETPREFIX = "PRESET: ";

	// Section 1 - Menu options:
	public GraphicsMenuPreset[] presets;

	public GraphicsMenuOption[] graphicsOptions;

	public float yOffset = -50f;

	// Section 1.5 - Menu Buttons:
	private GraphicsMenuButton[] graphicsMenuButtons;
	public GameObject templateButton;

	// Section 2 - Menu UI assets:
	public GameObject closeButton;
	public GameObject applyButton;
	public GameObject cancelButton;

	public GameObject presetButtonObject;
	public Text presetButtonText;
	public Button presetLeftButton;
	public Button presetRightButton;

	// Section 3 - helper values:
	private int selectedPreset = -1;
	/// <summary>
	/// Rows with an unapplied edit; 0 shows Close, above 0 shows Apply and Cancel.
	/// </summary>
	private int numOptionsChanged = 0;

	/// <summary>
	/// Last valid selection, restored when the UI loses its selection.
	/// </summary>
	private GameObject previouslySelectedObject = null;
	/// <summary>
	/// Last frame's horizontal axis, so only a fresh push steps an option.
	/// </summary>
	private float previousHorizontalInput = 0f;

	protected override void OnEnable ()
	{
		// Show settings and update settings lists...
		base.OnEnable ();
		// The buttons are built once, since the template now holds the resolution component; a
		// later enable only refreshes them from the current settings.
		if (graphicsMenuButtons != null)
		{
			// Each row reloads its state, then CancelChanges clears the pending count and restores
			// Close.
			for (int i = 0; i < graphicsMenuButtons.Length; i++)
			{
				graphicsMenuButtons [i].Init ();
			}
			CancelChanges ();
			return;
		}
		// Needs at least two options, since rows 0 and 1 are cast to the resolution and fullscreen
		// types below.
		int _numGraphicsOptions = graphicsOptions.Length;
		graphicsMenuButtons = new GraphicsMenuButton[_numGraphicsOptions];

		Transform _templateButtonTransform = templateButton.transform;

		// Starts at 1 because the template becomes row 0; each clone sits yOffset*i from it, e.g.
		// row 3 with -50 is 150 units lower.
		for (int i = 1; i < _numGraphicsOptions; i++)
		{
			GraphicsMenuOption _graphicsMenuOption = graphicsOptions [i];
			GameObject _newGraphicsButton = GameObject.Instantiate (templateButton);
			Transform _graphicsButtonTransform = _newGraphicsButton.transform;
			_graphicsButtonTransform.SetParent (_templateButtonTransform.parent);
			Vector3 _graphicsButtonPosition = _templateButtonTransform.localPosition;
			_graphicsButtonPosition.y += yOffset * i;
			_graphicsButtonTransform.localPosition = _graphicsButtonPosition;
			_graphicsButtonTransform.localRotation = _templateButtonTransform.localRotation;
			_graphicsButtonTransform.localScale = _templateButtonTransform.localScale;

			GraphicsMenuButton _graphicsButton = _newGraphicsButton.GetComponent<GraphicsMenuButton> ();

			// This row is not initialized here; that waits until it knows the resolution row.
			if (i == 1)
			{
				// button requires a special component for special functions
				GraphicsMenuButtonFullscreen _graphicsMenuButtonFullscreen =
					_newGraphicsButton.AddComponent<GraphicsMenuButtonFullscreen> ();
				_graphicsMenuButtonFullscreen.buttonText = _graphicsButton.buttonText;
				_graphicsMenuButtonFullscreen.buttonLeft = _graphicsButton.buttonLeft;
				_graphicsMenuButtonFullscreen.buttonRight = _graphicsButton.buttonRight;

				// nullify original listeners, and replace with overrides
				_graphicsMenuButtonFullscreen.buttonLeft.GetComponent<Button> ().onClick.RemoveAllListeners ();
				_graphicsMenuButtonFullscreen.buttonRight.GetComponent<Button> ().onClick.RemoveAllListeners ();
				_graphicsMenuButtonFullscreen.buttonLeft.GetComponent<Button> ().onClick.AddListener (_graphicsMenuButtonFullscreen.DecrementOption);
				_graphicsMenuButtonFullscreen.buttonRight.GetComponent<Button> ().onClick.AddListener (_graphicsMenuButtonFullscreen.IncrementOption);

				// Delete original component:
				Destroy (_graphicsButton);

				_graphicsMenuButtonFullscreen.graphicsOptionsMenu = this;

				graphicsMenuButtons [i] = _graphicsMenuButtonFullscreen;
			}
			else
			{
				graphicsMenuButtons [i] = _graphicsButton;
				_graphicsButton.graphicsOptionsMenu = this;
				_graphicsButton.graphicsMenuOption = _graphicsMenuOption;

				_graphicsButton.Init ();
			}
		}

		// resolution button requires a special component for special functions

		GraphicsMenuButton _templateButton = templateButton.GetComponent<GraphicsMenuButton> ();
		// The template stays in place and becomes the resolution row, its generic component
		// replaced the same way as the fullscreen row's.
		GraphicsMenuButtonResolution _graphicsMenuButtonResolution =
			templateButton.AddComponent<GraphicsMenuButtonResolution> ();
		// Linked before Init so applying a resolution can read the fullscreen choice.
		_graphicsMenuButtonResolution.fullscreenButton = (GraphicsMenuButtonFullscreen)graphicsMenuButtons [1];
		_graphicsMenuButtonResolution.buttonText = _templateButton.buttonText;
		_graphicsMenuButtonResolution.buttonLeft = _templateButton.buttonLeft;
		_graphicsMenuButtonResolution.buttonRight = _templateButton.buttonRight;

		// nullify original listeners, and replace with overrides
		_graphicsMenuButtonResolution.buttonLeft.GetComponent<Button> ().onClick.RemoveAllListeners ();
		_graphicsMenuButtonResolution.buttonRight.GetComponent<Button> ().onClick.RemoveAllListeners ();
		_graphicsMenuButtonResolution.buttonLeft.GetComponent<Button> ().onClick.AddListener (_graphicsMenuButtonResolution.DecrementOption);
		_graphicsMenuButtonResolution.buttonRight.GetComponent<Button> ().onClick.AddListener (_graphicsMenuButtonResolution.IncrementOption);

		// Delete original component:
		Destroy (_templateButton);

		graphicsMenuButtons [0] = _graphicsMenuButtonResolution;
		_graphicsMenuButtonResolution.graphicsOptionsMenu = this;
		_graphicsMenuButtonResolution.Init ();

		((GraphicsMenuButtonFullscreen)graphicsMenuButtons [1]).resolutionButton = _graphicsMenuButtonResolution;
		graphicsMenuButtons [1].Init ();

		// A match here can push that preset's levels into the rows.
		FindPresetForCurrentSettings ();
	}

	private void Update ()
	{
		GameObject _selectedObject = InputSystem.SelectedUIObject ();
		// With nothing selected the previous selection is restored; if the selected object was
		// hidden, focus moves to Close, or to Apply when Close is hidden.
		if (_selectedObject == null || !_selectedObject.activeSelf)
		{
			// select another button since it got deselected
			if (_selectedObject && !_selectedObject.activeSelf)
			{
				if(closeButton.activeSelf){
					InputSystem.SelectUIObject(closeButton);
					previouslySelectedObject = closeButton;
				}else{
					InputSystem.SelectUIObject(applyButton);
					previouslySelectedObject = applyButton;
				}
			}
			else
			{
				InputSystem.SelectUIObject (previouslySelectedObject);
			}
		}
		else
		{
			previouslySelectedObject = _selectedObject;
		}

		float _selectedObjectHorizontalInput = InputSystem.GetAxis (RewiredConsts.Action.HorizontalUI);

		// Acts only when the axis crosses 0.2 from rest, so holding the stick at 0.9 for many
		// frames gives one step; a row takes the step, otherwise the preset selector does.
		if (_selectedObject && Mathf.Abs (_selectedObjectHorizontalInput) > 0.2f &&
		    Mathf.Abs (previousHorizontalInput) <= 0.2f)
		{
			if (_selectedObjectHorizontalInput < -0.2f)
			{
				GraphicsMenuButton _button = _selectedObject.GetComponent<GraphicsMenuButton>();
				if (_button)
				{
					_button.DecrementOption ();
				}
				else if (_selectedObject == presetButtonObject)
				{
					DecrementPreset ();
				}
			}
			else if (_selectedObjectHorizontalInput > 0.2f)
			{
				GraphicsMenuButton _button = _selectedObject.GetComponent<GraphicsMenuButton>();
				if (_button)
				{
					_button.IncrementOption ();
				}
				else if (_selectedObject == presetButtonObject)
				{
					IncrementPreset ();
				}
			}
		}
		previousHorizontalInput = _selectedObjectHorizontalInput;
	}

	public void ChangeMade ()
	{
		FindPresetForCurrentSettings ();
	}

	public void OptionChanged ()
	{
		// Only the first pending edit swaps the buttons; later ones just count.
		if (numOptionsChanged == 0)
		{
			closeButton.SetActive (false);
			applyButton.SetActive (true);
			cancelButton.SetActive (true);
		}
		numOptionsChanged++;
	}

	public void OptionUnchanged ()
	{
		numOptionsChanged--;
		// Back at zero pending edits, Close returns.
		if (numOptionsChanged == 0)
		{
			closeButton.SetActive (true);
			applyButton.SetActive (false);
			cancelButton.SetActive (false);
		}
	}

	public void ApplyChanges ()
	{
		numOptionsChanged = 0;
		closeButton.SetActive (true);
		applyButton.SetActive (false);
		cancelButton.SetActive (false);
		int _numGraphicsOptions = graphicsOptions.Length;
		// Every row commits its choice; the preset is rechecked afterwards since levels may have
		// moved.
		for (int index = 0; index < _numGraphicsOptions; index++)
		{
			graphicsMenuButtons [index].ChangesApplied ();
		}
		FindPresetForCurrentSettings ();
	}

	public void CancelChanges ()
	{
		numOptionsChanged = 0;
		closeButton.SetActive (true);
		applyButton.SetActive (false);
		cancelButton.SetActive (false);
		int _numGraphicsOptions = graphicsOptions.Length;
		for (int index = 0; index < _numGraphicsOptions; index++)
		{
			graphicsMenuButtons [index].ChangesCancelled ();
		}
		FindPresetForCurrentSettings ();
	}

	/// <summary>
	/// Picks the first preset whose non-negative levels all equal the rows' current indexes;
	/// presets of the wrong length are logged and skipped. Example: with four options, {-1,-1,2,1}
	/// matches whenever rows 2 and 3 sit at 2 and 1. With no match, selectedPreset becomes
	/// presets.Length, one past the last, which shows CUSTOM and disables the right arrow.
	/// </summary>
	public void FindPresetForCurrentSettings ()
	{
		int prevSelectedPreset = selectedPreset;
		selectedPreset = -1;
		int _numGraphicsOptions = graphicsOptions.Length;
		int _numPresets = presets.Length;
		for (int i = 0; i < _numPresets; i++)
		{
			if (_numGraphicsOptions != presets [i].optionQualities.Length)
			{
				Debug.LogError ("Preset has incorrect number of options. " + presets [i].name);
				continue;
			}
			int index = 0;
			for (; index < _numGraphicsOptions; index++)
			{
				if (presets [i].optionQualities [index] < 0)
				{
					continue;
				}
				if (presets [i].optionQualities [index] != graphicsMenuButtons[index].graphicsOptionsIndex)
				{
					break;
				}
			}
			// index only reaches the end when no option broke the inner loop.
			if (index >= _numGraphicsOptions)
			{
				selectedPreset = i;
				break;
			}
		}
		if (selectedPreset < 0)
		{
			selectedPreset = _numPresets;
			presetButtonText.text = "PRESET: CUSTOM";
		}
		else
		{
			presetButtonText.text = PRESETPREFIX + presets [selectedPreset].name;
			// Levels are pushed into the rows only when the match is new, not on every recheck.
			if (prevSelectedPreset != selectedPreset)
			{
				ApplyPreset ();
			}
		}
		SetPresetLeftRightButtonStates ();
	}

	/// <summary>
	/// Writes the selected preset's non-negative levels into the rows through SetOption; a negative
	/// selection falls back to the last preset while the label reads CUSTOM.
	/// </summary>
	public void ApplyPreset ()
	{
		int _numPresets = presets.Length;
		int _numGraphicsOptions = graphicsOptions.Length;
		if (selectedPreset < 0)
		{
			selectedPreset = _numPresets - 1;
			presetButtonText.text = "PRESET: CUSTOM";
		}
		else
		{
			presetButtonText.text = PRESETPREFIX + presets [selectedPreset].name;
		}
		for (int index = 0; index < _numGraphicsOptions; index++)
		{
			if (presets [selectedPreset].optionQualities [index] >= 0)
			{
				graphicsMenuButtons [index].SetOption(presets [selectedPreset].optionQualities [index]);
			}
		}
		SetPresetLeftRightButtonStates ();
	}

	public virtual void IncrementPreset ()
	{
		// Clamps at the last preset; from CUSTOM (presets.Length) it also lands on the last one.
		selectedPreset++;
		if (selectedPreset >= presets.Length)
		{
			selectedPreset = presets.Length - 1;
		}
		ApplyPreset ();
	}

	public virtual void DecrementPreset ()
	{
		// Clamps at the first preset; from CUSTOM this lands on the last real preset.
		selectedPreset--;
		if (selectedPreset < 0)
		{
			selectedPreset = 0;
		}
		ApplyPreset ();
	}

	public virtual void NextPreset ()
	{
		// Unlike IncrementPreset, wraps from the last preset to the first.
		selectedPreset++;
		if (selectedPreset >= presets.Length)
		{
			selectedPreset = 0;
		}
		ApplyPreset ();
	}

	private void SetPresetLeftRightButtonStates ()
	{
		// An arrow at either end is disabled and dimmed to 0.25 alpha; each arrow needs a
		// CanvasGroup.
		if (selectedPreset <= 0)
		{
			presetLeftButton.interactable = false;
			presetLeftButton.GetComponent<CanvasGroup> ().alpha = 0.25f;
		}
		else
		{
			presetLeftButton.interactable = true;
			presetLeftButton.GetComponent<CanvasGroup> ().alpha = 1f;
		}
		if (selectedPreset >= presets.Length - 1)
		{
			presetRightButton.interactable = false;
			presetRightButton.GetComponent<CanvasGroup> ().alpha = 0.25f;
		}
		else
		{
			presetRightButton.interactable = true;
			presetRightButton.GetComponent<CanvasGroup> ().alpha = 1f;
		}
	}
}
