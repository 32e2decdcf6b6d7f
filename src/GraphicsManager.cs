/*
 * Keeps a static table of numbered graphics options, each holding a quality level, change handlers
 * and the components it switches on or off, and seeds it from stored settings and a hardware check
 * when the object wakes. Quality changes go through GraphicsOption.ApplyQuality, which calls the
 * handlers with the new level, stores it, then enables or disables the option's components.
 * Resolution, fullscreen and VSync changes are tracked in static fields and reported to registered
 * callbacks only after a short frame countdown in LateUpdate. Quality levels are saved through
 * SettingsManager under keys built from a prefix and the option number.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using Rewired;

public class GraphicsManager : MonoBehaviour {
	
	private const int MinVSyncCount		= 0;
	private const int MaxVSyncCount		= 2;

	/// <summary>
	/// Saved quality keys join this prefix with the option number, so VSync (54) is stored as
	/// "GFX-54".
	/// </summary>
	private const string GraphicsSettingPrefix = "GFX-";

	private const string SettingDynamicOptimiser = "DynamicOptimiser";
	private const string SettingDynamicOptimiserFirstTime = "DynamicOptimiserFirstTime";

	/// <summary>
	/// Countdown length for resolution, fullscreen and VSync changes; with 2 the callback fires on
	/// the third LateUpdate, counting the one that starts it.
	/// </summary>
	private const int FramesBeforeResolutionChangeNotification = 2;
	private const int FramesBeforeMakeFullscreen = 1;

	/// <summary>
	/// Graffix options
	/// Multiple components can be affected by a graphics option. they are stored the transients list
	/// </summary>
	public const short MotionBlur 			= 50;
	public const short DynamicReflections 	= 51;
	public const short Bloom 				= 52;
	public const short Noise 				= 53;
	public const short VSync 				= 54;
	public const short Shadows 				= 55;
	public const short AntiAliasing 		= 56;
	public const short Vignette	 			= 57;
	public const short TextureResolution 	= 58;


	public static GraphicsManager Instance;

	/// <summary>
	/// Maps graphics options to graphics optiion state
	/// </summary>
	public static Dictionary<short, GraphicsOption> GraphicsOptions = new Dictionary<short, GraphicsOption>(50);

	public delegate void ResolutionChanged(int width, int height);

	public static bool UseDynamicOptimiser = true;
	public static bool UseDynamicOptimiserFirstTime = true;

	private static int PreviousResolutionWidth = 0;
	private static int PreviousResolutionHeight = 0;

	public static int CurrentResolutionWidth = 0;
	public static int CurrentResolutionHeight = 0;
	public static bool CurrentFullscreen = false;

	/// <summary>
	/// -1 means no notification is pending; a value of 0 or more is decremented each LateUpdate,
	/// and the callback fires when it drops below 0.
	/// </summary>
	private static int framesUntilResolutionChangeNotification = -1;

	private static ResolutionChanged ResolutionChangedCallback = null; 

	/// <summary>
	/// Seeds each option from its stored setting or the given default, then wires the handlers that
	/// push VSync, shadow and texture levels into the engine.
	/// </summary>
	void Awake() {
		Instance = this;
		DontDestroyOnLoad (gameObject);

		CurrentResolutionWidth 					= Screen.width;
		CurrentResolutionHeight 				= Screen.height;
		framesUntilResolutionChangeNotification = -1;

		// graphicsMemorySize is in megabytes; below 700 the shadow and texture defaults become 2,
		// which turns shadows off and drops textures to quarter size.
		bool isLowGraphicsCard = (SystemInfo.graphicsMemorySize < 700);

		SetDefaultGraphicsOptionQuality (MotionBlur, 2);
		SetDefaultGraphicsOptionQuality (DynamicReflections, 1);
		SetDefaultGraphicsOptionQuality (Bloom, 1);
		SetDefaultGraphicsOptionQuality (Noise, 1);
		SetDefaultGraphicsOptionQuality (VSync, 0);
		SetDefaultGraphicsOptionQuality (Shadows, (isLowGraphicsCard ? 2 : 0));
		SetDefaultGraphicsOptionQuality (AntiAliasing, 2);
		SetDefaultGraphicsOptionQuality (Vignette, 1);
		SetDefaultGraphicsOptionQuality (TextureResolution, (isLowGraphicsCard ? 2 : 0));

		// The handlers are attached after the defaults were applied, so the defaults never reached
		// them; each setter is therefore called once by hand right after registration.
		AddQualityChangeHandler (VSync, HandleVSyncChange);
		SetVSync(GetGraphicsOptionQuality(VSync));

		AddQualityChangeHandler (Shadows, HandleShadowsChange);
		SetShadowsQuality(GetGraphicsOptionQuality(Shadows));

		AddQualityChangeHandler (TextureResolution, HandleTextureResolutionChange);
		SetTextureResolutionQuality(GetGraphicsOptionQuality(TextureResolution));

		SettingsManager.SetDefaultSetting(SettingDynamicOptimiser, true);
		UseDynamicOptimiser = SettingsManager.GetBool(SettingDynamicOptimiser);

		SettingsManager.SetDefaultSetting(SettingDynamicOptimiserFirstTime, true);
		UseDynamicOptimiserFirstTime = SettingsManager.GetBool(SettingDynamicOptimiserFirstTime);
		if (GetComponent<DynamicOptimiser>() == null) { gameObject.AddComponent<DynamicOptimiser>(); }
	}

	void OnEnable() {
	}

	/// <summary>
	/// Cancels any pending resolution notification when a scene loads.
	/// </summary>
	void OnLevelWasLoaded(int levelId) {
		framesUntilResolutionChangeNotification = -1;
	}

	/// <summary>
	/// A window size that differs from Current is first copied into Current; on the next frame the
	/// mismatch between Previous and Current, or a fullscreen flip, starts the countdown and brings
	/// Previous up to date. SetResolution writes Current directly, so its changes start the
	/// countdown on the next frame.
	/// </summary>
	void LateUpdate() {
		if (PreviousResolutionWidth != CurrentResolutionWidth
			|| PreviousResolutionHeight != CurrentResolutionHeight
			|| CurrentFullscreen != Screen.fullScreen
		) {
			framesUntilResolutionChangeNotification = FramesBeforeResolutionChangeNotification;

			PreviousResolutionWidth 	= CurrentResolutionWidth;
			PreviousResolutionHeight 	= CurrentResolutionHeight;
			CurrentFullscreen 			= Screen.fullScreen;

		} else if (Screen.width != CurrentResolutionWidth || Screen.height != CurrentResolutionHeight) {
			CurrentResolutionWidth 	= Screen.width;
			CurrentResolutionHeight = Screen.height;
		}

		if (framesUntilResolutionChangeNotification >= 0) {
			framesUntilResolutionChangeNotification--;

			if (framesUntilResolutionChangeNotification < 0 && ResolutionChangedCallback != null) {
				ResolutionChangedCallback(CurrentResolutionWidth, CurrentResolutionHeight);
			}
		}
	}


	/// <summary>
	/// Callbacks are added to one multicast delegate, so a method registered twice runs twice per
	/// notification.
	/// </summary>
	public static void RegisterResolutionChangedCallback(ResolutionChanged callback) {
		if (ResolutionChangedCallback == null) {
			ResolutionChangedCallback 	= callback;
		} else {
			ResolutionChangedCallback += callback;
		}
	}

	public static void UnregisterResolutionChangedCallback(ResolutionChanged callback) {
		if (ResolutionChangedCallback != null) {
			ResolutionChangedCallback -= callback;
		}
	}

	public static bool SetResolution(Resolution resolution) {
		return SetResolution(resolution.width, resolution.height, Screen.fullScreen, resolution.refreshRate);
	}

	/// <summary>
	/// Returns true only when the width, height or fullscreen flag differs from the current screen;
	/// otherwise no engine call is made. A negative refresh rate selects the overload without one.
	/// </summary>
	public static bool SetResolution(int width, int height, bool fullscreen, int refreshRate = -1) {
		Debug.Log(string.Format("SetResolution({0}, {1}, {2}, {3})", width, height, fullscreen, refreshRate));
		bool resolutionChanged = false;

		if (Screen.width != width || Screen.height != height || Screen.fullScreen != fullscreen) {
			if (refreshRate < 0) {
				Screen.SetResolution(width, height, fullscreen);
			} else {
				Screen.SetResolution(width, height, fullscreen, refreshRate);
			}

			// Recorded at once so that LateUpdate sees Previous differ from Current and starts the
			// notification countdown.
			CurrentResolutionWidth 	= width;
			CurrentResolutionHeight = height;
			CurrentFullscreen 		= fullscreen;

			ControlMapperHelper.HideControlMapper();

			resolutionChanged = true;
		}

		return resolutionChanged;
	}

	public static bool SetFullScreen(bool doFullscreen) {
		bool hasSetResolution = true;

		// just swap the screen type instead for speed
		SetResolution(Screen.width, Screen.height, doFullscreen, -1);

		// Starts the countdown even when SetResolution found nothing to change, so listeners are
		// still told; the method always returns true.
		framesUntilResolutionChangeNotification = FramesBeforeResolutionChangeNotification;

		return hasSetResolution;
	}

	/// <summary>
	/// Clamps to 0..2, so 5 becomes 2 and -1 becomes 0, and starts the resolution countdown so that
	/// listeners also run after a VSync change.
	/// </summary>
	public static void SetVSync(int vSyncCount) {
		if (vSyncCount < MinVSyncCount) {
			vSyncCount = MinVSyncCount;
		} else if (vSyncCount > MaxVSyncCount) {
			vSyncCount = MaxVSyncCount;
		}

		// vSyncCount 0 == no sync
		// vSyncCount 1 == sync every vblank (60FPS monitors = 60FPS framerate)
		// vSyncCount 2 == sync every other vblank (60FPS monitors = 30FPS framerate)
		QualitySettings.vSyncCount = vSyncCount;

		framesUntilResolutionChangeNotification = FramesBeforeResolutionChangeNotification;
	}

	private static void HandleVSyncChange(GraphicsOption graphicsOption, int quality) {
		SetVSync (quality);
	}

	private static void HandleShadowsChange(GraphicsOption graphicsOption, int quality) {
		SetShadowsQuality (quality);
	}

	private static void HandleTextureResolutionChange(GraphicsOption graphicsOption, int quality) {
		SetTextureResolutionQuality (quality);
	}

	/// <summary>
	/// Level 0 keeps full-size textures, 1 halves them and 2 quarters them, because the engine
	/// skips that many mip levels.
	/// </summary>
	private static void SetTextureResolutionQuality(int quality) {
		QualitySettings.masterTextureLimit = quality;
	}

	/// <summary>
	/// Levels 0 and below give soft shadows at full size, 1 gives soft shadows downscaled by 2, and
	/// 2 or more turns shadows off and deletes the existing shadows. The static renderer values are
	/// set whether or not an instance exists; only the rebuild or delete needs one.
	/// </summary>
	private static void SetShadowsQuality(int quality) {
		Debug.Log ("SetShadowsQuality " + quality);
		if (quality <= 0) {
			Shader.EnableKeyword ("ADVANCEDLIGHT_SHADOWS_SOFT_ON");
			Shader.DisableKeyword ("ADVANCEDLIGHT_SHADOWS_SOFT_OFF");
			AdvancedLightRenderer.NoShadows = false;
			AdvancedLightRenderer.DownscaleShadows = 1;

			if (AdvancedLightRenderer.Instance) {
				AdvancedLightRenderer.Instance.ReInitialiseShadows ();
			}
		} else if (quality == 1) {
			Shader.EnableKeyword ("ADVANCEDLIGHT_SHADOWS_SOFT_ON");
			Shader.DisableKeyword ("ADVANCEDLIGHT_SHADOWS_SOFT_OFF");
			AdvancedLightRenderer.NoShadows = false;
			AdvancedLightRenderer.DownscaleShadows = 2;

			if (AdvancedLightRenderer.Instance) {
				AdvancedLightRenderer.Instance.ReInitialiseShadows ();
			}
		} else {
			AdvancedLightRenderer.NoShadows = true;
			AdvancedLightRenderer.DownscaleShadows = 2;

			if (AdvancedLightRenderer.Instance) {
				AdvancedLightRenderer.Instance.DeleteShadows ();
			}
		}

	}

	public static void FindAllTransients() {
		ClearAllTransients ();
	}

	/// <summary>
	/// Empties every option's component list but keeps its quality and handlers.
	/// </summary>
	public static void ClearAllTransients() {
		using (var enumerator = GraphicsOptions.GetEnumerator()) { 
			while (enumerator.MoveNext()) {
				GraphicsOption option = enumerator.Current.Value;
				option.optionComponents.Clear ();
			}
		}
	}

	/// <summary>
	/// Creates the option if needed and skips null components. It then applies the current quality
	/// so the new components match it at once; an enableOnQuality of -1 means enabled at any level
	/// above 0.
	/// </summary>
	public static void AddTransientComponents(short graphicsOptionID, Behaviour[] components, int enableOnQuality = -1) {
		GraphicsOption option = null;
		if (!GraphicsManager.GraphicsOptions.TryGetValue(graphicsOptionID, out option)) {
			option 										= new GraphicsOption();
			GraphicsManager.GraphicsOptions[graphicsOptionID] = option;
		}

		int count = components.Length;
		for (int i = 0; i < count; i++) {
			Behaviour component = components[i];
			GraphicsOption.GraphicsOptionComponent optionComponent = new GraphicsOption.GraphicsOptionComponent(component, enableOnQuality);

			if (component != null) {
				option.optionComponents.Add(optionComponent);
			}
		}

		option.ApplyQuality();
	}

	/// <summary>
	/// For each component only the first matching entry is removed; the break also stops the loop
	/// before its cached count runs past the shortened list.
	/// </summary>
	public static void RemoveTransientComponents(short graphicsOptionID, Behaviour[] components) {
		GraphicsOption option = null;
		if (!GraphicsManager.GraphicsOptions.TryGetValue(graphicsOptionID, out option)) {
			Debug.LogError("Couldnt find graphics option " + graphicsOptionID);
			return;
		}

		int count = components.Length;
		for (int i = 0; i < count; i++) {
			Behaviour component = components[i];

			int optionCompCount = option.optionComponents.Count;
			for (int j = 0; j < optionCompCount; j++) {
				if (option.optionComponents[j].behaviour == component) {
					option.optionComponents.RemoveAt(j);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Creates the option if it is missing, so a handler can be attached before any quality is set;
	/// the handler is not called here.
	/// </summary>
	public static void AddQualityChangeHandler(short graphicsOptionID, GraphicsOption.QualityHandler callback) {
		GraphicsOption option = null;
		if (!GraphicsManager.GraphicsOptions.TryGetValue(graphicsOptionID, out option)) {
			option 										= new GraphicsOption();
			GraphicsManager.GraphicsOptions[graphicsOptionID] = option;
		}

		option.AddQualityCallback (callback);
	}

	public static void RemoveQualityChangeHandler(short graphicsOptionID, GraphicsOption.QualityHandler callback) {
		GraphicsOption option = null;
		if (GraphicsManager.GraphicsOptions.TryGetValue(graphicsOptionID, out option)) {
			option.RemoveQualityCallback (callback);
		}
	}

	public static int GetGraphicsOptionQuality(short graphicsOptionID) {
		GraphicsOption option = null;
		if (!GraphicsManager.GraphicsOptions.TryGetValue(graphicsOptionID, out option)) {
			option 										= new GraphicsOption();
			GraphicsManager.GraphicsOptions[graphicsOptionID] = option;
		}
		return option.quality;
	}

	/// <summary>
	/// Applies the level (handlers first, then components) and saves it under the prefixed key.
	/// </summary>
	public static void SetGraphicsOptionQuality(short graphicsOptionID, int quality) {
		GraphicsOption option = null;
		if (!GraphicsManager.GraphicsOptions.TryGetValue(graphicsOptionID, out option)) {
			option 										= new GraphicsOption();
			GraphicsManager.GraphicsOptions[graphicsOptionID] = option;
		}

		option.ApplyQuality(quality);

		SettingsManager.SaveSetting(GraphicsSettingPrefix + graphicsOptionID, quality);
		SettingsManager.WriteChanges();
	}

	/// <summary>
	/// Acts only when the option is new or its quality is negative, so a level that is already set
	/// is kept. A new option reads the stored value, with this default as the fallback; an existing
	/// option with a negative level takes this default directly.
	/// </summary>
	public static void SetDefaultGraphicsOptionQuality(short graphicsOptionID, int quality) {
		GraphicsOption option = null;
		if (!GraphicsManager.GraphicsOptions.TryGetValue(graphicsOptionID, out option)) {
			option 										= new GraphicsOption();
			GraphicsManager.GraphicsOptions[graphicsOptionID] = option;

			SettingsManager.SetDefaultSetting(GraphicsSettingPrefix + graphicsOptionID, quality);
			SettingsManager.WriteChanges();
			option.quality = SettingsManager.GetInt(GraphicsSettingPrefix + graphicsOptionID);
			option.ApplyQuality();
		}	else if (option.quality < 0) {
			// If this value has been killed by a save settings reset then set it to the default here
			SettingsManager.SetDefaultSetting(GraphicsSettingPrefix + graphicsOptionID, quality);
			SettingsManager.WriteChanges();
			option.quality = quality;
			option.ApplyQuality();
		}
	}

	/// <summary>
	/// Switches between 0 and qualityIfActivating: at 0 with qualityIfActivating 2 the option
	/// becomes 2, while any other level, including -1, becomes 0. Returns the saved level, or -1
	/// when the option is unknown.
	/// </summary>
	public static int ToggleGraphicsOptionQuality(short graphicsOptionID, int qualityIfActivating) {
		GraphicsOption option = null;
		if (!GraphicsManager.GraphicsOptions.TryGetValue(graphicsOptionID, out option)) {
			Debug.LogError("Couldnt find graphics option " + graphicsOptionID);
			return -1;
		}

		if (option.quality == 0) {
			option.ApplyQuality(qualityIfActivating);
		} else {
			option.ApplyQuality(0);
		}

		SettingsManager.SaveSetting(GraphicsSettingPrefix + graphicsOptionID, option.quality);
		SettingsManager.WriteChanges();

		return option.quality;
	}

	public static void SetDynamicOptimisation(bool dynamicOptimisation) {
		UseDynamicOptimiser = dynamicOptimisation;
		SettingsManager.SaveSetting(SettingDynamicOptimiser, dynamicOptimisation);
	}

	public static void SetDynamicOptimisationFirstTime(bool firstTime) {
		UseDynamicOptimiserFirstTime = firstTime;
		SettingsManager.SaveSetting(SettingDynamicOptimiserFirstTime, firstTime);
	}

	/// <summary>
	/// Takes the largest width and the largest height separately, so the pair can come from
	/// different entries; with no resolutions both stay 0.
	/// </summary>
	public static void GetNativeResolution(ref int width, ref int height) {
		Resolution[] resolutions = Screen.resolutions;
		int count = resolutions.Length;

		// Just search the width and height individually as a quick check
		width = 0;
		height = 0;
		for (int i = 0; i < count; i++) {
			if (resolutions[i].width > width) {
				width = resolutions[i].width;
			}

			if (resolutions[i].height > height) {
				height = resolutions[i].height;
			}
		}
	}

	/// <summary>
	/// Keeps resolutions whose width/height ratio is within 0.03 of ratio: for 16/9 (1.778),
	/// 1920x1080 (1.778) and 1366x768 (1.779) pass, while 1280x1024 (1.25) does not.
	/// </summary>
	public static Resolution[] GetResolutionsWithRatio(float ratio) {
		List<Resolution> resolutions = new List<Resolution>(10);

		Resolution[] rawResolutions = Screen.resolutions;
		int count = rawResolutions.Length;
		for (int i = 0; i < count; i++) {
			float resRatio = (rawResolutions[i].width * 1.0f) / (rawResolutions[i].height * 1.0f);
			if (Mathf.Abs(resRatio - ratio) < 0.03f) {
				resolutions.Add(rawResolutions[i]);
			}
		}

		return resolutions.ToArray();
	}

	public class GraphicsOption {
		public delegate void QualityHandler(GraphicsOption graphicsOption, int newQuality);

		public QualityHandler qualityHandlerCallback;
		/// <summary>
		/// -1 marks a level that has not been set; SetDefaultGraphicsOptionQuality treats any
		/// negative value as needing a default.
		/// </summary>
		public int quality = -1;
		public List<GraphicsOptionComponent> optionComponents = new List<GraphicsOptionComponent>(2);

		public void AddQualityCallback(QualityHandler qualityHandler) {
			if (qualityHandlerCallback == null) {
				qualityHandlerCallback = qualityHandler;
			} else {
				qualityHandlerCallback += qualityHandler;
			}
		}

		public void RemoveQualityCallback(QualityHandler qualityHandler) {
			if (qualityHandlerCallback != null) {
				qualityHandlerCallback -= qualityHandler;
			}
		}

		public void ApplyQuality() {
			ApplyQuality(quality);
		}

		/// <summary>
		/// Handlers run before quality is updated, so during the call graphicsOption.quality still
		/// holds the old level and newQuality holds the incoming one.
		/// </summary>
		public void ApplyQuality(int newQuality) {
			if (qualityHandlerCallback != null) {
				qualityHandlerCallback (this, newQuality);
			}
			quality = newQuality;
			ApplyQualityDefault ();
		}

		/// <summary>
		/// Each component turns on either for any level above 0 or only at its exact level; with
		/// enableWhenQualityIs 2 it is on at 2 and off at 0, 1 and 3.
		/// </summary>
		private void ApplyQualityDefault() {
			int count = optionComponents.Count;
			for (int i = 0; i < count; i++) {
				if (optionComponents [i] != null) {
					if (optionComponents [i].enableIfNotZero) {
						optionComponents [i].behaviour.enabled 		= (quality > 0);
					} else {
						optionComponents [i].behaviour.enabled 		= (quality == optionComponents[i].enableWhenQualityIs);
					}
				}
			}
		}

		public class GraphicsOptionComponent {
			public Behaviour behaviour;
			public bool enableIfNotZero = true;
			public int enableWhenQualityIs = 1;

			/// <summary>
			/// A negative enableWhenQualityIs, including the default -1, selects the "any level
			/// above 0" rule; 0 or more selects exact matching, so 0 enables the component only
			/// when the option is off.
			/// </summary>
			public GraphicsOptionComponent(Behaviour behaviour, int enableWhenQualityIs = -1) {
				enableIfNotZero = (enableWhenQualityIs < 0);
				this.enableWhenQualityIs = enableWhenQualityIs;
				this.behaviour = behaviour;
			}
		}
	}
}
