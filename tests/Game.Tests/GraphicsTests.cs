using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Rewired;
using Rewired.UI.ControlMapper;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Xunit;

public class GraphicsTests : GameTest
{
    const float Dt = 1f / 60f;
    const short Shadows = GraphicsManager.Shadows, VSync = GraphicsManager.VSync, Blur = GraphicsManager.MotionBlur;

    /// <summary>
    /// Clears every static the graphics code keeps, so options, callbacks, singletons and optimiser
    /// state left by another test cannot leak in.
    /// </summary>
    static GraphicsManager NewGraphicsManager()
    {
        GraphicsManager.GraphicsOptions.Clear();
        SetStatic(typeof(GraphicsManager), "ResolutionChangedCallback", null);
        SetStatic(typeof(AdvancedLightRenderer), "_instance", null);
        SetStatic(typeof(ControlMapperHelper), "controlMapperInstance", null);
        DynamicOptimiser.OptimisationLevel = 0;
        DynamicOptimiser.IgnoreFrame = false;
        return Make<GraphicsManager>();
    }

    /// <summary>
    /// Holds the key for exactly one step, and the key is read during that step.
    /// </summary>
    static void Key(KeyCode key)
    {
        EngineLoop.SetKey(key, true);
        EngineLoop.Step(Dt);
        EngineLoop.SetKey(key, false);
    }

    /// <summary>
    /// Calls the method tagged with this context menu item. Single throws if no method, or more
    /// than one, carries it.
    /// </summary>
    static void ContextMenu(Component c, string item)
    {
        c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .Single(m => m.GetCustomAttributes<ContextMenu>().Any(a => a.menuItem == item)).Invoke(c, null);
    }

    [Fact]
    public void OptionsLoadApplyAndSaveAndResolutionChangesNotifyTwoFramesLater()
    {
        // Saved before the manager exists, so it reads them when it is made.
        SettingsManager.SaveSetting("GFX-55", 2);
        SettingsManager.SaveSetting("GFX-58", 1);
        NewGraphicsManager();
        Assert.Equal(0, QualitySettings.vSyncCount);
        Assert.Equal(1, QualitySettings.masterTextureLimit);
        Assert.True(AdvancedLightRenderer.NoShadows);
        Assert.Equal(2, GraphicsManager.GetGraphicsOptionQuality(Blur));

        GraphicsManager.SetGraphicsOptionQuality(Shadows, 1);
        // A level of 5 still ends as a vSyncCount of 2.
        GraphicsManager.SetGraphicsOptionQuality(VSync, 5);
        Assert.False(AdvancedLightRenderer.NoShadows);
        Assert.Equal(2, AdvancedLightRenderer.DownscaleShadows);
        Assert.True(Shader.IsKeywordEnabled("ADVANCEDLIGHT_SHADOWS_SOFT_ON"));
        Assert.Equal(2, QualitySettings.vSyncCount);

        EngineLoop.Run(0.1f);
        var calls = new List<string>();
        GraphicsManager.RegisterResolutionChangedCallback((w, h) => calls.Add("a" + w + "x" + h));
        GraphicsManager.RegisterResolutionChangedCallback((w, h) => calls.Add("b" + w));
        Assert.True(GraphicsManager.SetResolution(1280, 720, false));
        // Asking for the size already set reports no change.
        Assert.False(GraphicsManager.SetResolution(1280, 720, false));
        Assert.Equal((1280, 720, false), (Screen.width, Screen.height, Screen.fullScreen));
        // Callbacks must not fire on the first two steps after the change. Both fire on the third,
        // in registration order.
        EngineLoop.Step(Dt);
        EngineLoop.Step(Dt);
        Assert.Empty(calls);
        EngineLoop.Step(Dt);
        Assert.Equal(new[] { "a1280x720", "b1280" }, calls);
        // A fullscreen switch notifies both callbacks as well, taking the count from 2 to 4.
        GraphicsManager.SetFullScreen(true);
        Assert.True(Screen.fullScreen);
        EngineLoop.Run(0.1f);
        Assert.Equal(4, calls.Count);

        // A fresh manager after a reset reads back the shadow and vsync levels saved above.
        EngineLoop.Reset();
        NewGraphicsManager();
        Assert.Equal(1, GraphicsManager.GetGraphicsOptionQuality(Shadows));
        Assert.Equal(2, QualitySettings.vSyncCount);
    }

