/*
 * Gives static access to Rewired player 0 for the rest of the game. OnEnable must run before any
 * other member is called, because it sets Player1, which every accessor dereferences. OnEnable
 * also loads the vibration, inversion, crosshair and mouse-sensitivity settings from
 * SettingsManager. Update counts down controller vibration and switches ControllerFocused between
 * gamepad and keyboard/mouse according to recent activity. GetInputName reads ControllerFocused to
 * choose which device's binding name to show.
 */
using UnityEngine;
using Rewired;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class InputSystem : MonoBehaviour
{
    /// <summary>
    /// Keys under which SettingsManager stores these preferences. OnEnable and the Set* methods
    /// read and write these keys.
    /// </summary>
    public const string SettingInvertedControls = "InvertControls";
    public const string SettingAllowVibration = "AllowVibration";
    public const string SettingPermanentCrosshair = "PermanentCrosshair";
    public const string SettingMouseSensitivity = "MouseSensitivity";

	/// <summary>
	/// Map category ids passed to SetMapsEnabled. They must match the categories defined in the
	/// Rewired input configuration.
	/// </summary>
	public const int MapDefault = 0;
	public const int MapMenu = 1;
	public const int MapGlobal = 2;

	/// <summary>
	/// Rewired action ids. They are not contiguous, so each value must match the id of its action
	/// in the Rewired configuration.
	/// </summary>
	public const int ActionMoveForward = 0;
	public const int ActionStrafe = 1;
	public const int ActionAttack = 2;
	public const int ActionPickUp = 3;
	public const int ActionDrop = 4;
	public const int ActionThrow = 5;
	public const int ActionKick = 6;
	public const int ActionBlock = 7;
	public const int ActionLookLeftRight = 8;
	public const int ActionLookUpDown = 9;
	public const int ActionRun = 10;
	public const int ActionJump = 11;
	public const int ActionCrouch = 23;
    public const int ActionPower = 18;
	public const int ActionPause = 20;
    public const int ActionPowerVertical = 21;
    public const int ActionPowerHorizontal = 22;

	public const int ActionUIHorizontal = 14;
	public const int ActionUIVertical = 15;

	public static class Key { public const int ShowCloseWeapons = 24; }

	private const string EmptyString = "";

	/// <summary>
	/// Assigned in OnEnable. Every static accessor below dereferences it.
	/// </summary>
	private static Rewired.Player Player1;

	public static float JoystickSensitivity = 1000.0f;
    public static float MouseSensitivity = 1.0f;
	public static bool AllowVibration = true;
	/// <summary>
	/// Seconds of vibration remaining. Update counts it down in unscaled time, so pausing or slow
	/// motion does not lengthen a rumble.
	/// </summary>
	private static float VibrationTime = 0.0f;
	public static bool PermanentCrosshair = false;
	/// <summary>
	/// True while the player is using a gamepad. GetInputName shows joystick bindings only while it
	/// is set.
	/// </summary>
	public static bool ControllerFocused = false;
	public static bool ControlsInverted = false;

    /// <summary>
    /// Maps Rewired's names for trigger axes to shorter labels. Entries are set through the
    /// indexer, so enabling the component again overwrites them instead of throwing.
    /// </summary>
    private static Dictionary<string, string> ReplaceInputDisplayNames = new Dictionary<string, string>(10);

	private void OnEnable()
	{
		// Keeps this object alive across scene loads, so the static state keeps a live owner for
		// Update.
		DontDestroyOnLoad(gameObject);

		Player1 = ReInput.players.GetPlayer(0);

        ReplaceInputDisplayNames["Left Trigger +"] = "Left Trigger";
        ReplaceInputDisplayNames["Right Trigger +"] = "Right Trigger";
        ReplaceInputDisplayNames["L2 +"] = "L2";
        ReplaceInputDisplayNames["R2 +"] = "R2";

        // Registering a default first means the Get call returns a value even on a first run, when
        // nothing has been saved yet.
        SettingsManager.SetDefaultSetting(SettingAllowVibration, true);
        AllowVibration = SettingsManager.GetBool(SettingAllowVibration);

        SettingsManager.SetDefaultSetting(SettingInvertedControls, false);
        ControlsInverted = SettingsManager.GetBool(SettingInvertedControls);

        SettingsManager.SetDefaultSetting(SettingPermanentCrosshair, false);
        PermanentCrosshair = SettingsManager.GetBool(SettingPermanentCrosshair);

        SettingsManager.SetDefaultSetting(SettingMouseSensitivity, 1.0f);
        MouseSensitivity = SettingsManager.GetFloat(SettingMouseSensitivity);
        // The handler keeps the static MouseSensitivity in sync when the setting is changed
        // elsewhere.
        SettingsManager.RegisterHandler(SettingMouseSensitivity, MouseSensitivityChanged);

        /// changes specifically to v0.2 ////
        if (PaintTheTownRed.FirstRunOfVersion() && PaintTheTownRed.LastRunVersionWasEarlierThan("0.2.0"))
        {
            Debug.Log("First run of version 0.2.0. Resetting controls.");

            // Reloads the default maps of each map's controller type. A type with several maps is
            // reset once for each of them.
            foreach (ControllerMap map in Player1.controllers.maps.GetAllMaps())
            {
                Player1.controllers.maps.LoadDefaultMaps(map.controllerType);
            }

            // Saves the reset bindings so they replace any stored ones. The save is skipped when
            // no data store is configured.
            if (ReInput.userDataStore != null)
                ReInput.userDataStore.Save();
        }

	}

    private void Update()
	{
		if(VibrationTime > 0.0f)
		{
			VibrationTime -= Time.unscaledDeltaTime;

			// Vibration also stops early if AllowVibration was turned off while a rumble was
			// running.
			if(!AllowVibration || VibrationTime <= 0.0f)
			{
				VibrationTime = 0.0f;
				StopVibration();
			}
		}

		// Switching uses recent activity. Any joystick with axis 0 or 1 pushed past 0.25, or with
		// a button pressed within the last 0.2 s, gives focus to the controller. A mouse or
		// keyboard button pressed within 0.2 s takes focus back. Mouse movement alone does not
		// switch back.
		if (!ControllerFocused)
		{
			int JoystickCount = Player1.controllers.joystickCount;

			if(JoystickCount > 0)
			{
				IList<Joystick> Joysticks = Player1.controllers.Joysticks;

				for(int JoyStickIndex = 0; JoyStickIndex < JoystickCount; ++JoyStickIndex)
				{
					if (Mathf.Abs(Joysticks[JoyStickIndex].GetAxis(0)) > 0.25f)
						ControllerFocused = true;
					else if (Mathf.Abs(Joysticks[JoyStickIndex].GetAxis(1)) > 0.25f)
						ControllerFocused = true;
					else if (ReInput.time.unscaledTime - Joysticks[JoyStickIndex].GetLastTimeAnyButtonPressed () < 0.2f)
						ControllerFocused = true;
				}
			}
		}
		else
		{
			if (ReInput.time.unscaledTime - Player1.controllers.Mouse.GetLastTimeAnyButtonPressed() < 0.2f)
				ControllerFocused = false;
			else if (ReInput.time.unscaledTime - Player1.controllers.Keyboard.GetLastTimeAnyButtonPressed() < 0.2f)
				ControllerFocused = false;
		}
	}

	/// <summary>
	/// Thin wrappers around Player1. Pass one of the Action constants above.
	/// </summary>
	public static float GetAxis(int actionID)
	{
		return Player1.GetAxis(actionID);
	}

	public static bool GetButton(int actionID)
	{
		return Player1.GetButton(actionID);
	}

	public static bool GetButtonDown(int actionID)
	{
		return Player1.GetButtonDown(actionID);
	}

	public static bool GetButtonUp(int actionID)
	{
		return Player1.GetButtonUp(actionID);
	}

	public static float GetButtonTimePressed(int actionID)
	{
		return Player1.GetButtonTimePressed(actionID);
	}

	public static float GetButtonTimeUnpressed(int actionID)
	{
		return Player1.GetButtonTimeUnpressed(actionID);
	}

	public static string GetInputName(int actionID)
	{
		string DisplayString = null;

		// A joystick binding is used only when the controller has focus and a joystick is actually
		// connected. Otherwise the first binding of any controller type is used.
		if(ControllerFocused && Player1.controllers.joystickCount > 0)
		{
			ActionElementMap actionElement = Player1.controllers.maps.GetFirstElementMapWithAction(ControllerType.Joystick, actionID, true);

			if (actionElement != null)
				DisplayString = actionElement.elementIdentifierName;
		}
		else
		{
			ActionElementMap actionElement = Player1.controllers.maps.GetFirstElementMapWithAction(actionID, true);
			
			if (actionElement != null)
				DisplayString =  actionElement.elementIdentifierName;
		}

		// Substitutes the shorter label when one exists, so "L2 +" becomes "L2". An action with no
		// binding yields an empty string, never null.
		if(DisplayString != null)
		{
            string ReplacementString;
            if (ReplaceInputDisplayNames.TryGetValue(DisplayString, out ReplacementString))
                DisplayString = ReplacementString;
		}
		else
            DisplayString = string.Empty;

		return DisplayString;
	}

	public static Vector2 GetMousePosition()
	{
		return ReInput.controllers.Mouse.screenPosition;
	}

	public static bool LeftJoystickInUse()
	{
		// Looks only at axis 0 of the first joystick, and returns false when there is no joystick
		// or too few axes.
		if (Player1.controllers.Joysticks.Count > 0 && Player1.controllers.Joysticks[0].Axes.Count > 0)
			return Player1.controllers.Joysticks[0].Axes[0].value != 0.0f;

		return false;
	}

	/// <summary>
	/// Same as LeftJoystickInUse but reads axis 1 of the first joystick, which needs at least two
	/// axes.
	/// </summary>
	public static bool RightJoystickInUse()
	{
		if (Player1.controllers.Joysticks.Count > 0 && Player1.controllers.Joysticks[0].Axes.Count > 1)
			return Player1.controllers.Joysticks[0].Axes[1].value != 0.0f;

		return false;
	}

	public static bool MouseMoved()
	{
		// Reads mouse axes 0 and 1 without checking the axis count.
		return Player1.controllers.Mouse.Axes[0].value != 0.0f || Player1.controllers.Mouse.Axes[1].value != 0.0f;
	}

	/// <summary>
	/// Starts every joystick that supports vibration. Update stops them after the given time.
	/// Calling again replaces the remaining time instead of adding to it. When vibration is
	/// disallowed, nothing starts and the timer is left as it is.
	/// </summary>
	public static void Vibrate(float leftMotorStrength, float rightMotorStrength, float time)
	{
		if (AllowVibration)
		{
			IList<Joystick> joysticks = Player1.controllers.Joysticks;
			int numJoysticks = joysticks.Count;

			for(int JoystickIndex = 0; JoystickIndex < numJoysticks; ++JoystickIndex)
				if(joysticks[JoystickIndex].supportsVibration)
					joysticks[JoystickIndex].SetVibration(leftMotorStrength, rightMotorStrength);

			VibrationTime = time;
		}
	}

	/// <summary>
	/// Leaves VibrationTime unchanged. Update resets it when it stops vibration itself.
	/// </summary>
	public static void StopVibration()
	{
		IList<Joystick> joysticks = Player1.controllers.Joysticks;
		int numJoysticks = joysticks.Count;
		
		for(int JoystickIndex = 0; JoystickIndex < numJoysticks; ++JoystickIndex)
			if(joysticks[JoystickIndex].supportsVibration)
				joysticks[JoystickIndex].StopVibration();
	}

	/// <summary>
	/// These methods toggle whole map categories, so gameplay and menu input can be enabled
	/// independently.
	/// </summary>
	public static void EnableGameplayControls()
	{
		Player1.controllers.maps.SetMapsEnabled(true, MapDefault);
	}

	public static void DisableGameplayControls()
	{
		Player1.controllers.maps.SetMapsEnabled(false, MapDefault);
	}

	public static void EnableMenuControls()
	{
		Player1.controllers.maps.SetMapsEnabled(true, MapMenu);
	}

	public static void DisableMenuControls()
	{
		Player1.controllers.maps.SetMapsEnabled(false, MapMenu);
	}

	public static GameObject SelectedUIObject()
	{
		 // Returns null when the scene has no EventSystem, as the selection helpers below do
		 // nothing in that case.
		 return EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
	}
	
	public static void SelectUIObject(GameObject selectOb)
	{
		if (EventSystem.current != null)
		{
			EventSystem.current.SetSelectedGameObject(selectOb);
		}
	}

	public static void SelectFirstUIObject()
	{
		if (EventSystem.current != null)
		{
			EventSystem.current.SetSelectedGameObject(EventSystem.current.firstSelectedGameObject);
		}
	}

	/// <summary>
	/// Each setter saves the value first and then updates the static copy that other code reads.
	/// </summary>
	public static void SetAllowVibration(bool allow)
	{
		SettingsManager.SaveSetting(SettingAllowVibration, allow);
		AllowVibration = allow;
	}

	public static void SetInvertControls(bool invert)
	{
		SettingsManager.SaveSetting(SettingInvertedControls, invert);
		ControlsInverted = invert;
	}

	public static void SetPermanentCrosshair(bool permanent)
	{
		SettingsManager.SaveSetting(SettingPermanentCrosshair, permanent);
		PermanentCrosshair = permanent;
	}

	public static void MouseSensitivityChanged(string settingName, object oldValue, object newValue)
	{
        // An unboxing cast, so the setting must be stored as a float, as the default registered in
        // OnEnable is. Any other boxed type throws.
        MouseSensitivity = (float)newValue;
	}




}
