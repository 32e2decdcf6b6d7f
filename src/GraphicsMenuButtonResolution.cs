/*
 * Builds the choices for a screen-resolution button from Screen.resolutions, merging entries that
 * differ only in refresh rate and making sure the current screen size is one of them. Init turns
 * the list into labels and a GraphicsMenuOption whose levels are plain indexes into
 * supportedResolutions, then preselects the current size. ChangesApplied calls
 * ApplyResolutionAndFullscreen only when the chosen index moved, and that method pairs the chosen
 * size with the linked fullscreen button's choice before changing the display.
 */
using UnityEngine;
using UnityEngine.UI;

public class GraphicsMenuButtonResolution : GraphicsMenuButton
{
	public override void Init()
	{
		int _currentWidth = Screen.width;
		int _currentHeight = Screen.height;

		supportedResolutions = Screen.resolutions;
		// Element 0 is checked here because the loop below starts at index 1.
		bool _currentResolutionIncluded = supportedResolutions.Length > 0 &&
		                                  supportedResolutions [0].width == _currentWidth &&
		                                  supportedResolutions [0].height == _currentHeight;

		// Insertion slot for the current size in case it is absent; stays -1 until an entry at
		// least as wide as the screen is met.
		int _currentResolutionPointer = -1;

		// We want to remove duplicate resolutions that only differ in refresh rate, so
		// loop through, save the Resolution with the highest refresh rate, and add it when
		// we hit a new _resolution
		int _resolutionCount = supportedResolutions.Length;
		System.Collections.Generic.List<Resolution> _reducedResolutions;
		_reducedResolutions = new System.Collections.Generic.List<Resolution>();

		// Only neighbouring entries of the same size are merged. Example: 800x600@60, 800x600@75,
		// 1024x768@60; at j=1 the size matches and 75 replaces 60; at j=2 a new size adds
		// 800x600@75 and, since j is last, also adds 1024x768@60.
		Resolution _resolutionToCompare = supportedResolutions [0];
		// A single resolution never reaches the loop, so it is added here.
		if (_resolutionCount == 1)
		{
			_reducedResolutions.Add (_resolutionToCompare);
		}
		for (int j = 1; j < _resolutionCount; j++)
		{
			Resolution _resolution = supportedResolutions [j];
			if (_resolution.width == _resolutionToCompare.width &&
			    _resolution.height == _resolutionToCompare.height)
			{
				if (_resolution.refreshRate > _resolutionToCompare.refreshRate)
				{
					_resolutionToCompare = _resolution;
					// On the last index nothing later would add the held entry, so it is added
					// now.
					if (j == _resolutionCount - 1)
					{
						_reducedResolutions.Add (_resolutionToCompare);
					}
				}
				else if (j == _resolutionCount - 1)
				{
					_reducedResolutions.Add (_resolutionToCompare);
				}
			}
			else
			{
				_reducedResolutions.Add (_resolutionToCompare);
				if (j == _resolutionCount - 1)
				{
					_reducedResolutions.Add (_resolution);
				}
				_resolutionToCompare = _resolution;
			}

			if (_currentResolutionPointer < 0 &&
			    _resolution.width >= _currentWidth)
			{
				// Takes the last slot of the reduced list at this moment; Max keeps it at 0 while
				// the list is still empty.
				_currentResolutionPointer = Mathf.Max (0, _reducedResolutions.Count - 1);
			}

			if (!_currentResolutionIncluded &&
			    _resolution.width == _currentWidth && _resolution.height == _currentHeight)
			{
				_currentResolutionIncluded = true;
			}
		}

		if (!_currentResolutionIncluded)
		{
			// The screen size is in none of the entries, so a 60 Hz entry for it is added.
			Resolution _currentResolution = new Resolution ();
			_currentResolution.width = _currentWidth;
			_currentResolution.height = _currentHeight;
			_currentResolution.refreshRate = 60;
			// A pointer that was never set, or sits at or past the last slot, falls back to 0,
			// putting the current size first.
			if (_currentResolutionPointer < 0 || _currentResolutionPointer >= _reducedResolutions.Count - 1)
			{
				_currentResolutionPointer = 0;
			}
			_reducedResolutions.Insert (_currentResolutionPointer, _currentResolution);
		}

		supportedResolutions = _reducedResolutions.ToArray ();
		_resolutionCount = supportedResolutions.Length;

		supportedResolutionsStrings = ConvertResolutionsToStringList (supportedResolutions);

		// Stays 0 when no entry matches the screen; if several match, the last one wins.
		graphicsOptionsIndex = 0;

		graphicsMenuOption = new GraphicsOptionsMenu.GraphicsMenuOption ();
		graphicsMenuOption.qualityLevels = new int[_resolutionCount];
		graphicsMenuOption.qualityLevelName = new string[_resolutionCount];

		for (int i = 0; i < _resolutionCount; i++)
		{
			// Levels are positions in supportedResolutions, so graphicsOptionsIndex picks a
			// Resolution directly.
			graphicsMenuOption.qualityLevels [i] = i;
			graphicsMenuOption.qualityLevelName [i] = supportedResolutionsStrings [i];
			// Set initial selection to current Resolution...
			if (_currentWidth == supportedResolutions [i].width &&
			    _currentHeight == supportedResolutions [i].height)
			{
				graphicsOptionsIndex = i;
				appliedGraphicsOptionsIndex = i;
				buttonText.text = graphicsMenuOption.qualityLevelName [graphicsOptionsIndex];
			}
		}
		SetLeftRightButtonStates ();
	}

