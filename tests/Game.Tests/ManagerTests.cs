/*
 * Exercises the game's managers through the EngineLoop test host: each test builds the objects it
 * needs, steps simulated frames and then checks static state, PlayerPrefs and recorded analytics.
 * StartGame resets the statics that outlive destroyed objects before it creates the GameManager,
 * InputSystem and EntityManager objects, so tests call it before their first step. Tests of
 * managers that keep private static state reset it by reflection with SetStatic before registering
 * anything, so nothing left by another test carries over. The GIF encoder and bilinear resize are
 * checked by reading their output pixels back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Gif;
using SixLabors.ImageSharp.PixelFormats;
using UnityEngine;
using UnityEngine.Analytics;
using Xunit;
using Color = UnityEngine.Color;

public class ManagerTests : GameTest
{
    /// <summary>The persistent managers and a level's EntityManager, as the scenes hold them.</summary>
    static void StartGame()
    {
        GameManager.Paused = false;
        EntityManager.MainPlayer = null;
        TimeScaleManager.TimeSlowCallbacks = null;
        TimeScaleManager.TimeNormalCallbacks = null;
        TimeScaleManager.SetTimeScale(1f);
        new GameObject("GameManager", typeof(GameManager));
        new GameObject("InputSystem", typeof(InputSystem));
        Make<EntityManager>(e => e.deadText = new GameObject("DeadText"));
    }

    [Fact]
    public void TimeScaleEasesFiresCallbacksAndStopsTheDeltaWhilePaused()
    {
        StartGame();
        int slow = 0, normal = 0;
        TimeScaleManager.TimeSlowCallbacks += () => slow++;
        TimeScaleManager.TimeNormalCallbacks += () => normal++;
        // One step lets the new managers start before the first ease is requested.
        EngineLoop.Step(0.1f);

        // Easing to 0.2 over 0.4 s gives 0.8 after one 0.1 s step, in line with a steady ramp of 1
        // − 0.8 × 0.1 / 0.4. The slow callbacks have fired once by then, and the target stays 0.2
        // until the ease completes.
        TimeScaleManager.SetTimeScale(0.2f, 0.4f);
        EngineLoop.Step(0.1f);
        Assert.Equal(0.8f, Time.timeScale, 3);
        Assert.Equal(0.2f, TimeScaleManager.DesiredTimeScale);
        Assert.Equal(1, slow);
        EngineLoop.Run(0.4f, 0.1f);
        Assert.Equal(0.2f, Time.timeScale);

        // Easing back to 1 over 0.7 s: at 0.5 s the scale is still between 0.7 and 0.95 and the
        // normal callbacks have not fired. They fire once, when the scale reaches 1 within the
        // next 0.4 s.
        TimeScaleManager.SetTimeScale(1f, 0.7f);
        EngineLoop.Run(0.5f, 0.1f);
        Assert.InRange(Time.timeScale, 0.7f, 0.95f);
        Assert.Equal(0, normal);
        EngineLoop.Run(0.4f, 0.1f);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(1, normal);

        // Pausing forces the scale to 0, and both the scaled delta and the manager's unpaused
        // delta read 0 on the next frame; after UnPause that delta is the raw 0.1 s step again.
        GameManager.Pause();
        Assert.Equal(0f, Time.timeScale);
        EngineLoop.Step(0.1f);
        Assert.Equal(0f, TimeScaleManager.UnscaledUnPausedDeltaTime);
        Assert.Equal(0f, Time.deltaTime);
        GameManager.UnPause();
        EngineLoop.Step(0.1f);
        Assert.Equal(0.1f, TimeScaleManager.UnscaledUnPausedDeltaTime, 5);
        Assert.Equal(1f, Time.timeScale);
        // Each list was at one call before the pause, so pausing and unpausing together must add
        // exactly one call to each.
        Assert.Equal((2, 2), (slow, normal));
    }

    [Fact]
    public void LoadingALevelTurnsTheSandboxCheatsOff()
    {
        // The scene is registered without content and started before StartGame, so the managers
        // are created while a scene named Sandbox is active.
        EngineLoop.AddScene("Sandbox", null);
        EngineLoop.StartScene("Sandbox");
        StartGame();
        EngineLoop.Step(0.02f);
        // Each sandbox world button is pressed once and should switch on its matching
        // CheatsManager flag. The lambda reads the flags again on every call, so the check after
        // the restart sees current values.
        foreach (Type t in new[] { typeof(WorldButtonAlwaysKOKick), typeof(WorldButtonEnemiesIgnorePlayer), typeof(WorldButtonEnemiesKillEachother),
                                   typeof(WorldButtonInvincibility), typeof(WorldButtonUnbreakableWeapons), typeof(WorldButtonUnlimitedPower) })
            ((WorldButtonAction)new GameObject(t.Name).AddComponent(t)).DoPressAction();
        Func<bool[]> cheats = () => new[] { CheatsManager.AlwaysKOKick, CheatsManager.EnemiesIgnorePlayer, CheatsManager.EnemiesKillEachother,
                                            CheatsManager.Invincibility, CheatsManager.UnbreakableWeapons, CheatsManager.UnlimitedPower };
        Assert.All(cheats(), Assert.True);

        // After a restart and one frame, every cheat flag is expected to be off.
        GameManager.RestartLevel();
        EngineLoop.Step(0.02f);
        Assert.All(cheats(), Assert.False);
    }

    /// <summary>
    /// Samples the camera's local pose in LateUpdate. The test expects the effect offsets to be
    /// visible at that point while the transform read after the step is already back at rest, so
    /// this sample is the only place the offset can be seen.
    /// </summary>
    sealed class CameraWatch : MonoBehaviour
    {
        public Transform cam;
        public Vector3 position;
        public Quaternion rotation;
        void LateUpdate() { position = cam.localPosition; rotation = cam.localRotation; }
    }

    [Fact]
    public void CameraSnapsAndShakesSettleBack()
    {
        StartGame();
        // The shake timer and the cached main camera are static; resetting them means a shake or
        // camera left by another test can't carry over.
        SetStatic(typeof(CameraEffects), "shakeTime", 0f);
        SetStatic(typeof(CameraManager), "mainCamera", null);
        var head = new GameObject("Head").transform;
        Camera cam = Make<Camera>(c => c.tag = "MainCamera", head);
        Vector3 rest = new Vector3(0f, 1.6f, 0f);
        cam.transform.localPosition = rest;
        CameraWatch seen = Make<CameraWatch>(w => w.cam = cam.transform);
        EngineLoop.Step(0.02f);

        // SnapLeft should turn the sampled view to a yaw of 354–356 degrees with 1–2 degrees of
        // roll, yet leave the transform at identity after the frame. Within 0.3 s the sampled pose
        // must settle back to identity as well.
        CameraEffects.SnapLeft();
        EngineLoop.Step(0.02f);
        Vector3 euler = seen.rotation.eulerAngles;
        Assert.InRange(euler.y, 354f, 356f);
        Assert.InRange(euler.z, 1f, 2f);
        Assert.True(Quaternion.Angle(Quaternion.identity, cam.transform.localRotation) < 1e-3f);
        EngineLoop.Run(0.3f, 0.02f);
        Assert.True(Quaternion.Angle(Quaternion.identity, seen.rotation) < 1e-3f);

        // Two overlapping shakes: after 0.2 s the sampled offset is non-zero but under 0.05 while
        // the transform itself is at rest. Pausing removes the offset on the next frame, and 0.5 s
        // after resuming both the sample and the transform are exactly at rest.
        CameraEffects.Shake(0.03f, 0.03f, 0.7f);
        CameraEffects.Shake(0.01f, 0.01f, 0.1f);
        EngineLoop.Run(0.2f, 0.02f);
        Assert.InRange((seen.position - rest).magnitude, 1e-5f, 0.05f);
        Assert.True(cam.transform.localPosition == rest);
        GameManager.Pause();
        EngineLoop.Step(0.02f);
        Assert.True(seen.position == rest);
        GameManager.UnPause();
        EngineLoop.Run(0.5f, 0.02f);
        Assert.True(seen.position == rest);
        Assert.True(cam.transform.localPosition == rest);
    }

    [Fact]
    public void LODBandsFollowTheCameraAndTheSpheres()
    {
        // The culling manager keeps its group, reference camera, counts and callback table in
        // statics; these values give it an empty table of MaxLODObjects slots and make it look the
        // camera up again.
        foreach (var (field, value) in new (string, object)[] { ("cullingGroup", null), ("referenceCamera", null), ("registeredCount", 0), ("usedSlots", 0),
                                                                 ("callbacks", new LODCullingManager.LODStateChanged[LODCullingManager.MaxLODObjects]) })
            SetStatic(typeof(LODCullingManager), field, value);
        Camera cam = Make<Camera>(c => c.tag = "MainCamera");
        var bands = new List<string>();
        // With the camera at the origin, unit spheres at z = 5 and z = 25 report bands 0 and 2 on
        // the first step. The test records the callback's second argument as the band.
        int a = LODCullingManager.RegisterLODObject(new Vector3(0f, 0f, 5f), 1f, (v, d) => bands.Add("a" + d));
        int b = LODCullingManager.RegisterLODObject(new Vector3(0f, 0f, 25f), 1f, (v, d) => bands.Add("b" + d));
        EngineLoop.Step(0.02f);
        Assert.Equal(new[] { "a0", "b2" }, bands);

        bands.Clear();
        // With the camera moved to z = 70, a is 65 units away and b is 45 away, giving bands 5 and
        // 3.
        cam.transform.position = new Vector3(0f, 0f, 70f);
        EngineLoop.Step(0.02f);
        Assert.Equal(new[] { "a5", "b3" }, bands);

        bands.Clear();
        // BoundingSpheres is edited in place: b at z = 68 is 2 units from the camera and drops to
        // band 0. Deregistered a reports nothing.
        LODCullingManager.BoundingSpheres[b].position = new Vector3(0f, 0f, 68f);
        LODCullingManager.DeregisterLODObject(a);
        EngineLoop.Step(0.02f);
        Assert.Equal(new[] { "b0" }, bands);

        // The level's last object goes; the next level's objects are measured from its own camera.
        LODCullingManager.DeregisterLODObject(b);
        // The replacement camera sits at the origin, so the new sphere 35 units ahead must report
        // band 3.
        UnityEngine.Object.DestroyImmediate(cam.gameObject);
        Make<Camera>(c => c.tag = "MainCamera");
        bands.Clear();
        LODCullingManager.RegisterLODObject(new Vector3(0f, 0f, 35f), 1f, (v, d) => bands.Add("c" + d));
        EngineLoop.Step(0.02f);
        Assert.Equal(new[] { "c3" }, bands);
    }

    [Fact]
    public void GifIsWrittenFromTheFramesAndReadsBack()
    {
        // Each 4×2 frame is one solid colour except pixel 0. Texture rows run bottom-up, so that
        // white pixel must appear at (0, 1) in the top-down GIF frame.
        var colours = new[] { new Color32(255, 0, 0, 255), new Color32(0, 255, 0, 255), new Color32(0, 0, 255, 255) };
        Texture2D[] frames = colours.Select(c =>
        {
            var t = new Texture2D(4, 2, TextureFormat.RGB24, false);
            Color32[] pixels = Enumerable.Repeat(c, 8).ToArray();
            pixels[0] = new Color32(255, 255, 255, 255);
            t.SetPixels32(pixels);
            return t;
        }).ToArray();
        string path = Path.Combine(DataPath, "test.gif");

        // The encoding is staged: EncodeGIFStaged prepares the file and each EncodeNextFrame(1)
        // call adds a frame until CreatingGif clears. The count guard ends the loop if the flag
        // never clears. With three frames the progress reads 1/3, 2/3, 1.
        GifEncode.EncodeGIFStaged(path, frames, 4, 2, 1f / 20f, 0, 5, 256);
        var progress = new List<float>();
        while (GifEncode.CreatingGif && progress.Count < 10)
        {
            GifEncode.EncodeNextFrame(1);
            progress.Add(GifEncode.GifProgress);
        }

        Assert.Equal(new[] { 1f / 3f, 2f / 3f, 1f }, progress);
        // The written bytes are also kept in PreviousFileStream and must equal the file on disk.
        Assert.Equal(File.ReadAllBytes(path), GifEncode.PreviousFileStream.ToArray());
        Assert.Equal((4, 2), (GifEncode.LastGifWidth, GifEncode.LastGifHeight));
        using Image<Rgba32> gif = SixLabors.ImageSharp.Image.Load<Rgba32>(path);
        Assert.Equal((3, 4, 2), (gif.Frames.Count, gif.Width, gif.Height));
        for (int i = 0; i < 3; i++)
        {
            ImageFrame<Rgba32> frame = gif.Frames[i];
            Assert.Equal(new Rgba32(255, 255, 255, 255), frame[0, 1]);
            Assert.Equal(new Rgba32(colours[i].r, colours[i].g, colours[i].b, 255), frame[0, 0]);
            Assert.Equal(new Rgba32(colours[i].r, colours[i].g, colours[i].b, 255), frame[3, 1]);
            // A delay of 1/20 s is 5 in the GIF's hundredths-of-a-second unit.
            Assert.Equal(5, frame.Metadata.GetGifMetadata().FrameDelay);
        }
        // A GIF repeat count of 0 means the animation loops forever.
        Assert.Equal(0, gif.Metadata.GetGifMetadata().RepeatCount);
    }

    [Fact]
    public void BilinearResizeBlendsNeighboursInPlace()
    {
        var tex = new Texture2D(2, 2);
        // SetPixels fills from the bottom row, so black sits at (0, 0) and the other three texels
        // are white.
        tex.SetPixels(new[] { Color.black, Color.white, Color.white, Color.white });
        tex.Apply();
        // The resize works in place on a 2×2 texture and makes it 4×4. Row 0 ramps 0, 0.25, 0.75,
        // 1; row 1 blends a quarter of the white row above into that ramp, for example 0.75 × 0.25
        // + 0.25 = 0.4375. Rows 3 and up are all white.
        TextureScale.Bilinear(tex, 4, 4);
        Assert.Equal((4, 4), (tex.width, tex.height));
        float[] grey = tex.GetPixels().Select(c => (float)Math.Round(c.g, 4)).ToArray();
        Assert.Equal(new[] { 0f, 0.25f, 0.75f, 1f, 0.25f, 0.4375f, 0.8125f, 1f }, grey.Take(8));
        Assert.All(grey.Skip(12), g => Assert.Equal(1f, g));
    }

    [Fact]
    public void GameStartSetsUpSavedTotalsAndLogsAnalytics()
    {
        // A saved total is seeded before start; it must be kept. The missing headshot total must
        // be created as 0, since the −1 default would show otherwise. No per-level kill key and no
        // statistics log line are expected.
        PlayerPrefs.SetFloat("Stat_TotalKills", 12f);
        StartGame();
        EngineLoop.Step(0.02f);

        Assert.Equal(12f, PlayerPrefs.GetFloat("Stat_TotalKills"));
        Assert.Equal(0f, PlayerPrefs.GetFloat("Stat_TotalHeadshots", -1f));
        Assert.False(PlayerPrefs.HasKey("Stat_LevelKills"));
        Assert.DoesNotContain(EngineLoop.Log, l => l.Contains("Statistics"));

        // The analytics user id is the device identifier, and two GameStarted events are recorded:
        // the first carries a category and the platform as its label, the second a player name.
        Assert.Equal(SystemInfo.deviceUniqueIdentifier, Analytics.UserId);
        RecordedEvent[] events = Analytics.RecordedEvents.ToArray();
        Assert.Equal(new[] { "GameStarted", "GameStarted" }, events.Select(e => e.name));
        Assert.Equal("Google", events[0].data["category"]);
        Assert.Equal(Application.platform.ToString(), events[0].data["label"]);
        Assert.Equal("NonSteam", events[1].data["PlayerName"]);
    }
}