    static Button Arrow(Transform parent)
    {
        Button b = Make<Button>(null, parent);
        b.gameObject.AddComponent<CanvasGroup>();
        return b;
    }

    /// <summary>
    /// For shadows the quality number runs opposite to the names, so OFF is 2, LOW is 1 and HIGH is
    /// 0. Other options map name index i straight to quality i.
    /// </summary>
    static GraphicsOptionsMenu.GraphicsMenuOption Option(short id, params string[] names)
    {
        return new GraphicsOptionsMenu.GraphicsMenuOption { graphicsOption = id, qualityLevelName = names,
            qualityLevels = id == Shadows ? new[] { 2, 1, 0 } : Enumerable.Range(0, names.Length).ToArray() };
    }

    static Resolution Mode(int width, int height)
    {
        return new Resolution { width = width, height = height, refreshRate = 60 };
    }

    [Fact]
    public void OptionsPanelStagesChangesStepsPresetsAndTakesInput()
    {
        NewGraphicsManager();
        // This is static, so a frame number left by an earlier test is cleared first.
        SetStatic(typeof(GraphicsMenuButtonResolution), "ChangedOnFrame", -1);
        Make<EventSystem>();
        // Maps the right arrow to UI horizontal in the menu map, so Key(RightArrow) reaches the
        // selected row.
        ReInput.players.GetPlayer(0).controllers.maps.AddDefaultMap(new ControllerMap(ControllerType.Keyboard, InputSystem.MapMenu, true,
            new ActionElementMap(InputSystem.ActionUIHorizontal, "Right", KeyCode.RightArrow)));
        Make<InputSystem>();
        Transform panel = new GameObject("Panel").transform;
        // Rows are built under the template's parent and stacked 50 below each other from y = 100.
        // Row 3 ends at -50.
        GraphicsMenuButton template = Make<GraphicsMenuButton>(b =>
        {
            b.transform.localPosition = new Vector3(0f, 100f, 0f);
            b.buttonText = Make<Text>(null, b.transform);
            b.buttonLeft = Arrow(b.transform);
            b.buttonRight = Arrow(b.transform);
            b.buttonLeft.onClick.AddListener(b.DecrementOption);
            b.buttonRight.onClick.AddListener(b.IncrementOption);
        }, panel);
        GraphicsOptionsMenu menu = Make<GraphicsOptionsMenu>(m =>
        {
            m.templateButton = template.gameObject;
            // The two id -1 rows show resolution and screen mode. Presets give them -1 and never
            // change them.
            m.graphicsOptions = new[] { Option(-1), Option(-1), Option(Shadows, "OFF", "LOW", "HIGH"), Option(VSync, "OFF", "ON") };
            m.presets = new[]
            {
                new GraphicsOptionsMenu.GraphicsMenuPreset { name = "LOW", optionQualities = new[] { -1, -1, 0, 1 } },
                new GraphicsOptionsMenu.GraphicsMenuPreset { name = "HIGH", optionQualities = new[] { -1, -1, 2, 0 } },
            };
            m.closeButton = new GameObject("Close");
            m.applyButton = new GameObject("Apply");
            m.cancelButton = new GameObject("Cancel");
            m.applyButton.SetActive(false);
            m.cancelButton.SetActive(false);
            m.presetButtonObject = new GameObject("Preset");
            m.presetButtonText = Make<Text>();
            m.presetLeftButton = Arrow(null);
            m.presetRightButton = Arrow(null);
        });
        // One step so the menu builds its rows.
        EngineLoop.Step(Dt);
        GraphicsMenuButton[] rows = GetField<GraphicsMenuButton[]>(menu, "graphicsMenuButtons");
        Assert.Equal(rows, panel.GetComponentsInChildren<GraphicsMenuButton>());
        Assert.Equal(new[] { "1920x1080 16:9", "FULLSCREEN", "HIGH", "OFF" }, rows.Select(r => r.buttonText.text));
        Assert.Equal(100f - 50f * 3, rows[3].transform.localPosition.y);
        // The current settings (shadows 0, vsync 0) match the HIGH preset, so that preset is shown
        // rather than CUSTOM.
        Assert.Equal("PRESET: HIGH", menu.presetButtonText.text);

        // Changes are only staged. The label and preset text change and Apply replaces Close, but
        // GraphicsManager keeps quality 0 until ApplyChanges.
        rows[2].buttonLeft.onClick.Invoke();
        Assert.Equal("LOW", rows[2].buttonText.text);
        Assert.True(menu.applyButton.activeSelf && !menu.closeButton.activeSelf);
        Assert.Equal("PRESET: CUSTOM", menu.presetButtonText.text);
        menu.CancelChanges();
        Assert.Equal("HIGH", rows[2].buttonText.text);
        Assert.Equal(0, GraphicsManager.GetGraphicsOptionQuality(Shadows));

        // Preset values index the names, not the quality levels: LOW's 0 for shadows shows "OFF",
        // which is quality 2, and HIGH's 2 shows "HIGH", which is quality 0.
        menu.DecrementPreset();
        Assert.Equal(new[] { "OFF", "ON" }, rows.Skip(2).Select(r => r.buttonText.text));
        Assert.False(menu.presetLeftButton.interactable);
        InputSystem.SelectUIObject(rows[2].gameObject);
        Key(KeyCode.RightArrow);
        Assert.Equal("LOW", rows[2].buttonText.text);
        // Resolution and screen mode are staged too. The screen and the optimiser stay as they
        // were until ApplyChanges.
        rows[0].buttonLeft.onClick.Invoke();
        rows[1].buttonLeft.onClick.Invoke();
        Assert.Equal((1920, 1080, true), (Screen.width, Screen.height, Screen.fullScreen));
        Assert.Equal(0, GraphicsManager.GetGraphicsOptionQuality(Shadows));
        Assert.True(GraphicsManager.UseDynamicOptimiser);

        // Applying writes quality, vsync, the saved setting and one step down in resolution
        // (1600x900 windowed), and turns the dynamic optimiser off.
        menu.ApplyChanges();
        Assert.Equal(1, GraphicsManager.GetGraphicsOptionQuality(Shadows));
        Assert.Equal(1, QualitySettings.vSyncCount);
        Assert.Equal(1, SettingsManager.GetInt("GFX-55"));
        Assert.Equal((1600, 900, false), (Screen.width, Screen.height, Screen.fullScreen));
        Assert.False(GraphicsManager.UseDynamicOptimiser);
        Assert.True(menu.closeButton.activeSelf && !menu.applyButton.activeSelf);

        // Shadows change outside the menu and the mode list gains a duplicate. Re-enabling
        // refreshes the existing rows from current state and lists 1600x900 once.
        GraphicsManager.SetGraphicsOptionQuality(Shadows, 2);
        EngineLoop.SetResolutions(Mode(1280, 720), Mode(1600, 900), Mode(1600, 900));
        menu.gameObject.SetActive(false);
        menu.gameObject.SetActive(true);
        EngineLoop.Step(Dt);
        Assert.Equal(rows, panel.GetComponentsInChildren<GraphicsMenuButton>());
        Assert.Equal(new[] { "1600x900 16:9", "WINDOWED", "OFF", "ON" }, rows.Select(r => r.buttonText.text));
        Assert.Equal(new[] { "1280x720 16:9", "1600x900 16:9" }, rows[0].graphicsMenuOption.qualityLevelName);
        EngineLoop.SetResolutions(Mode(1600, 900));
        menu.gameObject.SetActive(false);
        menu.gameObject.SetActive(true);
        rows[1].buttonRight.onClick.Invoke();
        menu.ApplyChanges();
        Assert.Equal((1600, 900, true), (Screen.width, Screen.height, Screen.fullScreen));

        DynamicOptimiser.OptimisationLevel = 3;
        var tick = Make<GraphicsMenuButtonDynamicOptimsation>(t => t.tickImage = Make<Image>());
        Assert.False(tick.tickImage.enabled);
        // Turning the optimiser on resets its level to 0 and saves both flags.
        tick.ButtonPressed();
        Assert.True(tick.tickImage.enabled && GraphicsManager.UseDynamicOptimiser);
        Assert.Equal(0, DynamicOptimiser.OptimisationLevel);
        Assert.True(SettingsManager.GetBool("DynamicOptimiser"));
        Assert.False(SettingsManager.GetBool("DynamicOptimiserFirstTime"));
    }

