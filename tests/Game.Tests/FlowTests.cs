/*
 * Drives the game's menus, pause flow, end-of-level screen, HUD widgets, options panels, controls
 * help, screenshot key, missing-platform notice and startup analytics through a simulated engine
 * loop. Most facts build their scene contents in callbacks handed to Boot. Boot registers a Boot
 * scene with persistent managers and input maps, an optional Menu scene and a Level scene. Load
 * and Step then advance whole frames with a fixed delta, so timings can be asserted as exact sums
 * of frame times. The constructor resets the static game state these flows read and write, so one
 * fact's flags do not carry into the next.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using Xunit;
using Action = System.Action;
using ActionElementMap = Rewired.ActionElementMap;
using ControllerMap = Rewired.ControllerMap;
using ControllerType = Rewired.ControllerType;
using Mapper = Rewired.UI.ControlMapper.ControlMapper;
using Object = UnityEngine.Object;

public class FlowTests : GameTest
{
    /// <summary>
    /// Inactive holder kept across scene loads. Prefab puts templates under it, so the templates
    /// stay out of the live scene and survive Load.
    /// </summary>
    readonly GameObject prefabs;
    GameManager gm;
    EntityManager entity;
    /// <summary>
    /// Counts how often the Level scene callback ran. Restart tests compare it to tell a real
    /// reload from a refused one.
    /// </summary>
    int builds;

    /// <summary>
    /// xUnit creates a fresh instance for every fact, so this runs before each test. The statics
    /// are reset here because they outlive the instance.
    /// </summary>
    public FlowTests()
    {
        prefabs = new GameObject("Prefabs");
        // Deactivated so that anything placed beneath it is inactive in the hierarchy and does not
        // run until instantiated elsewhere.
        prefabs.SetActive(false);
        Object.DontDestroyOnLoad(prefabs);
        SettingsManager.settingChangeHandlers.Clear();
        GameManager.Paused = GameManager.IsDead = GameManager.HasWon = GameManager.InMenu = false;
        GifEncode.CreatingGif = DisplayReplayTextures.uploadingGIF = TimeScaleManager.ShowFPS = false;
        EntityManager.MainPlayer = null;
        EntityManager.HighlightedButton = null;
        EntityManager.EveryoneIsAngry = false;
        // Pause and rage flows change the time scale, so every fact starts at normal speed.
        TimeScaleManager.SetTimeScale(1);
        WeaponAttack.timesSwung = 0;
        WeaponAttack.timeSinceSwing = 0f;
        CharacterManager.EnemiesKilled = 0;
    }

    /// <summary>
    /// Builds T under the inactive holder and returns its GameObject, for fields that expect a
    /// prefab to instantiate later.
    /// </summary>
    GameObject Prefab<T>(System.Action<T> setup = null) where T : Component { return Make(setup, prefabs.transform).gameObject; }

    /// <summary>
    /// The object is deactivated before T is added, so T's Awake is deferred and callers can fill
    /// fields or register it first.
    /// </summary>
    static T Inactive<T>() where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        return go.AddComponent<T>();
    }

    /// <summary>
    /// The element is named after the KeyCode. ControlsHelp later prints these names in upper case,
    /// for example "LEFTCONTROL" from LeftControl.
    /// </summary>
    static ActionElementMap K(int action, KeyCode key) { return new ActionElementMap(action, key.ToString(), key); }

    /// <summary>The first scene with the persistent managers; "Level" holds the EntityManager, a grayscale camera and what the test adds.</summary>
    void Boot(Action level = null, Action menu = null)
    {
        EngineLoop.AddScene("Boot", () =>
        {
            var maps = Rewired.ReInput.players.GetPlayer(0).controllers.maps;
            // These keyboard bindings are exactly the keys that the controls-help assertions
            // expect in the help text.
            maps.AddDefaultMap(new ControllerMap(ControllerType.Keyboard, InputSystem.MapDefault, false,
                K(InputSystem.ActionKick, KeyCode.F), K(InputSystem.ActionDrop, KeyCode.Q), K(InputSystem.ActionThrow, KeyCode.R),
                K(InputSystem.ActionPickUp, KeyCode.E), K(InputSystem.ActionPower, KeyCode.Tab), K(InputSystem.ActionJump, KeyCode.Space),
                K(InputSystem.ActionCrouch, KeyCode.LeftControl), K(InputSystem.ActionRun, KeyCode.LeftShift)));
            maps.AddDefaultMap(new ControllerMap(ControllerType.Mouse, InputSystem.MapDefault, false,
                K(InputSystem.ActionAttack, KeyCode.Mouse0), K(InputSystem.ActionBlock, KeyCode.Mouse1)));
            // Escape sits in its own global map rather than the default one. Every Escape press in
            // the pause and options facts goes through it.
            maps.AddDefaultMap(new ControllerMap(ControllerType.Keyboard, InputSystem.MapGlobal, true, K(InputSystem.ActionPause, KeyCode.Escape)));
            // Stored so tests can read the grayscale reference GameManager holds for the current
            // level.
            gm = new GameObject("GameManager", typeof(GameManager)).GetComponent<GameManager>();
            new GameObject("InputSystem", typeof(InputSystem));
        });
        // The menu callback may be null when a fact only needs the level.
        EngineLoop.AddScene("Menu", menu);
        EngineLoop.AddScene("Level", () =>
        {
            // Runs on every build of Level, including restarts, which is what the builds
            // assertions count.
            builds++;
            // A deadText object is supplied because the pause flow toggles it on and off.
            entity = Make<EntityManager>(e => e.deadText = new GameObject("DeadText"));
            // Grayscale starts disabled. The pause fact expects it enabled while paused and
            // disabled again after resuming.
            Make<Grayscale>(g => g.enabled = false);
            level?.Invoke();
        });
        EngineLoop.StartScene("Boot");
    }

    /// <summary>
    /// Each frame advances by dt, 0.1 s by default, so Step(10) moves the clock forward exactly 1
    /// s.
    /// </summary>
    static void Step(int frames = 1, float dt = 0.1f) { for (int i = 0; i < frames; i++) EngineLoop.Step(dt); }

    /// <summary>
    /// Steps once after loading, so the new scene's objects get a frame before anything is
    /// asserted.
    /// </summary>
    static void Load(string level) { Application.LoadLevel(level); Step(); }

    /// <summary>
    /// Key down in one frame and key up in the next, so exactly one press is seen.
    /// </summary>
    static void Press(KeyCode key) { EngineLoop.SetKey(key, true); Step(); EngineLoop.SetKey(key, false); Step(); }

    static Player MakePlayer()
    {
        Player player = Inactive<Player>();
        // The WeaponAttack is attached to a private field through the base helper. Help text and
        // throw-charge UI read it through the player.
        SetField(player, "weaponAttack", player.gameObject.AddComponent<WeaponAttack>());
        EntityManager.SetPlayer(player);
        return player;
    }

    /// <summary>
    /// The mapper template lives under the inactive holder, and the helper instantiates it when the
    /// remapper is opened.
    /// </summary>
    ControlMapperHelper MakeMapper() { return Make<ControlMapperHelper>(h => h.controlMapperPrefab = Prefab<Mapper>()); }

    /// <summary>
    /// The tick buttons are added in this order: vibration, invert Y, crosshair, controls help. The
    /// options fact asserts tick states in the same order.
    /// </summary>
    GameObject InputPanel()
    {
        GameObject panel = Prefab<InputOptionsMenu>();
        Make<InputMenuButtonGamepadVibration>(b => b.tickImage = b.gameObject.AddComponent<Image>(), panel.transform);
        Make<InputMenuButtonInvertYLook>(b => b.tickImage = b.gameObject.AddComponent<Image>(), panel.transform);
        Make<InputMenuButtonShowCrosshair>(b => b.tickImage = b.gameObject.AddComponent<Image>(), panel.transform);
        Make<InputMenuButtonControlsHelp>(b => b.tickImage = b.gameObject.AddComponent<Image>(), panel.transform);
        return panel;
    }

    [Fact]
    public void MainMenuDropsSteaksQuitsOpensGreenlightAndStartsTheGame()
    {
        GameObject steak = Prefab<BoxCollider>();
        Vector3 at = new Vector3(10f, 0f, 5f);
        Menu menu = Make<Menu>(m => { m.steak = steak; m.transform.position = at; });
        var drops = new List<float>();
        // 2000 frames of 0.01 s cover 20 s. The steak template is inactive, so FindObjectsOfType
        // only counts spawned steaks, and each rise in count records one drop time.
        for (int i = 0; i < 2000; i++)
        {
            Step(1, 0.01f);
            BoxCollider[] steaks = Object.FindObjectsOfType<BoxCollider>();
            if (steaks.Length == drops.Count) continue;
            drops.Add(Time.time);
            Vector3 d = steaks.Last().transform.position - at;
            // Each new steak must land within ±2 on x, 0 to 1 above the menu, and ±1 on z of the
            // menu position.
            Assert.True(Mathf.Abs(d.x) <= 2f && d.y >= 0f && d.y <= 1f && Mathf.Abs(d.z) <= 1f, d.ToString());
        }
        // Over 20 s there must be 5 to 14 drops, and each gap, with the first measured from time
        // 0, must fall between 1.49 and 4.01 s.
        Assert.InRange(drops.Count, 5, 14);
        for (int i = 0; i < drops.Count; i++) Assert.InRange(drops[i] - (i == 0 ? 0f : drops[i - 1]), 1.49f, 4.01f);

        // Quitting and opening the link are only recorded by the engine loop, not performed.
        menu.Quit();
        Assert.True(EngineLoop.QuitRequested);
        menu.Greenlight();
        Assert.Equal(new[] { "http://gamestudio.example/paintthetownred/greenlight" }, EngineLoop.OpenedURLs);

        // These flags are dirtied so the test can check that StartGame clears them and sets
        // FirstRun.
        EntityManager.EveryoneIsAngry = EntityManager.EveryoneIsLooking = true;
        EntityManager.FirstRun = false;
        menu.StartGame();
        Step();
        Assert.Equal("AttackTest", Application.loadedLevelName);
        Assert.False(EntityManager.EveryoneIsAngry || EntityManager.EveryoneIsLooking);
        Assert.True(EntityManager.FirstRun);
        // Unity's equality treats a destroyed object as null, so this checks that the menu was
        // torn down by the level change.
        Assert.True(menu == null);
    }

    [Fact]
    public void NewLevelStartsAfreshThenTimersAndCursorFollowTheState()
    {
        Boot();
        Load("Level");
        Grayscale oldGrayscale = gm.grayscale;
        // Every static that a level start must reset is dirtied here, and the second Load is
        // expected to clear them all.
        GameManager.IsDead = GameManager.HasWon = true;
        GameManager.LevelTime = GameManager.LevelTimeInCombat = 5f;
        EntityManager.EveryoneIsAngry = EntityManager.CanSpawnEnemies = true;
        CharacterManager.EnemiesKilled = 4;
        StatsManager.CurrentLevelSmites = StatsManager.CurrentLevelWeaponsBroken = 2;
        CheatsManager.Invincibility = CheatsManager.UnlimitedPower = true;
        SettingsUI.SettingsShowing = true;
        Load("Level");
        Assert.False(GameManager.IsDead || GameManager.HasWon || GameManager.InMenu || EntityManager.EveryoneIsAngry || EntityManager.CanSpawnEnemies);
        Assert.Equal(0f, GameManager.LevelTime + GameManager.LevelTimeInCombat);
        Assert.Equal(0, CharacterManager.EnemiesKilled + StatsManager.CurrentLevelSmites + StatsManager.CurrentLevelWeaponsBroken);
        Assert.False(CheatsManager.Invincibility || CheatsManager.UnlimitedPower || SettingsUI.SettingsShowing);
        // GameManager must pick up the new Level's Grayscale, not keep the one destroyed with the
        // old scene.
        Assert.True(gm.grayscale != null && !ReferenceEquals(oldGrayscale, gm.grayscale));

        // 10 frames of 0.1 s give a LevelTime of 1.0. Combat time only grows while everyone is
        // angry, so the next 5 frames add 0.5 to both, giving 1.5 and 0.5.
        Step(10);
        Assert.Equal(1f, GameManager.LevelTime, 3);
        Assert.Equal(0f, GameManager.LevelTimeInCombat);
        EntityManager.EveryoneIsAngry = true;
        Step(5);
        Assert.Equal(1.5f, GameManager.LevelTime, 3);
        Assert.Equal(0.5f, GameManager.LevelTimeInCombat, 3);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.False(Cursor.visible);
        // Losing focus shows the cursor even while it stays locked.
        EngineLoop.SetFocus(false);
        Assert.True(Cursor.visible);

        // While paused, five frames add nothing to LevelTime, so it stays at 1.5, and the cursor
        // is confined rather than locked.
        GameManager.Pause();
        Step(5);
        Assert.Equal(1.5f, GameManager.LevelTime, 3);
        Assert.Equal(CursorLockMode.Confined, Cursor.lockState);
        GameManager.UnPause();
        Step();
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        GameManager.IsDead = true;
        Step();
        Assert.Equal(CursorLockMode.Confined, Cursor.lockState);
        // Loading the menu sets InMenu and resets LevelTime to 0, with the cursor confined and
        // visible.
        Load("Menu");
        Step(5);
        Assert.True(GameManager.InMenu);
        Assert.Equal(0f, GameManager.LevelTime);
        Assert.Equal(CursorLockMode.Confined, Cursor.lockState);
        Assert.True(Cursor.visible);
    }

    [Fact]
    public void PauseResumesToThePlayersTimeScaleRestartsAndGoesBackToTheMenu()
    {
        PauseMenu pause = null;
        CanvasGroup shown = null;
        Player player = null;
        Boot(() =>
        {
            MakeMapper();
            pause = Make<PauseMenu>(p =>
            {
                p.gameObject.AddComponent<CanvasGroup>();
                p.resumeButtonText = Make<Text>(null, p.transform);
                p.restartLevelButtonText = Make<Text>(null, p.transform);
                p.gifMakerGroup = Make<CanvasGroup>(null, p.transform);
                p.settingsUIInput = InputPanel();
                p.settingsUIParent = p.transform;
            });
            shown = Make<CanvasGroup>();
            Make<PauseBasedVisibility>(v => v.canvasGroup = shown);
            player = MakePlayer();
        });
        Load("Level");
        Step();
        Assert.Equal(0f, shown.alpha);
        // Escape pauses: the time scale drops to 0, the PauseBasedVisibility group shows, and the
        // dead text and grayscale switch on.
        Press(KeyCode.Escape);
        Assert.True(GameManager.Paused);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(1f, shown.alpha);
        Assert.True(entity.deadText.activeSelf && gm.grayscale.enabled);
        CanvasGroup screen = pause.GetComponent<CanvasGroup>();
        Assert.True(screen.alpha == 1f && screen.interactable);

        // Opening input options and then the remapper hides the pause screen by setting its alpha
        // to 0.
        pause.OpenInputOptions();
        Object.FindObjectOfType<InputOptionsMenu>().OpenControlsRemapper();
        Step();
        Assert.Equal(0f, screen.alpha);
        // Each Escape closes only the top layer: first the remapper, then input options, then the
        // pause itself.
        Press(KeyCode.Escape);
        Assert.False(ControlMapperHelper.IsControlMapperOpen());
        Assert.NotNull(Object.FindObjectOfType<InputOptionsMenu>());
        Press(KeyCode.Escape);
        Assert.Null(Object.FindObjectOfType<InputOptionsMenu>());
        Assert.True(GameManager.Paused && screen.alpha == 1f);
        Press(KeyCode.Escape);
        Assert.False(GameManager.Paused || entity.deadText.activeSelf || gm.grayscale.enabled);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(0f, shown.alpha);

        // Resuming restores the player's own time scale: 0.2 while raging, 0.1 while sniping,
        // otherwise 1.
        player.raging = true;
        GameManager.Pause();
        pause.ResumeGame();
        Assert.Equal(0.2f, Time.timeScale);
        player.raging = false;
        player.sniping = true;
        GameManager.Pause();
        pause.ResumeGame();
        Assert.Equal(0.1f, Time.timeScale);

        // While a gif is being created, resume, restart, quit and UnPause are all refused. The
        // game stays paused in the same level with one build, the resume text changes, and the
        // screen dims to 0.4.
        GifEncode.CreatingGif = true;
        GameManager.Pause();
        Step();
        pause.ResumeGame();
        pause.RestartLevel();
        pause.QuitToMenu();
        Assert.False(GameManager.UnPause());
        Step();
        Assert.True(GameManager.Paused && Application.loadedLevelName == "Level" && builds == 1);
        Assert.Equal("WAITING FOR GIF...", pause.resumeButtonText.text);
        Assert.Equal(0.4f, screen.alpha);
        GifEncode.CreatingGif = false;

        // Once the gif is done, restart reloads the level (builds 2), unpauses it and sets the
        // time scale back to 1.
        pause.RestartLevel();
        Step();
        Assert.Equal(2, builds);
        Assert.False(GameManager.Paused);
        Assert.Equal(1f, Time.timeScale);
        // QuitToMenu does nothing while unpaused. Only after Pause does it load Menu and clear the
        // pause.
        pause.QuitToMenu();
        Step();
        Assert.Equal("Level", Application.loadedLevelName);
        GameManager.Pause();
        pause.QuitToMenu();
        Step();
        Assert.Equal("Menu", Application.loadedLevelName);
        Assert.False(GameManager.Paused);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void WinOrLoseShowsTheStatsHidesTheHudAndOnlyThenRestartsOrGoesToTheMenu()
    {
        WinLoseUI panel = null;
        CanvasGroup hud = null;
        Boot(() =>
        {
            // One stage with one 20-enemy wave supplies the total in "7 / 20".
            var wave = new LevelProgression.Wave { numEnemies = 20 };
            Make<LevelProgression>(l => l.stages = new[] { new LevelProgression.ProgressStage { waves = new[] { wave } } });
            hud = Make<GameHUD>(h => h.gameObject.AddComponent<CanvasGroup>()).GetComponent<CanvasGroup>();
            panel = Make<WinLoseUI>(w =>
            {
                w.gameObject.AddComponent<CanvasGroup>().alpha = 0f;
                EndOfLevelStats stats = w.gameObject.AddComponent<EndOfLevelStats>();
                stats.leftSideText = Make<Text>(null, w.transform);
                stats.rightSideText = Make<Text>(null, w.transform);
                w.winText = Make<Text>(null, w.transform);
                w.loseText = Make<Text>(null, w.transform);
                w.firstOption = new GameObject("Restart");
            });
        });
        Load("Level");
        // 12 * 60 + 5.25 = 725.25 s of combat, which is shown as 12:05.25.
        GameManager.LevelTimeInCombat = 12 * 60 + 5.25f;
        CharacterManager.EnemiesKilled = 7;
        StatsManager.CurrentLevelWeaponsUsed = 5;
        StatsManager.CurrentLevelWeaponsBroken = 3;
        StatsManager.CurrentLevelShockwaves = 4;
        StatsManager.CurrentLevelBerserks = 2;
        StatsManager.CurrentLevelSmites = 1;
        // Before a death or a win, the restart and menu buttons do nothing: builds stays 1 and the
        // HUD stays visible.
        panel.RestartLevel();
        panel.ResturnToMenu();
        Step();
        Assert.True(builds == 1 && Application.loadedLevelName == "Level");
        Assert.Equal(1f, hud.alpha);

        // A death shows the panel with the lose text, hides the HUD and fills both stat columns.
        GameManager.IsDead = true;
        Step();
        CanvasGroup group = panel.GetComponent<CanvasGroup>();
        Assert.True(group.alpha == 1f && group.interactable);
        Assert.True(panel.loseText.enabled && !panel.winText.enabled);
        Assert.Equal(0f, hud.alpha);
        EndOfLevelStats shownStats = panel.GetComponent<EndOfLevelStats>();
        Assert.Equal("TIME:         12:05.25\nKILLS:          7 / 20", shownStats.leftSideText.text);
        Assert.Equal("WEAPONS USED:        5\nWEAPONS BROKEN:      3\nSHOCKWAVES:          4\nBERSERKS:            2\nSMITES:              1", shownStats.rightSideText.text);
        // After a death the menu button works and clears IsDead.
        panel.ResturnToMenu();
        Step();
        Assert.Equal("Menu", Application.loadedLevelName);
        Assert.False(GameManager.IsDead);

        // This Load is the second build. Winning shows the win text, and restarting makes the
        // third build, clears HasWon and hides the panel again.
        Load("Level");
        GameManager.HasWon = true;
        Step();
        Assert.True(panel.winText.enabled && !panel.loseText.enabled);
        Assert.Equal(0f, hud.alpha);
        panel.RestartLevel();
        Step();
        Assert.Equal(3, builds);
        Assert.False(GameManager.HasWon);
        Assert.Equal(0f, panel.GetComponent<CanvasGroup>().alpha);
    }

    [Fact]
    public void HudShowsEnemiesLeftCrosshairThrowChargeAndFps()
    {
        EnemiesRemainingUI remaining = null;
        Text crosshair = null, fps = null;
        Image charge = null;
        Player player = null;
        Boot(() =>
        {
            Make<LevelProgression>(l => l.stages = new[] { new LevelProgression.ProgressStage { waves = new[] { new LevelProgression.Wave { numEnemies = 12 } } } });
            remaining = Make<EnemiesRemainingUI>(r =>
            {
                r.canvasGroup = r.gameObject.AddComponent<CanvasGroup>();
                r.counterText = Make<Text>(null, r.transform);
                r.subText = Make<Text>(null, r.transform);
                r.levelCompleteText = Make<Text>(null, r.transform);
            });
            crosshair = Make<Text>(t => t.enabled = false);
            Make<CrosshairUI>(c => c.crosshair = crosshair);
            charge = Make<ThrowChargeCrosshair>(c => c.gameObject.AddComponent<Image>()).GetComponent<Image>();
            fps = Make<FPSUI>(f => f.gameObject.AddComponent<Text>().enabled = false).GetComponent<Text>();
            player = MakePlayer();
        });
        Load("Level");
        Step();
        Assert.Equal(0f, remaining.canvasGroup.alpha);
        // 12 enemies minus 3 killed shows "9".
        CharacterManager.EnemiesKilled = 3;
        // The frame counts fix the fade timing: fully shown after 5 s, alpha 0.25 after 3.5 s
        // more, and hidden after another 2.6 s.
        Step(50);
        Assert.Equal("9", remaining.counterText.text);
        Assert.Equal(1f, remaining.canvasGroup.alpha);
        Step(35);
        Assert.Equal(0.25f, remaining.canvasGroup.alpha, 2);
        Step(26);
        Assert.Equal(0f, remaining.canvasGroup.alpha);
        // With all 12 killed, both texts are at 0.25 alpha after 8.5 s. After 2.6 s more the
        // counter reads "0", the subtext is hidden, the completion text is opaque and the group is
        // shown.
        CharacterManager.EnemiesKilled = 12;
        Step(85);
        Assert.Equal(0.25f, remaining.counterText.color.a, 2);
        Assert.Equal(0.25f, remaining.levelCompleteText.color.a, 2);
        Step(26);
        Assert.Equal("0", remaining.counterText.text);
        Assert.Equal(0f, remaining.subText.color.a);
        Assert.Equal(1f, remaining.levelCompleteText.color.a);
        Assert.Equal(1f, remaining.canvasGroup.alpha);
        // A win hides the enemies-remaining group.
        GameManager.HasWon = true;
        Step();
        Assert.Equal(0f, remaining.canvasGroup.alpha);

        // The crosshair shows while sniping, or at any time when the permanent crosshair setting
        // is on.
        player.sniping = true;
        Step();
        Assert.True(crosshair.enabled);
        player.sniping = false;
        Step();
        Assert.False(crosshair.enabled);
        InputSystem.PermanentCrosshair = true;
        Step();
        Assert.True(crosshair.enabled);

        // The fill equals the charge, 0.6. Alpha is 0.18 after one frame and 0.45 after three
        // more, and both return to 0 once the charge is 0.
        player.GetComponent<WeaponAttack>().throwCharge = 0.6f;
        Step();
        Assert.Equal(0.6f, charge.fillAmount);
        Assert.Equal(0.18f, charge.color.a, 3);
        Step(3);
        Assert.Equal(0.45f, charge.color.a, 3);
        player.GetComponent<WeaponAttack>().throwCharge = 0f;
        Step(3);
        Assert.Equal(0f, charge.fillAmount);
        Assert.Equal(0f, charge.color.a);

        // 100 frames of 0.02 s: 1 / 0.02 gives the expected 50 FPS.
        TimeScaleManager.ShowFPS = true;
        Step(100, 0.02f);
        Assert.True(fps.enabled);
        Assert.Equal("50 FPS", fps.text);
        TimeScaleManager.ShowFPS = false;
        Step();
        Assert.False(fps.enabled);
    }

    [Fact]
    public void OptionsScreenOpensEachPanelBackClosesTopLayerFirstAndTickBoxesSave()
    {
        OptionsMenu options = null;
        Text crosshair = null;
        // Named argument: the options are built in the Menu scene, and the Level callback stays
        // null.
        Boot(menu: () =>
        {
            MakeMapper();
            crosshair = Make<Text>(t => t.enabled = false);
            Make<CrosshairUI>(c => c.crosshair = crosshair);
            options = Make<OptionsMenu>(o =>
            {
                o.gameObject.AddComponent<CanvasGroup>();
                o.settingsUIGraphics = Prefab<SettingsUI>();
                o.settingsUIAudio = Prefab<AudioOptionsMenu>();
                o.settingsUIInput = InputPanel();
            }, new GameObject("Canvas").transform);
        });
        Load("Menu");
        Step();
        CanvasGroup screen = options.GetComponent<CanvasGroup>();
        Assert.True(SettingsUI.SettingsShowing && screen.alpha == 1f);
        options.OpenGraphicsOptions();
        Step();
        // The search also returns options itself, so the graphics panel is the other result. It is
        // placed under the same canvas as the options screen.
        SettingsUI graphics = Object.FindObjectsOfType<SettingsUI>().Single(s => s != options);
        Assert.Equal(options.transform.parent, graphics.transform.parent);
        Assert.Equal(0f, screen.alpha);
        // Opening a panel destroys the one opened before it.
        options.OpenAudioOptions();
        Step();
        Assert.True(graphics == null);
        Assert.Single(Object.FindObjectsOfType<AudioOptionsMenu>());
        options.OpenInputOptions();
        Step();
        Assert.Empty(Object.FindObjectsOfType<AudioOptionsMenu>());
        InputOptionsMenu input = Object.FindObjectOfType<InputOptionsMenu>();

        OptionsMenuToggleButton[] ticks = input.GetComponentsInChildren<OptionsMenuToggleButton>();
        // The ticks start as vibration on, invert off, crosshair off, help on. Each press flips
        // its tick and writes the setting, with controls help stored as the int 0.
        Assert.Equal(new[] { true, false, false, true }, ticks.Select(t => t.tickImage.enabled));
        foreach (OptionsMenuToggleButton tick in ticks) tick.ButtonPressed();
        Assert.Equal(new[] { false, true, true, false }, ticks.Select(t => t.tickImage.enabled));
        Assert.False(InputSystem.AllowVibration || SettingsManager.GetBool(InputSystem.SettingAllowVibration));
        Assert.True(InputSystem.ControlsInverted && SettingsManager.GetBool(InputSystem.SettingInvertedControls));
        Assert.True(InputSystem.PermanentCrosshair && SettingsManager.GetBool(InputSystem.SettingPermanentCrosshair));
        Assert.False(ControlsHelp.ShowControlsHelp);
        Assert.Equal(0, SettingsManager.GetInt(ControlsHelp.ControlsHelpSetting));
        // The crosshair appears on the next frame because the permanent crosshair setting is now
        // on.
        Step();
        Assert.True(crosshair.enabled);

        input.OpenControlsRemapper();
        Step();
        Assert.True(ControlMapperHelper.IsControlMapperOpen());
        // Escape backs out one layer at a time: remapper, then input panel, then the options
        // screen.
        Press(KeyCode.Escape);
        Assert.False(ControlMapperHelper.IsControlMapperOpen());
        Assert.True(input != null);
        Press(KeyCode.Escape);
        Assert.True(input == null);
        Assert.True(SettingsUI.SettingsShowing && screen.alpha == 1f);
        Press(KeyCode.Escape);
        Assert.True(options == null);
        Assert.False(SettingsUI.SettingsShowing);
    }

    [Fact]
    public void ControlsHelpNamesTheBoundKeysAndFadesTheBasicList()
    {
        ControlsHelp help = null;
        Player player = null;
        Boot(() =>
        {
            help = Make<ControlsHelp>(c => { c.controlText = Make<Text>(null, c.transform); c.controlText2 = Make<Text>(null, c.transform); });
            player = MakePlayer();
        });
        Load("Level");
        // Quarter-second frames are used, so the LevelTime loop below stops on exact multiples of
        // 0.25.
        Step(1, 0.25f);
        Assert.True(help.controlText.enabled && help.controlText2.enabled);
        // Unarmed lines: kick, pick up and a swing hint. The second list shows basic moves taken
        // from the key maps set up in Boot.
        Assert.Equal("F - KICK\nE - PICK UP WEAPON\nHOLD ATTACK BUTTON TO SWING WEAPON", help.controlText.text);
        Assert.Equal("MOUSE0 (TAP) - THRUST\nMOUSE0 (HOLD) -  SWING\nMOUSE1 -  BLOCK\nSPACE -   JUMP\nLEFTCONTROL - CROUCH\nLEFTSHIFT -    RUN", help.controlText2.text);
        // With a weapon, power above zero and two swings, the drop, throw and power lines replace
        // pick-up and the hint.
        player.GetComponent<WeaponAttack>().currentWeapon = Inactive<WeaponBase>();
        player.power = 20f;
        WeaponAttack.timesSwung = 2;
        Step(1, 0.25f);
        Assert.Equal("F - KICK\nQ - DROP WEAPON\nR - THROW (HOLD TO CHARGE)\nTAB - USE POWER", help.controlText.text);
        player.GetComponent<WeaponAttack>().currentWeapon = null;
        player.power = 0f;
        // A highlighted world button swaps the pick-up line for "press button".
        EntityManager.HighlightedButton = Inactive<WorldButton>();
        Step(1, 0.25f);
        Assert.Equal("F - KICK\nE - PRESS BUTTON", help.controlText.text);

        while (GameManager.LevelTime < 8.5f) Step(1, 0.25f);
        Assert.Equal(0.25f, help.controlText2.color.a, 3);
        Step(3, 0.25f);
        Assert.False(help.controlText2.enabled);
        GameManager.Pause();
        Step(1, 0.25f);
        Assert.True(help.controlText2.enabled);
        Assert.Equal(1f, help.controlText2.color.a);
        GameManager.UnPause();
        Step(3, 0.25f);
        Assert.Equal(0.25f, help.controlText2.color.a, 3);

        // Turning help off disables both texts, even while paused.
        ControlsHelp.SetHelpVisibility(false);
        Step(1, 0.25f);
        Assert.False(help.controlText.enabled || help.controlText2.enabled);
        GameManager.Pause();
        Step(1, 0.25f);
        Assert.False(help.controlText.enabled || help.controlText2.enabled);
    }

    [Fact]
    public void F10WritesADatedPngUnderScreenshots()
    {
        Boot();
        // The bound starts a second early because the file name keeps only whole seconds.
        System.DateTime before = System.DateTime.Now.AddSeconds(-1);
        EngineLoop.SetKey(KeyCode.F10, true);
        Step();
        string file = Assert.Single(Directory.GetFiles(Path.Combine(DataPath, "Screenshots")));
        // The name is a prefix, a date and time to the second, four digits, then .png.
        Match name = Regex.Match(Path.GetFileName(file), @"^PTTR_(\d{4}-\d\d-\d\d_\d\d-\d\d-\d\d)_\d{4}\.png$");
        Assert.True(name.Success, file);
        System.DateTime taken = System.DateTime.ParseExact(name.Groups[1].Value, "yyyy-MM-dd_HH-mm-ss", null);
        Assert.InRange(taken, before, System.DateTime.Now);
        // The first four bytes of the file must match a fixed header.
        Assert.Equal(new byte[] { 137, 80, 78, 71 }, File.ReadAllBytes(file).Take(4));
    }

    [Fact]
    public void WithoutSteamTheNoticeRecursAndTheUserIsNonSteam()
    {
        CanvasGroup notice = null;
        MicroficheReadout readout = null;
        Boot(() =>
        {
            notice = Make<CanvasGroup>(c => c.alpha = 0f);
            Make<PiracyUI>(p => p.canvasGroup = notice);
            readout = Make<MicroficheReadout>(m => m.readoutText = Make<Text>(null, m.transform));
            Make<LocalisationManager>();
        });
        Load("Level");
        // The game is paused so the time scale is 0, and the notice must follow unscaled time,
        // sampled in 0.5 s frames.
        GameManager.Pause();
        var seen = new List<float>();
        foreach (float seconds in new[] { 54f, 56f, 59f, 61f, 110f, 116f })
        {
            while (Time.unscaledTime < seconds) Step(1, 0.5f);
            seen.Add(notice.alpha);
        }
        // The notice is hidden at 54 s, at 0.4 alpha at 56 and 59 s, hidden at 61 and 110 s, and
        // shown again at 116 s.
        Assert.Equal(new[] { 0f, 0.4f, 0.4f, 0f, 0f, 0.4f }, seen);
        Assert.Contains("No authorised Steam user detected.", readout.readoutText.text);
        Assert.Equal(230f, readout.screenHeight);
        Assert.False(GameManager.IsUserAuthorized() || SteamManager.Initialized);
        Assert.Equal("NonSteam", GameManager.GetUsername());
        Assert.Equal("", LocalisationManager.SystemLanguage);
    }

    [Fact]
    public void StartRecordsAnalyticsRegistersStatisticsAndPingsTheUserHarmlessly()
    {
        Boot();
        // 30 default frames advance 3 s.
        Step(30);
        Assert.Equal(SystemInfo.deviceUniqueIdentifier, Analytics.UserId);
        RecordedEvent[] events = Analytics.RecordedEvents.ToArray();
        // Two start events are sent: the first carries the category and platform label, the second
        // the fallback username.
        Assert.Equal(new[] { "GameStarted", "GameStarted" }, events.Select(e => e.name));
        Assert.Equal("Google", events[0].data["category"]);
        Assert.Equal("LinuxPlayer", events[0].data["label"]);
        Assert.Equal("NonSteam", events[1].data["PlayerName"]);
        // Each total stat gets a stored key, while no per-level keys are created.
        foreach (string stat in new[] { "Kills", "Deaths", "Throws", "LightAttacks", "StrongAttacks", "Headshots" })
        {
            Assert.True(PlayerPrefs.HasKey("Stat_Total" + stat));
            Assert.False(PlayerPrefs.HasKey("Stat_Level" + stat));
        }
        Assert.DoesNotContain(EngineLoop.Log, l => l.Contains("Statistics:"));
        // Exactly one web request is sent: the user ping carrying the fallback username and the
        // URL-encoded runtime version. No exceptions may be logged.
        WWW.Request ping = Assert.Single(WWW.Requests);
        Assert.Equal("http://services.example/paintthetownred/gifs/adduser.php?username=NonSteam&version=" + NetUtils.URLEncode(PaintTheTownRed.RuntimeVersion), ping.url);
        Assert.Empty(EngineLoop.Exceptions);
    }
}
