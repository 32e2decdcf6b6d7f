// The start: plays the engine's part for the first scene. It builds in code what the splash scene
// holds, then runs frames until the splash has loaded the menu, printing the log as it goes.
using Rewired;
using UnityEngine;
using UnityEngine.UI;

static class Program
{
    const int MapDefault = InputSystem.MapDefault, MapMenu = InputSystem.MapMenu, MapGlobal = InputSystem.MapGlobal;

    static void Main()
    {
        EngineLoop.Reset();
        EngineLoop.ThrowExceptions = false;
        EngineLoop.AddScene("Splash", BuildSplash);
        EngineLoop.AddScene("Menu", null);
        EngineLoop.StartScene("Splash");

        // The loop runs at most 600 steps of 1/60 s, so the splash gets ten simulated seconds to
        // load the menu; it stops on the first frame after the loaded level's name becomes "Menu".
        for (int frame = 0; frame < 60 * 10 && Application.loadedLevelName != "Menu"; frame++)
            EngineLoop.Step(1f / 60f);

        // Time.time is printed with two decimals, such as "3.50 s", and comes from the steps taken
        // above.
        System.Console.WriteLine("Loaded level: " + Application.loadedLevelName + " after " + Time.time.ToString("0.00") + " s");
    }

    /// <summary>The splash scene: the persistent managers, and the splash with its fade image and version texts.</summary>
    static void BuildSplash()
    {
        AddDefaultMaps();
        new GameObject("GameManager", typeof(GameManager));
        new GameObject("InputSystem", typeof(InputSystem));
        new GameObject("GraphicsManager", typeof(GraphicsManager));

        // The splash is parented under a Canvas so its Image and Text children sit inside a
        // canvas, as UI elements do in a built scene.
        var canvas = new GameObject("Canvas", typeof(Canvas));
        var splash = new GameObject("Splash");
        // The splash stays inactive while its SplashLoad and the fields it reads are set up, so
        // its Awake and OnEnable only run on reactivation, after fadeImage and both texts are
        // already assigned.
        splash.SetActive(false);
        splash.transform.SetParent(canvas.transform);
        SplashLoad load = splash.AddComponent<SplashLoad>();
        load.fadeImage = Child<Image>(splash, "Fade");
        load.earlyAccessVersionText = Child<Text>(splash, "EarlyAccessVersion");
        load.buildInfoText = Child<Text>(splash, "BuildInfo");
        splash.SetActive(true);
    }

    /// <summary>
    /// Makes a named child of parent and returns the new T on it; the splash's fields are wired
    /// straight to these components.
    /// </summary>
    static T Child<T>(GameObject parent, string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        return go.AddComponent<T>();
    }

    /// <summary>A keyboard and mouse binding for each action InputSystem declares, named after its key.</summary>
    static void AddDefaultMaps()
    {
        var maps = ReInput.players.GetPlayer(0).controllers.maps;
        // Each axis gets one key on its positive pole and one on its negative pole; for example, W
        // pushes MoveForward up and S pulls it down.
        maps.AddDefaultMap(new ControllerMap(ControllerType.Keyboard, MapDefault, false,
            Key(InputSystem.ActionMoveForward, KeyCode.W), Key(InputSystem.ActionMoveForward, KeyCode.S, Pole.Negative),
            Key(InputSystem.ActionStrafe, KeyCode.D), Key(InputSystem.ActionStrafe, KeyCode.A, Pole.Negative),
            Key(InputSystem.ActionPickUp, KeyCode.E), Key(InputSystem.ActionDrop, KeyCode.Q),
            Key(InputSystem.ActionThrow, KeyCode.R), Key(InputSystem.ActionKick, KeyCode.F),
            Key(InputSystem.ActionRun, KeyCode.LeftShift), Key(InputSystem.ActionJump, KeyCode.Space),
            Key(InputSystem.ActionCrouch, KeyCode.LeftControl), Key(InputSystem.ActionPower, KeyCode.Tab),
            Key(InputSystem.Key.ShowCloseWeapons, KeyCode.Z)));
        // Look and Power share the same mouse elements, X as element 0 and Y as element 1, so both
        // read the same mouse movement.
        maps.AddDefaultMap(new ControllerMap(ControllerType.Mouse, MapDefault, false,
            Key(InputSystem.ActionAttack, KeyCode.Mouse0), Key(InputSystem.ActionBlock, KeyCode.Mouse1),
            new ActionElementMap(InputSystem.ActionLookLeftRight, "Mouse X", ControllerElementType.Axis, 0),
            new ActionElementMap(InputSystem.ActionLookUpDown, "Mouse Y", ControllerElementType.Axis, 1),
            new ActionElementMap(InputSystem.ActionPowerHorizontal, "Mouse X", ControllerElementType.Axis, 0),
            new ActionElementMap(InputSystem.ActionPowerVertical, "Mouse Y", ControllerElementType.Axis, 1)));
        maps.AddDefaultMap(new ControllerMap(ControllerType.Keyboard, MapMenu, true,
            Key(InputSystem.ActionUIHorizontal, KeyCode.RightArrow), Key(InputSystem.ActionUIHorizontal, KeyCode.LeftArrow, Pole.Negative),
            Key(InputSystem.ActionUIVertical, KeyCode.UpArrow), Key(InputSystem.ActionUIVertical, KeyCode.DownArrow, Pole.Negative)));
        maps.AddDefaultMap(new ControllerMap(ControllerType.Keyboard, MapGlobal, true, Key(InputSystem.ActionPause, KeyCode.Escape)));
    }

    /// <summary>
    /// The element is named after the key's enum name, so KeyCode.LeftShift gives "LeftShift"; with
    /// no pole given, the key drives its action positive.
    /// </summary>
    static ActionElementMap Key(int action, KeyCode key, Pole pole = Pole.Positive)
    {
        return new ActionElementMap(action, key.ToString(), key, pole);
    }
}
