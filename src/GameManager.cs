/*
 * Persistent game-state controller kept alive across scene loads: it holds the pause, death, win
 * and menu flags, and every frame uses them to switch between gameplay and menu input and to lock
 * or free the cursor. On each scene load it resets those flags, the level timers and several other
 * managers. Pause and UnPause work with TimeScaleManager and the grayscale effect, and UnPause
 * refuses while a gif is being encoded, which also blocks LoadMenu. It also saves screenshots,
 * reports the player name from Steam and kills the process if quitting stalls.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Steamworks;
using System.Threading;
using System.Diagnostics;
using System.Runtime.InteropServices;
using UnityStandardAssets.ImageEffects;
using Debug = UnityEngine.Debug;
using KeyCode = UnityEngine.KeyCode;

public class GameManager : MonoBehaviour
{
    const string LevelMenu = "Menu";

    const string NonSteamName = "NonSteam";

    public static string LastGameLevel = "";

    public static GameManager Instance;

    public static bool InMenu;
    public static bool UsingRadialMenu;
    public static bool Paused;

    public static bool IsDead;
    public static bool HasWon;

    /// <summary>
    /// True once the level has ended either way; Update then keeps menu input on.
    /// </summary>
    public static bool DeadOrWon { get { return IsDead || HasWon; } }

    public static bool LoadedCorrectly;

    public Grayscale grayscale;

    bool isPlaying;

    /// <summary>
    /// Advanced only in Update outside the menu and scaled by game time, so both stand still while
    /// paused at time scale 0.
    /// </summary>
    public static float LevelTime;
    public static float LevelTimeInCombat;

    void Awake()
    {
        // sets the program to stay alive between scenes
        DontDestroyOnLoad(gameObject);
        // Helper components are added when missing, so they persist across scenes along with this
        // object.
        if (GetComponent<TimeScaleManager>() == null) { gameObject.AddComponent<TimeScaleManager>(); }
        if (GetComponent<CameraEffects>() == null) { gameObject.AddComponent<CameraEffects>(); }

        PaintTheTownRed.ReadBuildInfo();

        // Seeds from the current tick count; the cast keeps only the low 32 bits of the 64-bit
        // value.
        Random.seed = (int)System.DateTime.Now.Ticks;
        string stringWelcome = "Welcome to the log for Paint the Town Red. Hopefully you're viewing this out of curiousity and not because something went wrong." +
                "\nIf something did go wrong then please send this log to contact@gamestudio.example along with a description of the problem." +
                "\nYou can also go to the Steam Community for the game and post about your bug there. http://steamcommunity.com//app/337320/";
        Debug.Log(stringWelcome);

        // Version and hardware details are logged at startup so they head each log.
        Debug.Log(string.Format("Version: {0}\nRevision: {1}\nRelease: {2}", PaintTheTownRed.RuntimeVersion, PaintTheTownRed.RuntimeBuildID, PaintTheTownRed.EarlyAccessVersionNumber));

        Debug.Log(string.Format("CPU: {0}\nCPU Count: {1}\nOS: {2}\n", SystemInfo.processorType, SystemInfo.processorCount, SystemInfo.operatingSystem));
    }

    void OnEnable()
    {
        Instance = this;

        LoadedCorrectly = true;

        // Ensure that the frame rate is not limited when controlling the vsync count
        Application.targetFrameRate = 0;

        // Defaults to 1, meaning shown, and the handler is called once by hand so
        // ControlsHelp.ShowControlsHelp matches the stored value before any change event fires.
        SettingsManager.SetDefaultSetting("ControlsHelp", 1);
        SettingsManager.RegisterHandler("ControlsHelp", ControlsHelpSettingsChanged);

        // Need to 'initalise' settings
        ControlsHelpSettingsChanged("ControlsHelp", null, SettingsManager.GetInt("ControlsHelp"));       
    }

    void OnDisable()
    {
        Instance = null;
    }

    void OnLevelWasLoaded(int levelId)
    {
        IsDead = false;
        HasWon = false;
        // Menu state is decided by scene name alone; every other scene counts as gameplay.
        InMenu = Application.loadedLevelName == LevelMenu;

        LevelTime = 0;
        LevelTimeInCombat = 0;

        // Per-level resets for the other managers; EntityManager.NewLevel also ends combat and
        // stops spawning.
        EntityManager.NewLevel();
        CharacterManager.NewLevel();
        JALVIRIOSoundManager.NewLevel();
        StatsManager.NewLevel();

        CheatsManager.ResetToDefaults();

        SettingsUI.SettingsShowing = false;

        // An effect destroyed with the previous scene compares equal to null under Unity's object
        // equality, so a new one is looked up.
        if (grayscale == null)
        {
            grayscale = FindObjectOfType<Grayscale>();
        }
    }

    System.Collections.IEnumerator Start()
    {
        InitialiseMiscellaneous();
        
        yield break;
    }

    void InitialiseMiscellaneous()
    {
        // Starts statistics, sends startup analytics events with the username, then fires a web
        // request reporting the URL-encoded username and runtime version; the request object is
        // not kept.
        new PTTRStatistics().InitStatistics();
        JALVIRIOAnalytics.SetUserInformation();
        JALVIRIOAnalytics.LogGoogleEvent("GameStarted", Application.platform.ToString());
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("PlayerName", GetUsername());
        JALVIRIOAnalytics.LogUnityEvent("GameStarted", parameters);

        WWW addUserHit = new WWW(string.Format(@"http://services.example/paintthetownred/gifs/adduser.php?username={0}&version={1}", NetUtils.URLEncode(GameManager.GetUsername()), NetUtils.URLEncode(PaintTheTownRed.RuntimeVersion)));
    }

    void Update()
    {
        // Input mode is set again every frame: gameplay controls only while playing and unpaused,
        // menu controls in the menu and after death or a win.
        if (!InMenu)
        {
            if (!DeadOrWon)
            {
                if (!Paused)
                {
                    InputSystem.EnableGameplayControls();
                    InputSystem.DisableMenuControls();
                }
                // Pause opens only from live gameplay; while already paused the pause action does
                // nothing here.
                if (InputSystem.GetButtonDown(InputSystem.ActionPause) && (!Paused))
                {
                    Pause();
                }
            }
            else
            {
                InputSystem.DisableGameplayControls();
                InputSystem.EnableMenuControls();
            }

            LevelTime += Time.deltaTime;

            if (EntityManager.EveryoneIsAngry)
            {
                LevelTimeInCombat += Time.deltaTime;
            }
        }
        else
        {
            InputSystem.DisableGameplayControls();
            InputSystem.EnableMenuControls();
        }

        // GetKey is true on every frame the key is held, so holding F10 saves one screenshot per
        // frame.
        if (Input.GetKey(KeyCode.F10))
        {
            string path = Path.Combine(Application.persistentDataPath, "Screenshots");
            path = path.Replace(@"\", @"/");
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            System.DateTime currentTime = System.DateTime.Now;
            string month = currentTime.Month.ToString();
            if (month.Length == 1)
            {
                month = "0" + month;
            }
            string day = currentTime.Day.ToString();
            if (day.Length == 1)
            {
                day = "0" + day;
            }
            string hours = currentTime.Hour.ToString();
            if (hours.Length == 1)
            {
                hours = "0" + hours;
            }
            string minutes = currentTime.Minute.ToString();
            if (minutes.Length == 1)
            {
                minutes = "0" + minutes;
            }
            string seconds = currentTime.Second.ToString();
            if (seconds.Length == 1)
            {
                seconds = "0" + seconds;
            }
            string milliseconds = currentTime.Millisecond.ToString();
            // Fields are zero-padded so names sort by time, e.g. 9:05:03 with 42 ms gives
            // 09-05-03_0042, milliseconds taking four digits.
            while (milliseconds.Length < 4)
            {
                milliseconds = "0" + milliseconds;
            }
            string time = string.Format("{0}-{1}-{2}_{3}-{4}-{5}_{6}", currentTime.Year, month, day, hours, minutes, seconds, milliseconds);
            string fileName = Path.Combine(path, "PTTR_" + time + ".png");
            fileName = fileName.Replace(@"\", @"/");
            // Supersize 3 saves the image at three times the screen resolution.
            Application.CaptureScreenshot(fileName, 3);
        }
    }
    void LateUpdate()
    {
        SetCursorAppropriate();
    }

    public static void LoadLevel(string levelName)
    {
        // Memory cleanup runs before the load; cheats are reset here and again by
        // OnLevelWasLoaded.
        System.GC.Collect();
        Resources.UnloadUnusedAssets();
        Canvas.ForceUpdateCanvases();

        Debug.Log("Attempt to load level "+levelName);
        CheatsManager.ResetToDefaults();
        Application.LoadLevel(levelName);
    }

    public static void RestartLevel()
    {
        // Clears end-of-level state and time scale, then reloads the current scene by index;
        // OnLevelWasLoaded repeats the resets.
        Debug.Log("Attempt to restart level "+Application.loadedLevel);

        LevelTime = 0;
        LevelTimeInCombat = 0;

        IsDead = false;
        HasWon = false;

        UnPause();

        TimeScaleManager.DesiredTimeScale = 1.0f;
        Application.LoadLevel(Application.loadedLevel);
    }

    public static void LoadMenu()
    {
        // Stays in the current scene when UnPause refuses, which happens only while a gif is being
        // created.
        if (UnPause())
        {
            Application.LoadLevel(LevelMenu);

            IsDead = false;
            HasWon = false;
        }
    }

    public static void Pause()
    {
        Paused = true;

        if (Instance && Instance.grayscale) { Instance.grayscale.enabled = true; }

        EntityManager.ShowDeadText();
        TimeScaleManager.SetTimeScale(0);

        InputSystem.DisableGameplayControls();
        InputSystem.EnableMenuControls();
    }

    public static bool UnPause()
    {
        // Returning false leaves the game paused while a gif is being encoded.
        if (GifEncode.CreatingGif)
        {
            return false;
        }
        Paused = false;

        if (Instance && Instance.grayscale) { Instance.grayscale.enabled = false; }

        EntityManager.HideDeadText();

        if (EntityManager.MainPlayer && !EntityManager.MainPlayer.IsDead())
        {
            // A living player resumes at the time scale of the current mode; in the berserk and
            // smite cases input is switched back by the next Update.
            if (EntityManager.MainPlayer.raging)
            {
                TimeScaleManager.SetTimeScale(Player.BerserkTimeScale);
            }
            else if (EntityManager.MainPlayer.sniping)
            {
                TimeScaleManager.SetTimeScale(Player.SmiteTimeScale);
            }
            else
            {
                TimeScaleManager.SetTimeScale(1);

                InputSystem.EnableGameplayControls();
                InputSystem.DisableMenuControls();
            }
        }
        else
        {
            // With no player or a dead one, time resumes at normal speed but only menu controls
            // stay active.
            TimeScaleManager.SetTimeScale(1);

            InputSystem.DisableGameplayControls();
            InputSystem.EnableMenuControls();
        }

        return true;
    }

    void OnApplicationFocus(bool focusStatus)
    {
        // Losing focus forces the cursor visible; regaining it returns to state-driven visibility.
        SetCursorAppropriate(!focusStatus);
    }

    void SetCursorAppropriate(bool overrideShowCursor = false)
    {
        // Any non-gameplay state confines the cursor to the window and shows it; during play it is
        // locked unless the radial menu is open.
        bool shouldShowCursor = Paused || InMenu || IsDead || HasWon;

        if (shouldShowCursor)
        {
            Cursor.lockState = CursorLockMode.Confined;
        }
        else if (!shouldShowCursor)
        {
            if (UsingRadialMenu)
            {
                Cursor.lockState = CursorLockMode.Confined;
            }
            else
            {
                Cursor.lockState = CursorLockMode.Locked;
            }
        }

        if (overrideShowCursor)
        {
            Cursor.visible = true;
        }
        else
        {
            Cursor.visible = shouldShowCursor;
        }
    }

    public static void Quit()
    {
        // After 1.5 s the thread kills the process if Application.Quit has not ended it by then.
        Thread quitThread = new Thread(ForceQuitThread);
        quitThread.Start();

        Application.Quit();
    }

    static void ForceQuitThread()
    {
        Thread.Sleep(1500);

        Process.GetCurrentProcess().Kill();
    }

    public static string GetUsername()
    {
        // Falls back to a fixed placeholder name when Steam is not initialized.
        string playerName = NonSteamName;

        if (SteamManager.Initialized)
        {
            playerName = SteamFriends.GetPersonaName();
        }

        return playerName;
    }

    public static bool IsUserAuthorized()
    {
        return SteamManager.Initialized;
    }

    public void ControlsHelpSettingsChanged(string settingName, object oldValue, object newValue)
    {
        // newValue must be a boxed int, or the cast throws.
        ControlsHelp.ShowControlsHelp = (int)newValue == 1;
    }

    public static void OpenURL(string url)
    {
        // Null or empty URLs are ignored; with Steam running the page opens in its overlay,
        // otherwise the OS shell opens it.
        if(!string.IsNullOrEmpty(url))
        {
            if (SteamManager.Initialized)
            {
                SteamFriends.ActivateGameOverlayToWebPage(url);
            }
            else
            {
				Process process = new Process();
				process.StartInfo.UseShellExecute = true;			
				process.StartInfo.FileName = url;
				process.Start();
            }
        }
    }
}
