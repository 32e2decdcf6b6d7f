/*
 * Drives the replay capture, the GIF maker and the microfiche menu props through EngineLoop
 * frames. Replay tests build their scene with GifScene and feed synthetic frames to GifCapture by
 * invoking its private OnRenderImage with cached render textures. Each frame's bottom red channel
 * is its index times 6, so At can trace any captured, previewed or encoded pixel back to its
 * source frame. Microfiche tests build each component with minimal renderers, materials and UI
 * children. They then press or hover through its public methods and messages, checking the
 * materials, animation speeds, volumes and text positions that result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using SixLabors.ImageSharp.PixelFormats;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using Xunit;

public class ReplayAndMicroficheTests : GameTest
{
    /// <summary>
    /// Upper texel of every synthetic frame; it is used to check that capture and encoding keep the
    /// image upright.
    /// </summary>
    static readonly Color32 Top = new Color32(250, 40, 10, 255);

    /// <summary>
    /// Puts each component on a new child object, so every UI field the tested components use gets
    /// its own object.
    /// </summary>
    static T Ui<T>(Component parent) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.transform.SetParent(parent.transform);
        return go.AddComponent<T>();
    }

    /// <summary>
    /// One render texture per frame index, so repeated renders of the same index hand over the same
    /// texture.
    /// </summary>
    static readonly Dictionary<int, RenderTexture> Frames = new Dictionary<int, RenderTexture>();

    /// <summary>
    /// Builds a 1×2 texture with red 6 × i at the bottom and Top above, then blits it to a
    /// capture-sized render texture. The byte cast keeps 6 × i exact only for i up to 42.
    /// </summary>
    static RenderTexture Frame(int i)
    {
        if (Frames.TryGetValue(i, out RenderTexture done)) return done;
        var t = new Texture2D(1, 2);
        t.SetPixel(0, 0, new Color32((byte)(i * 6), 128, 200, 255));
        t.SetPixel(0, 1, Top);
        var rt = new RenderTexture(GifCapture.CaptureWidth, GifCapture.CaptureHeight, 0);
        Graphics.Blit(t, rt);
        return Frames[i] = rt;
    }

    /// <summary>
    /// Makes the render texture active and reads the single pixel at x 0, row y. The Color result
    /// converts implicitly to Color32 on return. RenderTexture.active is left pointing at rt.
    /// </summary>
    static Color32 At(RenderTexture rt, int y = 0)
    {
        RenderTexture.active = rt;
        var t = new Texture2D(1, 1);
        t.ReadPixels(new Rect(0, y, 1, 1), 0, 0);
        return t.GetPixel(0, 0);
    }

    /// <summary>
    /// The capture hook is private, so it is called by reflection with source and destination
    /// textures, as the camera would call it.
    /// </summary>
    static readonly MethodInfo OnRenderImage = typeof(GifCapture).GetMethod("OnRenderImage", BindingFlags.Instance | BindingFlags.NonPublic);
    static readonly RenderTexture Screen0 = new RenderTexture(GifCapture.CaptureWidth, GifCapture.CaptureHeight, 0);

    /// <summary>
    /// One frame advances level time by dt before frame i reaches the hook. The default 0.05 s is
    /// one frame per twentieth of a second.
    /// </summary>
    static void Render(GifCapture cam, int i, float dt = 0.05f)
    {
        EngineLoop.Step(dt);
        OnRenderImage.Invoke(cam, new object[] { Frame(i), Screen0 });
    }

    GifCapture cam;
    DisplayReplayTextures maker;
    PauseMenu pause;

    /// <summary>
    /// Resets the game flags and the encoder's statics, and pins LevelTime at 5 so later checks can
    /// tell whether a restart ran. It then builds the capture camera, the maker with every UI
    /// reference it touches, and the pause menu. An inactive Player object is registered as
    /// MainPlayer.
    /// </summary>
    void GifScene()
    {
        GameManager.Paused = GameManager.IsDead = GameManager.HasWon = false;
        GifEncode.CreatingGif = false;
        GifEncode.PreviousFileStream = null;
        GameManager.LevelTime = 5f;
        Make<InputSystem>();
        Make<EntityManager>();
        var player = new GameObject("Player");
        player.SetActive(false);
        EntityManager.MainPlayer = player.AddComponent<Player>();
        cam = Make<GifCapture>(c => c.gameObject.AddComponent<Camera>());
        maker = Make<DisplayReplayTextures>(d =>
        {
            d.gifFrameImage = Ui<RawImage>(d);
            d.startSlider = Ui<Slider>(d);
            d.endSlider = Ui<Slider>(d);
            // The end slider starts at its far end; the start slider keeps its default.
            d.endSlider.value = 1f;
            d.gifFrameTransform = Ui<RectTransform>(d);
            d.gifImageTransform = Ui<RectTransform>(d);
            d.playbackPoint = Ui<RectTransform>(d);
            d.gifMakerPanel = Ui<RectTransform>(d);
            d.gifProgressText = Ui<Text>(d);
            d.buttonUploadGif = Ui<Button>(d).gameObject;
            d.buttonOpenURL = Ui<Button>(d).gameObject;
            d.gifCaptureButtonGroup = Ui<CanvasGroup>(d);
            d.gifCaptureEnabledText = Ui<Text>(d);
            d.blankTexture = new Texture2D(2, 2);
        });
        pause = Make<PauseMenu>(p =>
        {
            p.gameObject.AddComponent<CanvasGroup>();
            p.resumeButtonText = Ui<Text>(p);
            p.restartLevelButtonText = Ui<Text>(p);
            p.gifMakerGroup = Ui<CanvasGroup>(p);
        });
    }

    [Fact]
    public void CaptureTakesTwentyFramesASecondWhilePlayingAndFollowsTheSetting()
    {
        PlayerPrefs.SetInt(GifCapture.SettingGIFCapture, 0);
        GifScene();
        // With capture off in settings, renders pass straight through: the screen shows red 12,
        // frame 2 at 2 × 6. Nothing is captured or allocated, and the label offers to enable
        // capture.
        for (int i = 0; i < 3; i++) Render(cam, i);
        Assert.False(GifCapture.CaptureEnabled);
        Assert.Null(cam.GetRenderTexture(0));
        Assert.Equal(0, GifCapture.FramesCaptured);
        Assert.Equal(12, At(Screen0).r);
        Assert.Equal("Enable GIF Replay Capture", maker.gifCaptureEnabledText.text);

        // Toggling saves the setting and flips the label.
        maker.ToggleGifCapture();
        Assert.True(SettingsManager.GetBool(GifCapture.SettingGIFCapture));
        Assert.Equal("Disable GIF Replay Capture", maker.gifCaptureEnabledText.text);
        // Twenty-one renders 0.025 s apart cover 0.525 s and yield 10 captures, one per 0.05 s of
        // level time.
        for (int i = 0; i <= 20; i++) Render(cam, i, 0.025f);
        Assert.Equal(10, GifCapture.FramesCaptured);
        // Frames 0.2 s apart are captured once each, bringing the count to 13. Slot 0 holds red 6,
        // frame 1, so the first 0.025 s render was skipped. Row 300 still holds Top, so the
        // capture stays upright.
        for (int i = 0; i < 3; i++) Render(cam, i, 0.2f);
        Assert.Equal(13, GifCapture.FramesCaptured);
        Assert.Equal(6, At(cam.GetRenderTexture(0)).r);
        Assert.Equal(Top, At(cam.GetRenderTexture(0), 300));

        // While paused, renders are not captured.
        GameManager.Paused = true;
        for (int i = 0; i < 3; i++) Render(cam, i);
        Assert.Equal(13, GifCapture.FramesCaptured);

        // With capture on, the preview shows a render texture. Disabling capture releases the
        // buffer slots, and after one frame the preview falls back to blankTexture.
        Assert.IsType<RenderTexture>(maker.gifFrameImage.texture);
        maker.ToggleGifCapture();
        Assert.False(GifCapture.CaptureEnabled);
        Assert.False(SettingsManager.GetBool(GifCapture.SettingGIFCapture));
        Assert.Null(cam.GetRenderTexture(0));
        EngineLoop.Step(0.05f);
        Assert.Same(maker.blankTexture, maker.gifFrameImage.texture);

        // Calling EnableGifCapture again while capture is on, or disabling the component, leaves a
        // previously fetched slot reading as null under Unity's destroyed-object equality.
        // Enabling the component gives a live slot, and disabling it again releases that slot.
        maker.ToggleGifCapture();
        RenderTexture slot = cam.GetRenderTexture(0);
        GifCapture.EnableGifCapture();
        Assert.True(slot == null);
        slot = cam.GetRenderTexture(0);
        cam.enabled = false;
        Assert.True(slot == null);
        cam.enabled = true;
        slot = cam.GetRenderTexture(0);
        Assert.NotNull(slot);
        cam.enabled = false;
        Assert.True(slot == null);
    }

    /// <summary>
    /// Single fails unless exactly one file in the Gifs folder matches the encoder's name pattern.
    /// </summary>
    static string GifFile(string folder) { return Directory.GetFiles(Path.Combine(folder, "Gifs"), "PTTRGif_*.gif").Single(); }

    [Fact]
    public void PausedMakerLoopsThePreviewAndEncodesTheChosenFramesOneALateUpdate()
    {
        GifScene();
        // The expected 432×324 output keeps the 4:3 shape of this 1024×768 screen.
        UnityEngine.Screen.SetResolution(1024, 768, false);
        // Seventeen renders 0.05 s apart; the encoded frames below carry red (k + 9) × 6, so slot
        // n holds frame n + 1. A start slider at 0.5 limits the paused preview to slots 8–15,
        // which it loops through over 20 frames.
        for (int i = 0; i <= 16; i++) Render(cam, i);
        maker.startSlider.value = 0.5f;
        GameManager.Pause();
        EngineLoop.Step(0.05f);
        RenderTexture[] slots = Enumerable.Range(0, 17).Select(cam.GetRenderTexture).ToArray();
        var shown = new HashSet<int>();
        for (int i = 0; i < 20; i++)
        {
            EngineLoop.Step(0.05f);
            shown.Add(Array.IndexOf(slots, maker.gifFrameImage.texture));
        }
        Assert.Equal(Enumerable.Range(8, 8), shown.OrderBy(x => x));

        // CreateGif starts at 0%, and after one frame the maker's private textures array holds the
        // copies it encodes from. A second CreateGif, ResumeGame and RestartLevel during encoding
        // should change nothing: the game stays paused, LevelTime stays 5 and both buttons read
        // waiting.
        maker.CreateGif();
        Assert.Equal("Creating GIF... 0%", maker.gifProgressText.text);
        EngineLoop.Step(0.05f);
        Texture2D[] copies = GetField<Texture2D[]>(maker, "textures");
        maker.CreateGif();
        pause.ResumeGame();
        pause.RestartLevel();
        Assert.True(GameManager.Paused);
        Assert.Equal(5f, GameManager.LevelTime);
        Assert.Equal("WAITING FOR GIF...", pause.resumeButtonText.text);
        Assert.Equal("WAITING FOR GIF...", pause.restartLevelButtonText.text);
        // Counting from 1, steps ends at 8, one frame per encoded image. The text stops at 88%,
        // which is 7 of 8 rounded. The following frame reports completion, shows the upload button
        // and destroys the copies.
        int steps = 1;
        for (; GifEncode.CreatingGif; steps++) EngineLoop.Step(0.05f);
        Assert.Equal(8, steps);
        Assert.Equal("Creating GIF... 88%", maker.gifProgressText.text);
        EngineLoop.Step(0.05f);
        Assert.Equal("GIF Created", maker.gifProgressText.text);
        Assert.True(maker.buttonUploadGif.activeSelf);
        Assert.All(copies, t => Assert.True(t == null));

        using (var gif = SixLabors.ImageSharp.Image.Load<Rgba32>(GifFile(DataPath)))
        {
            Assert.Equal(432, gif.Width);
            Assert.Equal(324, gif.Height);
            Assert.Equal(8, gif.Frames.Count);
            for (int k = 0; k < 8; k++)
            {
                // The bottom source texel lands on the last GIF row, 323, and Top on row 0,
                // because GIF rows run top-down.
                Assert.Equal(new Rgba32((byte)((k + 9) * 6), 128, 200), gif.Frames[k][0, 323]);
                Assert.Equal(new Rgba32(Top.r, Top.g, Top.b), gif.Frames[k][431, 0]);
            }
            // A delay of 5 hundredths of a second matches the 0.05 s capture interval.
            Assert.Equal(5, SixLabors.ImageSharp.MetadataExtensions.GetGifMetadata(gif.Frames[0].Metadata).FrameDelay);
        }
        // Once encoding has finished, resuming is no longer blocked.
        pause.ResumeGame();
        Assert.False(GameManager.Paused);
    }

    [Fact]
    public void AFullRingBufferSpansFromItsOldestToItsNewestFrame()
    {
        // Each case models a 200-slot buffer whose write index is FramesCaptured mod 200, where
        // the oldest frame sits at the write index. Time 0 must map there and time 1 to the slot
        // before it. For example, 215 captured gives index 15: oldest 15, newest 14.
        foreach (int captured in new[] { 200, 201, 215, 250, 399 })
        {
            GifCapture.FramesCaptured = captured;
            SetStatic(typeof(GifCapture), "bufferIndex", captured % 200);
            Assert.Equal(captured % 200, GifCapture.GetFrameAtTime(0f));
            Assert.Equal((captured - 1) % 200, GifCapture.GetFrameAtTime(1f));
        }
        // The last case leaves index 199, so halfway goes about 100 slots on and wraps to 99.
        Assert.Equal(99, GifCapture.GetFrameAtTime(0.5f));
        // FramesCaptured is static, so it is reset for other tests.
        GifCapture.FramesCaptured = 0;
    }

    [Fact]
    public void UploadSendsTheLastGifAndEndsInItsFailureBranch()
    {
        GifScene();
        for (int i = 0; i <= 4; i++) Render(cam, i);
        GameManager.Pause();
        // With no GIF made yet, uploading sends nothing.
        maker.UploadLastGIF();
        Assert.Empty(WWW.Requests);
        maker.CreateGif();
        while (GifEncode.CreatingGif) EngineLoop.Step(0.05f);
        EngineLoop.Step(0.05f);

        // Two upload calls send one request, and a restart during the upload is ignored, so
        // LevelTime stays 5.
        maker.UploadLastGIF();
        maker.UploadLastGIF();
        pause.RestartLevel();
        Assert.Equal(5f, GameManager.LevelTime);
        WWW.Request sent = WWW.Requests.Single();
        Assert.Equal("https://gifaffe.s3.amazonaws.com/", sent.url);
        // The request must carry a 10-character alphanumeric key and the saved GIF's bytes under
        // "file".
        Assert.Matches("^[0-9A-Za-z]{10}$", sent.fields["key"]);
        Assert.Equal(File.ReadAllBytes(GifFile(DataPath)), sent.binaryData["file"]);

        // The test host answers with a failure. The next frame dims the capture buttons to 0.3,
        // shows the failure text, clears uploadingGIF and records two GifUploadFail events, both
        // stage 0. Upload stays offered and the open-link button stays hidden. A frame later the
        // buttons return to full alpha and the restart label is restored.
        EngineLoop.Step(0.05f);
        Assert.Equal(0.3f, maker.gifCaptureButtonGroup.alpha);
        Assert.Equal("gfycat Upload Failed", maker.gifProgressText.text);
        Assert.False(DisplayReplayTextures.uploadingGIF);
        RecordedEvent[] fails = Analytics.RecordedEvents.Where(e => e.name == "GifUploadFail").ToArray();
        Assert.Equal(2, fails.Length);
        Assert.Equal(0, fails[0].data["GifFailStage"]);
        Assert.Equal("0", fails[1].data["label"]);
        Assert.True(maker.buttonUploadGif.activeSelf);
        Assert.False(maker.buttonOpenURL.activeSelf);
        EngineLoop.Step(0.05f);
        Assert.Equal(1f, maker.gifCaptureButtonGroup.alpha);
        Assert.Equal("RESTART LEVEL", pause.restartLevelButtonText.text);
        Assert.Single(WWW.Requests);
    }

    static Texture2D Tex(string name) { return new Texture2D(2, 2) { name = name }; }
    static Material Mat(string name) { return new Material(Shader.Find("Standard")) { name = name }; }
    static MeshRenderer Lit(Material m = null) { var r = new GameObject("R").AddComponent<MeshRenderer>(); r.sharedMaterial = m; return r; }

    [Fact]
    public void FilmRacesSlowsAndReversesToSettleOnThePage()
    {
        // Unity's random generator is seeded so that any random choices made during the scroll
        // repeat between runs.
        UnityEngine.Random.seed = 7;
        var blur = Make<AmplifyMotionEffect>();
        Transform film = new GameObject("Film").transform, quad = new GameObject("Quad").transform;
        quad.SetParent(film);
        Texture page = Tex("Page"), a = Tex("A"), b = Tex("B");
        Texture[] between = { Tex("X"), Tex("Y") };
        RawImage[] images = new RawImage[3];
        MicroficheScroller s = Make<MicroficheScroller>(m =>
        {
            m.scroller = film;
            m.motionBlurQuad = quad;
            m.focusKnob = new GameObject("Knob").transform;
            m.fakeMotion = quad.gameObject.AddComponent<AmplifyMotionFake>();
            m.thisAnimation = m.gameObject.AddComponent<Animation>();
            m.audioScrollLoop = m.gameObject.AddComponent<AudioSource>();
            m.inBetweenImages = between;
            for (int i = 0; i < 3; i++) images[i] = Ui<RawImage>(m);
            m.images = images;
        });
        // The strip starts showing a, then the first image is set to b by hand. The rotated check
        // looks for the strip shifting one place: b in the middle, a after it and an in-between
        // image entering.
        s.SetToImage(a);
        images[0].texture = b;
        s.ScrollToImage(page, 1f, true);
        float top = 0f, low = 0f, loud = 0f, blurMax = 0f, zoom = 1f;
        bool rotated = false;
        // Steps 60 fps frames, at most 600, until scrolling stops and the zoom is back at 1. It
        // records peak and lowest animation speed, peak volume, blur scale and zoom. Every frame
        // it checks that the film stays within ±2.01 and that the blur quad stays under it.
        void Play()
        {
            for (int f = 0; f < 600 && (s.isScrolling || film.localScale != Vector3.one); f++)
            {
                EngineLoop.Step(1f / 60f);
                float speed = s.thisAnimation["Take 001"].speed;
                top = Mathf.Max(top, speed);
                low = Mathf.Min(low, speed);
                loud = Mathf.Max(loud, s.audioScrollLoop.volume);
                blurMax = Mathf.Max(blurMax, blur.MotionScale);
                zoom = Mathf.Max(zoom, film.localScale.x);
                rotated |= images[1].texture == b && images[2].texture == a && between.Contains(images[0].texture);
                Assert.InRange(film.localPosition.y, -2.01f, 2.01f);
                Assert.Same(film, quad.parent);
            }
            Assert.Equal(Vector3.one, film.localScale);
        }
        Play();
        // The scroll peaks at speed 3, runs backwards at some point, reaches volume 0.3 and blur
        // 50, and zooms past 1 but no further than 1.07. At rest it must have speed and volume 0,
        // blur 3, the film at the origin, the page centred between two in-between images and the
        // focus knob turned.
        Assert.Equal(3f, top, 4);
        Assert.True(low < 0f);
        Assert.Equal(0.3f, loud, 4);
        Assert.Equal(50f, blurMax, 3);
        Assert.InRange(zoom, 1.0001f, 1.07f);
        Assert.True(rotated);
        Assert.False(s.isScrolling);
        Assert.Same(page, images[1].texture);
        Assert.Contains(images[0].texture, between);
        Assert.Contains(images[2].texture, between);
        Assert.Equal(0f, s.thisAnimation["Take 001"].speed);
        Assert.Equal(0f, s.audioScrollLoop.volume);
        Assert.Equal(3f, blur.MotionScale);
        Assert.Equal(Vector3.zero, film.localPosition);
        Assert.NotEqual(0f, s.focusKnob.localEulerAngles.z);
        // A second scroll started from a with Scroll must also end on the page without logging the
        // wrong-image message.
        s.SetToImage(a);
        s.Scroll();
        Play();
        Assert.Same(page, images[1].texture);
        Assert.DoesNotContain(EngineLoop.Log, l => l.Contains("WRONG IMAGE"));
    }

    /// <summary>
    /// These are instance fields, so each test gets fresh materials; LED and article checks compare
    /// against them by reference.
    /// </summary>
    readonly Material LedOff = Mat("Off"), LedOn = Mat("On"), LedAuto = Mat("Auto"), Normal = Mat("Normal"), Inverted = Mat("Inverted");

    /// <summary>
    /// The backlight shares the selector's object, and each LED row has three renderers for the
    /// selector to swap materials on.
    /// </summary>
    MicroficheFilmPrintType Selector()
    {
        return Make<MicroficheFilmPrintType>(t =>
        {
            t.gameObject.AddComponent<MicroficheBacklight>().screenRenderer = Lit(Mat("Screen"));
            t.printTypeLEDs = new Renderer[] { Lit(), Lit(), Lit() };
            t.filmTypeLEDs = new Renderer[] { Lit(), Lit(), Lit() };
            t.articleImages = new[] { Ui<RawImage>(t), Ui<RawImage>(t) };
            t.ledOff = LedOff; t.ledOn = LedOn; t.ledOnAuto = LedAuto;
            t.articleNormal = Normal; t.articleInverted = Inverted;
        });
    }

    static Material[] Leds(Renderer[] r) { return r.Select(x => x.sharedMaterial).ToArray(); }

    [Fact]
    public void PrintAndFilmTypeLightTheirLedsSwapTheArticleAndSetTheBacklight()
    {
        // A library with one clip under the menu-button name lets the test count the sounds a
        // press plays.
        var click = AudioClip.Create("click", 4410, 1, 44100, false);
        var library = ScriptableObject.CreateInstance<SoundLibrary>();
        library.sounds = new[] { new SoundLibrary.Sound { name = "MenuSmallButton", clips = new[] { click } } };
        var sounds = Make<JALVIRIOSoundManager>(m =>
        {
            m.soundLibrary = library;
            m.defaultAudioMixerGroup = new UnityEngine.Audio.AudioMixerGroup(new UnityEngine.Audio.AudioMixer("Mix"), "Master");
            m.soundTypeMixers = new UnityEngine.Audio.AudioMixerGroup[3];
            m.impactSounds = new JALVIRIOSoundManager.ImpactSoundArray[0];
        });
        MicroficheFilmPrintType t = Selector();
        var light = t.GetComponent<MicroficheBacklight>();
        Material screen = light.screenRenderer.sharedMaterial;
        EngineLoop.Step(0.02f);
        // At start, print slot 0 is lit, and film slot 0 is lit with slot 2 marked auto.
        Assert.Equal(new[] { LedOn, LedOff, LedOff }, Leds(t.printTypeLEDs));
        Assert.Equal(new[] { LedOn, LedOff, LedAuto }, Leds(t.filmTypeLEDs));
        Func<int> playing = () => sounds.GetComponentsInChildren<AudioSource>().Count(a => a.clip == click && a.isPlaying);

        // Each press moves the print type one LED, 0 to 2 over two presses, and plays the click
        // once, so two sources are playing it.
        t.SetPrintType();
        t.SetPrintType();
        Assert.Equal(new[] { LedOff, LedOff, LedOn }, Leds(t.printTypeLEDs));
        Assert.Equal(2, playing());

        // One film press lights slot 1, inverts both articles and sets autoLevel 1; within 1 s the
        // screen emission red settles at 0.1.
        t.SetFilmType();
        Assert.Equal(new[] { LedOff, LedOn, LedOff }, Leds(t.filmTypeLEDs));
        Assert.All(t.articleImages, i => Assert.Same(Inverted, i.material));
        Assert.Equal(1, light.autoLevel);
        EngineLoop.Run(1f, 0.02f);
        Assert.Equal(0.1f, screen.GetColor("_EmissionColor").r, 3);

        // The next press lights slot 2, restores normal articles and sets autoLevel 6. After two
        // more presses, SetFilmTypeToAuto returns to the starting LEDs and autoLevel 1.
        t.SetFilmType();
        Assert.Equal(new[] { LedOff, LedOff, LedOn }, Leds(t.filmTypeLEDs));
        Assert.All(t.articleImages, i => Assert.Same(Normal, i.material));
        Assert.Equal(6, light.autoLevel);
        t.SetFilmType();
        t.SetFilmType();
        t.SetFilmTypeToAuto();
        Assert.Equal(new[] { LedOn, LedOff, LedAuto }, Leds(t.filmTypeLEDs));
        Assert.All(t.articleImages, i => Assert.Same(Normal, i.material));
        Assert.Equal(1, light.autoLevel);
    }

    [Fact]
    public void OneButtonGlowsAtATimeAndAClickedButtonReturnsAFrameLater()
    {
        Material[] glow = { Mat("O"), Mat("E"), Mat("P"), Mat("N"), Mat("G") };
        var frame = Lit();
        // Highlighting swaps the frame's second material, so the test reads slot 1.
        frame.sharedMaterials = new[] { Mat("Case"), Mat("Plain") };
        MicroficheHighlighting h = Make<MicroficheHighlighting>(m =>
        {
            m.optionExitRenderer = frame;
            m.optionsHighlightRenderer = Lit(); m.exitHighlightRenderer = Lit(); m.prevHighlightRenderer = Lit();
            m.nextHighlightRenderer = Lit(); m.playHighlightRenderer = Lit(); m.prevNextPlayRenderer = Lit();
            m.optionsHighlightedMaterial = glow[0]; m.exitHighlightedMaterial = glow[1]; m.prevHighlightedMaterial = glow[2];
            m.nextHighlightedMaterial = glow[3]; m.playHighlightedMaterial = glow[4];
        });
        MicroficheFilmPrintType print = Selector();
        Material[] looks = { Mat("Up"), Mat("Lit"), Mat("Down") };
        // Every test button sends SetPrintType to the selector, so a click shows up as a print LED
        // change. Its three looks are up, lit and down.
        MMButtonOptions Button(MMButtonOptions.Highlight which) => Make<MMButtonOptions>(b =>
        {
            var look = b.gameObject.AddComponent<MicroficheButton>();
            look.buttonRenderer = Lit();
            look.stateMaterials = looks;
            b.highlight = which;
            b.target = print.gameObject;
            b.message = "SetPrintType";
        });
        MMButtonOptions options = Button(MMButtonOptions.Highlight.Options), play = Button(MMButtonOptions.Highlight.Play);
        Renderer optionsLook = options.GetComponent<MicroficheButton>().buttonRenderer;
        // The emission is read half a second in and again a second later; the two must differ, and
        // the first must be warm, with red above 0.5 and green above 0.3.
        EngineLoop.Step(0.5f);
        options.SendMessage("OnMouseOver");
        Assert.Same(options, MicroficheHighlighting.highlightedButton);
        Assert.True(h.optionsHighlightRenderer.enabled);
        Assert.Equal("O", frame.sharedMaterials[1].name.Substring(0, 1));
        Assert.Same(looks[1], optionsLook.sharedMaterial);
        Color first = frame.sharedMaterials[1].GetColor("_EmissionColor");
        EngineLoop.Step(1f);
        options.SendMessage("OnMouseOver");
        Assert.NotEqual(first, frame.sharedMaterials[1].GetColor("_EmissionColor"));
        Assert.True(first.r > 0.5f && first.g > 0.3f);

        // Hovering play takes the highlight from options. Leaving options then only resets its own
        // look, while leaving play clears the highlight and turns the prev/next/play emission
        // black.
        play.SendMessage("OnMouseOver");
        Assert.Same(play, MicroficheHighlighting.highlightedButton);
        Assert.False(h.optionsHighlightRenderer.enabled);
        Assert.True(h.playHighlightRenderer.enabled);
        Assert.Equal("G", h.prevNextPlayRenderer.sharedMaterial.name.Substring(0, 1));
        options.SendMessage("OnMouseExit");
        Assert.Same(play, MicroficheHighlighting.highlightedButton);
        Assert.Same(looks[0], optionsLook.sharedMaterial);
        play.SendMessage("OnMouseExit");
        Assert.Null(MicroficheHighlighting.highlightedButton);
        Assert.False(h.playHighlightRenderer.enabled);
        Assert.Equal(Color.black, h.prevNextPlayRenderer.sharedMaterial.GetColor("_EmissionColor"));

        // Two clicks in one frame act once: the button disables itself, shows the down look and
        // moves the selector to LED 1. A frame later it is enabled again with the up look, and the
        // next click advances to LED 2.
        options.SendMessage("OnMouseDown");
        options.SendMessage("OnMouseDown");
        Assert.False(options.enabled);
        Assert.Same(looks[2], optionsLook.sharedMaterial);
        Assert.Equal(LedOn, print.printTypeLEDs[1].sharedMaterial);
        EngineLoop.Step(0.02f);
        Assert.True(options.enabled);
        Assert.Same(looks[0], optionsLook.sharedMaterial);
        options.SendMessage("OnMouseDown");
        Assert.Equal(LedOn, print.printTypeLEDs[2].sharedMaterial);
    }

    [Fact]
    public void ReadoutScrollsTheUnauthorisedNoticeHoldsAndStartsAgain()
    {
        MicroficheReadout r = Make<MicroficheReadout>(m =>
        {
            m.readoutText = Ui<Text>(m);
            // A 190-high text at y = −5 scrolling at 20 units a second moves 5 units per 0.25 s
            // frame.
            m.readoutText.rectTransform.sizeDelta = new Vector2(100f, 190f);
            m.readoutText.rectTransform.anchoredPosition = new Vector2(0f, -5f);
            m.screenSpeed = 20f;
        });
        EngineLoop.Step(0.25f);
        Text text = r.readoutText;
        Assert.StartsWith("Early Access Version " + PaintTheTownRed.EarlyAccessVersionNumber + "\n", text.text);
        Assert.Contains("No authorised Steam user detected.", text.text);
        // The expected resting point at the end of the scroll, derived from the text's preferred
        // height.
        float end = -5f + text.preferredHeight - 230f;
        // The text holds at −5 for 3 s. One second later it is at 10, 15 units or three 5-unit
        // frames past the hold.
        EngineLoop.Run(2.75f, 0.25f);
        Assert.Equal(-5f, text.rectTransform.anchoredPosition.y);
        EngineLoop.Run(1f, 0.25f);
        Assert.Equal(10f, text.rectTransform.anchoredPosition.y, 3);
        // Enough 5-unit frames to reach the end, plus a 2.75 s hold there. The next frame jumps
        // back to −5, where the text holds again for the next 3 s.
        EngineLoop.Run(Mathf.Ceil((end - 10f) / 5f) * 0.25f + 2.75f, 0.25f);
        Assert.Equal(end, text.rectTransform.anchoredPosition.y, 3);
        EngineLoop.Step(0.25f);
        Assert.Equal(-5f, text.rectTransform.anchoredPosition.y);
        EngineLoop.Run(3f, 0.25f);
        Assert.Equal(-5f, text.rectTransform.anchoredPosition.y);
    }
}
