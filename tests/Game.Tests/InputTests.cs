using System.Linq;
using Rewired;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class InputTests : GameTest
{
    /// <summary>
    /// Every helper binds and reads through player 0, so maps added here are the ones the
    /// InputSystem under test sees.
    /// </summary>
    static Rewired.Player P { get { return ReInput.players.GetPlayer(0); } }

    /// <summary>
    /// A keyboard binding named after its key; Pole.Negative drives the axis toward -1, which is
    /// why holding S reads -1 on move forward.
    /// </summary>
    static ActionElementMap K(int action, KeyCode key, Pole pole = Pole.Positive)
    {
        return new ActionElementMap(action, key.ToString(), key, pole);
    }

    static void FreshBuildInfo(string lastRun)
    {
        // Clearing the cached flag forces the next read to take RuntimeVersion and the saved last
        // run afresh instead of a previous test's values.
        SetStatic(typeof(PaintTheTownRed), "HasReadBuildInfo", false);
        SetStatic(typeof(PaintTheTownRed), "LastRunVersion", null);
        PaintTheTownRed.RuntimeVersion = "0.2.4";
        PaintTheTownRed.RuntimeBuildID = "Unknown";
        // A null lastRun leaves the setting unsaved, as on a first run.
        if (lastRun != null) SettingsManager.SaveSetting(PaintTheTownRed.LastBuildRanSetting, lastRun);
    }

    /// <summary>The default maps as the start program binds them: gameplay off, menu and pause on.</summary>
    static void AddMaps()
    {
        var maps = P.controllers.maps;
        maps.AddDefaultMap(new ControllerMap(ControllerType.Keyboard, InputSystem.MapDefault, false,
            K(InputSystem.ActionMoveForward, KeyCode.W), K(InputSystem.ActionMoveForward, KeyCode.S, Pole.Negative), K(InputSystem.ActionDrop, KeyCode.Q)));
        maps.AddDefaultMap(new ControllerMap(ControllerType.Mouse, InputSystem.MapDefault, false,
            new ActionElementMap(InputSystem.ActionLookLeftRight, "Mouse X", ControllerElementType.Axis, 0)));
        maps.AddDefaultMap(new ControllerMap(ControllerType.Joystick, InputSystem.MapDefault, false,
            new ActionElementMap(InputSystem.ActionBlock, "Right Trigger +", ControllerElementType.Axis, 1)));
        // Only the menu and global maps start enabled, so gameplay keys read nothing until
        // EnableGameplayControls.
        maps.AddDefaultMap(new ControllerMap(ControllerType.Keyboard, InputSystem.MapMenu, true,
            K(InputSystem.ActionUIHorizontal, KeyCode.RightArrow), K(InputSystem.ActionUIHorizontal, KeyCode.LeftArrow, Pole.Negative)));
        maps.AddDefaultMap(new ControllerMap(ControllerType.Keyboard, InputSystem.MapGlobal, true, K(InputSystem.ActionPause, KeyCode.Escape)));
    }

    /// <summary>
    /// The default lastRun equals RuntimeVersion, so booting never triggers the control reset
    /// unless a test passes an older version.
    /// </summary>
    static InputSystem Boot(string lastRun = "0.2.4")
    {
        FreshBuildInfo(lastRun);
        // Handlers left by an earlier test's InputSystem would otherwise still react to
        // SaveSetting.
        SettingsManager.settingChangeHandlers.Clear();
        // A leftover vibration timer from an earlier test would otherwise keep the motors running.
        SetStatic(typeof(InputSystem), "VibrationTime", 0f);
        InputSystem.ControllerFocused = false;
        // The maps must exist before the InputSystem starts, since it enables and reads them on
        // start.
        AddMaps();
        return Make<InputSystem>();
    }

    [Fact]
    public void SettingsAndActionsFollowTheEnabledMaps()
    {
        // These values are set before Boot only to prove startup overwrites them: vibration on,
        // inversion and crosshair off, sensitivity from the saved setting.
        InputSystem.AllowVibration = false;
        InputSystem.ControlsInverted = InputSystem.PermanentCrosshair = true;
        SettingsManager.SaveSetting(InputSystem.SettingMouseSensitivity, 2f);
        Boot();
        Assert.True(InputSystem.AllowVibration);
        Assert.False(InputSystem.ControlsInverted);
        Assert.False(InputSystem.PermanentCrosshair);
        Assert.Equal(2f, InputSystem.MouseSensitivity);
        Assert.True(SettingsManager.HasSetting(InputSystem.SettingPermanentCrosshair));
        // A change saved after startup reaches MouseSensitivity through the registered handler,
        // with no restart.
        SettingsManager.SaveSetting(InputSystem.SettingMouseSensitivity, 0.5f);
        Assert.Equal(0.5f, InputSystem.MouseSensitivity);

        // Keys held while the gameplay map is off give no button and a zero axis; the enabled menu
        // map still reads its arrow.
        EngineLoop.SetKey(KeyCode.Q, true);
        EngineLoop.SetKey(KeyCode.S, true);
        EngineLoop.SetKey(KeyCode.RightArrow, true);
        EngineLoop.SetAxis("Mouse X", 0.4f);
        Assert.False(InputSystem.GetButton(InputSystem.ActionDrop));
        Assert.Equal(0f, InputSystem.GetAxis(InputSystem.ActionLookLeftRight));
        Assert.Equal(1f, InputSystem.GetAxis(InputSystem.ActionUIHorizontal));

        InputSystem.EnableGameplayControls();
        InputSystem.DisableMenuControls();
        // Q was never seen down while its map was off, so the first read after enabling counts as
        // a press.
        Assert.True(InputSystem.GetButtonDown(InputSystem.ActionDrop));
        Assert.Equal(-1f, InputSystem.GetAxis(InputSystem.ActionMoveForward));
        Assert.Equal(0.4f, InputSystem.GetAxis(InputSystem.ActionLookLeftRight));
        Assert.Equal(0f, InputSystem.GetAxis(InputSystem.ActionUIHorizontal));
        // After a step with Q still held the press is no longer new, but the button still reads
        // held.
        EngineLoop.Step(0.5f);
        Assert.False(InputSystem.GetButtonDown(InputSystem.ActionDrop));
        Assert.True(InputSystem.GetButton(InputSystem.ActionDrop));
        EngineLoop.SetKey(KeyCode.Q, false);
        // Releasing is reported on the next read without a step.
        Assert.True(InputSystem.GetButtonUp(InputSystem.ActionDrop));

        InputSystem.DisableGameplayControls();
        InputSystem.EnableMenuControls();
        Assert.Equal(0f, InputSystem.GetAxis(InputSystem.ActionMoveForward));
        Assert.Equal(1f, InputSystem.GetAxis(InputSystem.ActionUIHorizontal));
    }

    [Fact]
    public void FocusFollowsTheLastDeviceAndVibrationStops()
    {
        Boot();
        var pad = new Joystick(2, 1, true);
        P.controllers.AddJoystick(pad);
        // Connecting a pad does not move focus by itself; only input from it does.
        EngineLoop.Step(0.1f);
        Assert.False(InputSystem.ControllerFocused);
        pad.SetAxisValue(1, 0.5f);
        EngineLoop.Step(0.1f);
        Assert.True(InputSystem.ControllerFocused);
        pad.SetAxisValue(1, 0f);
        // Mouse movement does not take focus back from the pad; a key press or mouse button does.
        EngineLoop.SetAxis("Mouse X", 1f);
        EngineLoop.Run(0.5f, 0.1f);
        Assert.True(InputSystem.ControllerFocused);
        EngineLoop.SetKey(KeyCode.Q, true);
        EngineLoop.Step(0.1f);
        Assert.False(InputSystem.ControllerFocused);
        EngineLoop.SetKey(KeyCode.Q, false);
        EngineLoop.Run(0.5f, 0.1f);
        pad.SetButtonValue(0, true);
        EngineLoop.Step(0.1f);
        Assert.True(InputSystem.ControllerFocused);
        pad.SetButtonValue(0, false);
        EngineLoop.Run(0.5f, 0.1f);
        EngineLoop.SetMouseButton(0, true);
        EngineLoop.Step(0.1f);
        Assert.False(InputSystem.ControllerFocused);

        // Vibration runs on unscaled time: at a time scale of 0.1 the 0.5 s pulse is still on
        // after 0.4 s of frames and off after 0.6 s.
        Time.timeScale = 0.1f;
        InputSystem.Vibrate(0.3f, 0.8f, 0.5f);
        Assert.Equal(0.8f, pad.vibrationRightMotor);
        EngineLoop.Run(0.4f, 0.1f);
        Assert.Equal(0.3f, pad.vibrationLeftMotor);
        EngineLoop.Run(0.2f, 0.1f);
        Assert.Equal(0f, pad.vibrationLeftMotor);

        InputSystem.Vibrate(0.3f, 0.8f, 5f);
        EngineLoop.Step(0.1f);
        // Turning vibration off stops a running 5 s pulse by the next step, saves false, and later
        // Vibrate calls leave the motors at 0.
        InputSystem.SetAllowVibration(false);
        EngineLoop.Step(0.1f);
        Assert.Equal(0f, pad.vibrationRightMotor);
        Assert.False(SettingsManager.GetBool(InputSystem.SettingAllowVibration));
        InputSystem.Vibrate(0.3f, 0.8f, 5f);
        Assert.Equal(0f, pad.vibrationRightMotor);
    }

    [Fact]
    public void RunAfterAVersionBefore020ReloadsAndSavesTheDefaultMaps()
    {
        // A last run of 0.2.0 keeps the player's own maps; 0.1.9 replaces them with the defaults,
        // saves once and logs the reset.
        foreach (string lastRun in new[] { "0.2.0", "0.1.9" })
        {
            EngineLoop.Reset();
            // A custom global binding of Drop to X; it survives only when no reset happens, while
            // Escape still pauses either way.
            P.controllers.maps.AddMap(new ControllerMap(ControllerType.Keyboard, InputSystem.MapGlobal, true, K(InputSystem.ActionDrop, KeyCode.X)));
            Boot(lastRun);
            bool reset = lastRun == "0.1.9";
            EngineLoop.SetKey(KeyCode.X, true);
            EngineLoop.SetKey(KeyCode.Escape, true);
            Assert.Equal(!reset, InputSystem.GetButton(InputSystem.ActionDrop));
            Assert.True(InputSystem.GetButton(InputSystem.ActionPause));
            Assert.Equal(reset ? 1 : 0, ReInput.userDataStore.saveCount);
            Assert.Equal(reset, EngineLoop.Log.Any(l => l.Contains("Resetting controls")));
        }
    }

    [Fact]
    public void InputNamesComeFromTheFirstEnabledBinding()
    {
        Boot();
        // With the gameplay map off no binding is enabled, so the name is empty.
        Assert.Equal("", InputSystem.GetInputName(InputSystem.ActionDrop));
        InputSystem.EnableGameplayControls();
        // With controller focus but no pad connected, names still come from the keyboard bindings.
        InputSystem.ControllerFocused = true;
        Assert.Equal("Q", InputSystem.GetInputName(InputSystem.ActionDrop));
        Assert.Equal("", InputSystem.GetInputName(InputSystem.ActionBlock));

        P.controllers.AddJoystick(new Joystick(2, 1, false));
        // The element name "Right Trigger +" is shown without its trailing pole sign; Drop has no
        // pad binding, so it reads empty while the pad is focused.
        Assert.Equal("Right Trigger", InputSystem.GetInputName(InputSystem.ActionBlock));
        Assert.Equal("", InputSystem.GetInputName(InputSystem.ActionDrop));
        InputSystem.ControllerFocused = false;
        Assert.Equal("Q", InputSystem.GetInputName(InputSystem.ActionDrop));
        Assert.Equal("Mouse X", InputSystem.GetInputName(InputSystem.ActionLookLeftRight));
    }

    SplashLoad splash;

    /// <summary>
    /// The splash scene with the managers it starts alongside; Menu is an empty scene for it to
    /// load.
    /// </summary>
    void BootSplash()
    {
        EngineLoop.Reset();
        EngineLoop.AddScene("Splash", () =>
        {
            AddMaps();
            new GameObject("GameManager", typeof(GameManager));
            new GameObject("InputSystem", typeof(InputSystem));
            new GameObject("GraphicsManager", typeof(GraphicsManager));
            splash = Make<SplashLoad>(s =>
            {
                s.fadeImage = Make<Image>(null, s.transform);
                s.earlyAccessVersionText = Make<Text>(null, s.transform);
                s.buildInfoText = Make<Text>(null, s.transform);
            });
        });
        EngineLoop.AddScene("Menu", null);
        EngineLoop.StartScene("Splash");
    }

    [Fact]
    public void SplashShowsTheVersionFadesAndLoadsTheMenu()
    {
        // No last run is saved, so the splash treats this as a first run and stores the running
        // version.
        FreshBuildInfo(null);
        GameManager.InMenu = false;
        BootSplash();
        Assert.True(GameManager.InMenu);
        Assert.Equal("Early Access Version 2", splash.earlyAccessVersionText.text);
        // The build text is "v", the version, five spaces, "r", the build ID, then " Build ID".
        Assert.Equal("v0.2.4     rUnknown Build ID", splash.buildInfoText.text);
        Assert.Equal("0.2.4", SettingsManager.GetString(PaintTheTownRed.LastBuildRanSetting));

        Image fade = splash.fadeImage;
        // The fade starts nearly opaque, is near 0.25 at 0.5 s, clear by 2 s, fading back in by
        // 5.5 s, opaque at 6.05 s, and Menu loads 0.2 s later.
        EngineLoop.Step(0.01f);
        Assert.True(fade.color.a > 0.97f);
        EngineLoop.Run(0.49f, 0.01f);
        Assert.InRange(fade.color.a, 0.2f, 0.3f);
        EngineLoop.Run(1.5f, 0.01f);
        Assert.True(fade.color.a < 0.001f);
        EngineLoop.Run(3.5f, 0.01f);
        Assert.InRange(fade.color.a, 0.6f, 0.85f);
        EngineLoop.Run(0.55f, 0.01f);
        Assert.Equal(1f, fade.color.a);
        Assert.Equal("Splash", Application.loadedLevelName);
        EngineLoop.Run(0.2f, 0.01f);
        Assert.Equal("Menu", Application.loadedLevelName);

        BootSplash();
        Assert.Equal("0.2.4", SettingsManager.GetString(PaintTheTownRed.LastBuildRanSetting));
        // Escape held for the first 0.25 s does not skip; a fresh press after release loads Menu
        // at once.
        EngineLoop.SetKey(KeyCode.Escape, true);
        EngineLoop.Step(0.25f);
        Assert.Equal("Splash", Application.loadedLevelName);
        EngineLoop.SetKey(KeyCode.Escape, false);
        EngineLoop.Step(0.1f);
        EngineLoop.SetKey(KeyCode.Escape, true);
        EngineLoop.Step(0.1f);
        Assert.Equal("Menu", Application.loadedLevelName);
    }
}