    [Fact]
    public void DynamicOptimiserLowersQualityOnSlowFramesButNotOnAnIgnoredOne()
    {
        NewGraphicsManager();
        // Two seconds of 0.25 s frames are not yet enough to raise the level.
        EngineLoop.Run(2f, 0.25f);
        // Set before these steps, the 5 s frame included. The level must still be 0 after them.
        DynamicOptimiser.IgnoreFrame = true;
        EngineLoop.Step(0.25f);
        EngineLoop.Step(5f);
        Assert.Equal(0, DynamicOptimiser.OptimisationLevel);
        EngineLoop.Run(0.75f, 0.25f);
        Assert.Equal(1, DynamicOptimiser.OptimisationLevel);
        // Level 1 drops motion blur to 0. Level 3 reaches dynamic reflections.
        Assert.Equal(0, GraphicsManager.GetGraphicsOptionQuality(Blur));

        GraphicsManager.SetGraphicsOptionQuality(GraphicsManager.AntiAliasing, 0);
        EngineLoop.Run(3f, 0.25f);
        Assert.Equal(3, DynamicOptimiser.OptimisationLevel);
        Assert.Equal(0, GraphicsManager.GetGraphicsOptionQuality(GraphicsManager.DynamicReflections));

        // With the optimiser off the level stays where it is however slow the frames get.
        GraphicsManager.UseDynamicOptimiser = false;
        EngineLoop.Run(5f, 0.25f);
        Assert.Equal(3, DynamicOptimiser.OptimisationLevel);
    }