	public override void ChangesApplied ()
	{
		optionChanged = false;
		// The display changes only when the chosen resolution differs from the last applied one.
		if (appliedGraphicsOptionsIndex != graphicsOptionsIndex)
		{
			ApplyResolutionAndFullscreen ();
		}
		appliedGraphicsOptionsIndex = graphicsOptionsIndex;
		// set text colour back to normal (it's no longer modified)
		buttonText.color = NormalTextColour;
		SetLeftRightButtonStates ();
	}

	/// <summary>
	/// Static, so the once-per-frame limit is shared by every instance.
	/// </summary>
	private static int ChangedOnFrame = -1;

	public void ApplyResolutionAndFullscreen ()
	{
		// Screen.fullScreen seems to change after the first frame, so on some OS's fullscreen toggle
		// is selected on ApplyChanges() delegate will reset it to the actual fullscreen state, which
		// is why we check ChangedOnFrame < Time.frameCount to ensure we only run it once and on the
		// first frame:
		if (ChangedOnFrame < Time.frameCount)
		{
			ChangedOnFrame = Time.frameCount;
			Resolution _resolution = supportedResolutions [graphicsOptionsIndex];

			// Fullscreen index 1 means fullscreen; SetResolution runs only when size or mode
			// differ from the screen's current state.
			if (_resolution.width != Screen.width || _resolution.height != Screen.height ||
			    Screen.fullScreen != (fullscreenButton.graphicsOptionsIndex == 1))
			{
				GraphicsManager.SetResolution (_resolution.width, _resolution.height,
				                               fullscreenButton.graphicsOptionsIndex == 1, -1);
			}
		}
	}

	/// <summary>
	/// Labels each entry "WxH ratio", naming the ratio when width/height is within 0.03 of a known
	/// one. Example: 1920x1080 is 1.778, giving "1920x1080 16:9"; 2560x1080 is 2.370, 0.037 from
	/// 21:9, so its ratio part is empty and the label ends with a space.
	/// </summary>
	public static string[] ConvertResolutionsToStringList (Resolution[] resolutions)
	{
		int _num = resolutions.Length;
		string[] _stringRes = new string[_num];
		for (int i = 0; i < _num; i++)
		{
			string _end;
			float _ratio = (resolutions[i].width * 1f) / (resolutions[i].height * 1f);
			if (Mathf.Abs(_ratio - RatioFloat4by3) < 0.03f)
			{
				_end = Ratio4by3;
			}
			else if (Mathf.Abs(_ratio - RatioFloat5by4) < 0.03f)
			{
				_end = Ratio5by4;
			}
			else if (Mathf.Abs(_ratio - RatioFloat16by10) < 0.03f)
			{
				_end = Ratio16by10;
			}
			else if (Mathf.Abs(_ratio - RatioFloat16by9) < 0.03f)
			{
				_end = Ratio16by9;
			}
			else if (Mathf.Abs(_ratio - RatioFloat21by9) < 0.03f)
			{
				_end = Ratio21by9;
			}
			else
			{
				_end = string.Empty;
			}
			_stringRes[i] = string.Format(ResolutionFormat, resolutions[i].width, resolutions[i].height, _end);
		}
		return _stringRes;
	}

	private const float MinAllowedRatio = 1.25f;

	/// <summary>
	/// Deduplicated list built by Init; indexed by graphicsOptionsIndex.
	/// </summary>
	private Resolution[] supportedResolutions;
	private string[] supportedResolutionsStrings;

	/// <summary>
	/// Supplies the fullscreen choice when applying; assigned by GraphicsOptionsMenu.
	/// </summary>
	public GraphicsMenuButtonFullscreen fullscreenButton;

	private const string ResolutionFormat = "{0}x{1} {2}";

	private const string Ratio4by3 = "4:3";
	private const string Ratio5by4 = "5:4";
	private const string Ratio16by10 = "16:10";
	private const string Ratio16by9 = "16:9";
	private const string Ratio21by9 = "21:9";
	private const float RatioFloat4by3 = 4f / 3f;
	private const float RatioFloat5by4 = 5f / 4f;
	private const float RatioFloat16by10 = 16f / 10f;
	private const float RatioFloat16by9 = 16f / 9f;
	private const float RatioFloat21by9 = 21f / 9f;

}