    static List<CommandBuffer.Command> Draws(Camera cam)
    {
        return cam.GetCommandBuffers(CameraEvent.AfterLighting).Single().Commands;
    }

    [Fact]
    public void AdvancedLightsDrawPerCameraWithShadowMapsAndCulling()
    {
        NewGraphicsManager();
        // These camera lists are static, so cameras from earlier tests are dropped before counting
        // command buffers.
        foreach (string list in new[] { "m_Cameras", "m_CameraData" })
            ((IList)typeof(AdvancedLightRenderer).GetField(list, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
        var sphere = new Mesh();
        AdvancedLightRenderer renderer = Make<AdvancedLightRenderer>(r =>
        {
            r.m_LightShader = Shader.Find("Hidden/AdvancedLight");
            r.m_SpotlightShader = Shader.Find("Hidden/AdvancedSpotlight");
            r.m_SphereMesh = sphere;
        });
        Camera ahead = Make<AdvancedLightCamera>().GetComponent<Camera>();
        Camera behind = Make<AdvancedLightCamera>(c =>
        {
            c.transform.position = new Vector3(0f, 0f, -20f);
            c.transform.rotation = Quaternion.LookRotation(Vector3.back);
        }).GetComponent<Camera>();
        AdvancedLight lit = Make<AdvancedLight>(l =>
        {
            l.transform.position = new Vector3(0f, 0f, 20f);
            l.m_Color = new Color(1f, 0.5f, 0f);
            l.m_Range = 5f;
            l.lightProbeContribution = 2f;
        });
        AdvancedLight other = Make<AdvancedLight>(l => l.transform.position = new Vector3(0f, 0f, -40f));
        // Lights register on enable, in the order they were made.
        Assert.Equal(new[] { lit, other }, renderer.m_Lights);
        EngineLoop.Run(0.1f);

        List<CommandBuffer.Command> commands = Draws(ahead);
        CommandBuffer.Command draw = commands.First(c => c.Name == "DrawMesh");
        // The sphere is scaled to 10, twice the range of 5, and placed at the light with no
        // rotation.
        Assert.Equal(new object[] { sphere, Matrix4x4.TRS(lit.transform.position, Quaternion.identity, Vector3.one * 10f) }, draw.Arguments.Take(2));
        Assert.Equal(0, draw.Arguments[4]);
        Assert.Contains(commands, c => c.Name == "SetGlobalVector" && c.Arguments[1].Equals(new Vector4(0.2f, 0.5f, 0.04f, 0f)));
        Assert.Contains(commands, c => c.Name == "SetGlobalColor" && c.Arguments[1].Equals(lit.colorLinear));
        Assert.Contains(commands, c => c.Name == "SetGlobalTexture" && c.Arguments[1].Equals(new RenderTargetIdentifier(lit.shadowRT)));
        // Shadow quality 0 gives a 512 cube map, quality 1 gives 256, and quality 2 releases it.
        Assert.Equal(512, lit.shadowRT.width);
        Assert.True(lit.shadowRT.isCubemap);
        // Column 3 is the translation, so behind's last sphere sits at other's position.
        Assert.Equal(new Vector4(0f, 0f, -40f, 1f), Draws(behind).Where(c => c.Name == "DrawMesh").Last().Arguments.OfType<Matrix4x4>().Single().GetColumn(3));

        Light probe = lit.GetComponents<Light>().Single();
        // The probe light takes bounceIntensity from lightProbeContribution and has culling mask
        // 0, so it lights nothing directly. A contribution of 0 gives no probe light.
        Assert.Equal((2f, 0, 0f), (probe.bounceIntensity, probe.cullingMask, probe.color.a));
        Assert.Empty(other.GetComponents<Light>());
        // Changed while disabled, the new contribution is picked up on re-enable.
        other.lightProbeContribution = 3f;
        other.enabled = false;
        Assert.DoesNotContain(other, renderer.m_Lights);
        other.enabled = true;
        Assert.Equal(3f, other.GetComponents<Light>().Single().bounceIntensity);
        other.lightProbeContribution = 0f;
        other.SetupProbeLight(true);
        Assert.Empty(other.GetComponents<Light>());

        GraphicsManager.SetGraphicsOptionQuality(Shadows, 1);
        EngineLoop.Run(0.1f);
        Assert.Equal(256, lit.shadowRT.width);
        RenderTexture map = lit.shadowRT;
        GraphicsManager.SetGraphicsOptionQuality(Shadows, 2);
        EngineLoop.Run(0.1f);
        Assert.True(map == null && lit.shadowRT == null);
        Assert.DoesNotContain(Draws(ahead), c => c.Name == "SetGlobalTexture" || (c.Name == "DrawMesh" && c.Arguments[4].Equals(0)));

        // Each camera draws both lights.
        Assert.Equal(2, Draws(ahead).Count(c => c.Name == "DrawMesh"));
        ahead.GetComponent<AdvancedLightCamera>().CullingGroupStateChanged(default(CullingGroupEvent));
        EngineLoop.Run(0.1f);
        Assert.True(lit.Culled);
        // The event came from ahead; behind's own group still sees lit, so it still draws it.
        Assert.Equal(2, Draws(behind).Count(c => c.Name == "DrawMesh"));

        // Re-enabling the renderer rebuilds the buffers, and disabling it removes them from the
        // cameras.
        renderer.enabled = false;
        renderer.enabled = true;
        EngineLoop.Run(0.1f);
        Assert.Equal(2, Draws(ahead).Count(c => c.Name == "DrawMesh"));
        renderer.enabled = false;
        Assert.Empty(ahead.GetCommandBuffers(CameraEvent.AfterLighting));
        renderer.enabled = true;

        // Culling switched on after the camera was made must not drop either light.
        AdvancedLightCamera late = Make<AdvancedLightCamera>(c => c.cullLights = false);
        late.cullLights = true;
        EngineLoop.Run(0.1f);
        Assert.Equal(2, Draws(late.GetComponent<Camera>()).Count(c => c.Name == "DrawMesh"));
    }

    static MeshRenderer Box(Vector3 position, int layer)
    {
        MeshRenderer r = Make<MeshRenderer>(b =>
        {
            b.transform.position = position;
            b.gameObject.layer = layer;
            b.gameObject.AddComponent<BoxCollider>();
            b.gameObject.AddComponent<MeshFilter>().sharedMesh = new Mesh();
        });
        return r;
    }

    [Fact]
    public void LightToolsSetUpLightsAndProbesFromTheirContextMenus()
    {
        NewGraphicsManager();
        Light plain = Make<Light>();
        AdvancedLight near = Make<AdvancedLight>(l => l.m_Range = 10f);
        AdvancedLight far = Make<AdvancedLight>(l => l.transform.position = new Vector3(100f, 0f, 0f));
        MeshRenderer right = Box(new Vector3(4f, 0f, 0f), 0), back = Box(new Vector3(0f, 0f, -5f), 0);
        Box(new Vector3(0f, 6f, 0f), 1);
        SetupLights setup = Make<SetupLights>(s =>
        {
            s.setDynamicUpdateFrequency = s.setLightProbeContribution = s.setShadowBias = true;
            s.drawSpecificObjectLayerMask = 1;
        });
        EngineLoop.Run(0.1f);

        // Run twice to show setup can be repeated: renderers are listed once and there is still a
        // single probe light.
        ContextMenu(setup, "Do Setup");
        ContextMenu(setup, "Do Setup");
        // -1 ^ 16 clears bit 4 only, so the plain light keeps every layer except layer 4.
        Assert.Equal(-1 ^ 16, plain.cullingMask);
        // Near has range 10, so it reaches the boxes at x = 4 and z = -5. The box at y = 6 is on
        // layer 1 and falls outside drawSpecificObjectLayerMask 1.
        Assert.Equal(AdvancedLight.ShadowCubemapFace.PositiveX | AdvancedLight.ShadowCubemapFace.NegativeZ, near.dynamicMapFaces);
        Assert.Equal(new Renderer[] { right, back }, near.drawSpecificRenderers);
        Assert.True(near.useDynamicShadowMap && near.shadowRT != null);
        Assert.Equal((0.02f, 0.054f), (near.dynamicShadowUpdateFrequency, near.shadowBias));
        Assert.Equal(1f, near.GetComponents<Light>().Single().bounceIntensity);
        Assert.False(far.useDynamicShadowMap);
        Assert.Equal(AdvancedLight.ShadowCubemapFace.None, far.dynamicMapFaces);

        // Only the faces that see a listed renderer are rendered.
        Graphics.Commands.Clear();
        EngineLoop.Run(0.1f);
        Assert.Equal(new object[] { CubemapFace.PositiveX, CubemapFace.NegativeZ },
            Graphics.Commands.Where(c => c.Name == "SetRenderTarget").Select(c => c.Arguments[2]).Distinct());
        List<CommandBuffer.Command> meshes = Graphics.Commands.Where(c => c.Name == "DrawMesh" && c.Arguments[0] == right.GetComponent<MeshFilter>().sharedMesh).ToList();
        Assert.NotEmpty(meshes);
        Assert.All(meshes, c => Assert.NotNull(c.Arguments[2]));

        // Re-enabling the light renders all 6 faces again.
        near.enabled = false;
        EngineLoop.Run(0.1f);
        near.enabled = true;
        Graphics.Commands.Clear();
        EngineLoop.Run(2.5f);
        Assert.Equal(6, Graphics.Commands.Where(c => c.Name == "SetRenderTarget").Select(c => c.Arguments[2]).Distinct().Count());
        // Moving a renderer re-renders the face it lies in.
        right.transform.position = new Vector3(4f, 0.5f, 0f);
        Graphics.Commands.Clear();
        EngineLoop.Run(0.1f);
        Assert.Contains(Graphics.Commands, c => c.Name == "SetRenderTarget" && c.Arguments[2].Equals(CubemapFace.PositiveX));

        near.cycleDynamicFaceRendering = true;
        near.dynamicMapFaces = AdvancedLight.ShadowCubemapFace.None;
        EngineLoop.Run(0.1f);
        near.dynamicMapFaces = AdvancedLight.ShadowCubemapFace.NegativeZ;
        back.transform.position = new Vector3(0f, 0.5f, -5f);
        Graphics.Commands.Clear();
        // Run elsewhere, so that a hung face cycle fails the test instead of stopping the run.
        Assert.True(System.Threading.Tasks.Task.Run(() => EngineLoop.Run(0.1f)).Wait(10000));
        Assert.Contains(Graphics.Commands, c => c.Name == "SetRenderTarget" && c.Arguments[2].Equals(CubemapFace.NegativeZ));

        // This is static, so the new octree sets itself up again.
        SetStatic(typeof(Octree), "HasSetup", false);
        Make<Octree>(o => { o.transform.position = new Vector3(10f, 0f, 20f); o.numZonesX = 2; o.numZonesY = 1; o.numZonesZ = 1; });
        GenerateLightProbes generator = Make<GenerateLightProbes>();
        ContextMenu(generator, "Create Probes");
        Vector3[] positions = generator.GetComponent<LightProbeGroup>().probePositions;
        // Two 1x1x1 zones give 5 x 3 x 3 = 45 probes. The last one is at (26, 4, 28).
        Assert.Equal(5 * 3 * 3, positions.Length);
        Assert.Equal(new Vector3(26f, 4f, 28f), positions.Last());
        LightmapSettings.lightProbes = new LightProbes(positions);
        RenderSettings.ambientLight = new Color(0.1f, 0.2f, 0.3f);
        ContextMenu(generator, "Add Ambient Light");
        SphericalHarmonicsL2 baked = LightmapSettings.lightProbes.bakedProbes[44];
        // Ambient light goes into the constant band only, so coefficient [0, 1] stays 0.
        Assert.Equal((0.1f, 0.2f, 0.3f, 0f), (baked[0, 0], baked[1, 0], baked[2, 0], baked[0, 1]));
    }

    [Fact]
    public void DynamicShadowRendererKeepsOneTriggerPerFaceWhenItsLightIsReactivated()
    {
        NewGraphicsManager();
        // This is static. It is set back at the end so later tests see it off.
        AdvancedLight.QualityAllowDynamicRenderersShadows = true;
        AdvancedLightDynamicRenderer dynamic = Make<AdvancedLightDynamicRenderer>();
        EngineLoop.Run(0.1f);
        dynamic.gameObject.SetActive(false);
        dynamic.gameObject.SetActive(true);
        // Reactivation must not add a second collider or rigidbody to a trigger, nor a seventh
        // trigger.
        Assert.All(dynamic.GetComponentsInChildren<AdvancedLightDynamicTrigger>(), t => Assert.Equal((1, 1), (t.GetComponents<MeshCollider>().Length, t.GetComponents<Rigidbody>().Length)));
        EngineLoop.Run(0.1f);
        Assert.Equal(6, dynamic.GetComponentsInChildren<AdvancedLightDynamicTrigger>().Length);
        AdvancedLight.QualityAllowDynamicRenderersShadows = false;
    }

    [Fact]
    public void ColourGradingFollowsTheLevelAndMotionBlurTheOption()
    {
        NewGraphicsManager();
        AmplifyMotionEffect blur = Make<MotionBlurSettings>(m => m.gameObject.AddComponent<AmplifyMotionEffect>()).GetComponent<AmplifyMotionEffect>();
        // Blur quality 0 gives a motion scale of 3, and quality 1 gives 1.
        Assert.Equal(3f, blur.MotionScale);
        GraphicsManager.SetGraphicsOptionQuality(Blur, 1);
        Assert.Equal(1f, blur.MotionScale);
        GraphicsManager.SetGraphicsOptionQuality(Blur, 0);
        Assert.Equal(3f, blur.MotionScale);
        MotionBlurSettings settings = blur.GetComponent<MotionBlurSettings>();
        // Toggled before being destroyed, so whatever re-enabling registers must also go. After
        // that the option no longer touches the effect.
        settings.enabled = false;
        settings.enabled = true;
        UnityEngine.Object.DestroyImmediate(settings);
        GraphicsManager.SetGraphicsOptionQuality(Blur, 1);
        Assert.Equal(3f, blur.MotionScale);

        Texture2D own = new Texture2D(2, 2), street = new Texture2D(2, 2) { name = "Street" }, bar = new Texture2D(2, 2) { name = "Bar" };
        AmplifyColorEffect grading = null;
        Action build = () => grading = Make<OverrideAmplifyColorLUT>(o =>
        {
            o.gameObject.AddComponent<AmplifyColorEffect>().LutTexture = own;
            o.lutTextures = new[] { street, bar };
        }).GetComponent<AmplifyColorEffect>();
        EngineLoop.AddScene("Bar", build);
        EngineLoop.AddScene("Menu", build);
        EngineLoop.StartScene("Bar");
        // The level named "Bar" picks the texture named "Bar". A level with no match keeps the
        // effect's own LUT.
        Assert.Same(bar, grading.LutTexture);
        Application.LoadLevel("Menu");
        EngineLoop.Step(Dt);
        Assert.Same(own, grading.LutTexture);
    }

    [Fact]
    public void ControlMapperOpensClosesAndResolutionDebugKeysResetCanvases()
    {
        NewGraphicsManager();
        var prefab = new GameObject("ControlMapper", typeof(ControlMapper));
        Make<ControlMapperHelper>(h => h.controlMapperPrefab = prefab);
        EngineLoop.Run(0.1f);
        ControlMapperHelper.ShowControlMapper();
        EngineLoop.Step(Dt);
        Assert.True(ControlMapperHelper.IsControlMapperOpen());
        // The shown mapper is a copy; the prefab itself stays.
        ControlMapper shown = UnityEngine.Object.FindObjectsOfType<ControlMapper>().Single(m => m.gameObject != prefab);
        shown.Close();
        EngineLoop.Step(Dt);
        Assert.False(ControlMapperHelper.IsControlMapperOpen());
        Assert.True(shown == null);

        ControlMapperHelper.ShowControlMapper();
        var canvas = new GameObject("Canvas", typeof(Canvas), typeof(CanvasScalerExt), typeof(GraphicRaycaster));
        Canvas oldCanvas = canvas.GetComponent<Canvas>();
        Make<ResolutionTests>();
        // Debug key 1 sets 800x600 windowed. The open mapper closes, and the canvas is rebuilt
        // with a new Canvas and the same raycaster.
        Key(KeyCode.Alpha1);
        Assert.Equal((800, 600, false), (Screen.width, Screen.height, Screen.fullScreen));
        EngineLoop.Run(0.2f);
        Assert.False(ControlMapperHelper.IsControlMapperOpen());
        CanvasScalerExt scaler = canvas.GetComponent<CanvasScalerExt>();
        Assert.True(oldCanvas == null && canvas.GetComponent<Canvas>().enabled && canvas.GetComponent<GraphicRaycaster>() != null);
        Assert.Equal((new Vector2(1920f, 1080f), 1f), (scaler.referenceResolution, scaler.matchWidthOrHeight));

        Key(KeyCode.T);
        Assert.False(canvas.GetComponent<Canvas>().enabled || scaler.enabled);
        Key(KeyCode.Y);
        Assert.True(canvas.GetComponent<Canvas>().enabled && scaler.enabled);
        // Key 6 is split over two frames: width, windowed and AA 2 first, then height, fullscreen
        // and AA 0.
        Key(KeyCode.Alpha6);
        Assert.Equal((1920, false, 2), (Screen.width, Screen.fullScreen, QualitySettings.antiAliasing));
        EngineLoop.Step(Dt);
        Assert.Equal((1080, true, 0), (Screen.height, Screen.fullScreen, QualitySettings.antiAliasing));
    }
}
