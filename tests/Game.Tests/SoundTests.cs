/*
 * Tests for the sound manager and the audio components around it, run through EngineLoop's
 * simulated frames: mixer decibels driven by volume settings, pooled one-shot sources, impact
 * sound lookup, level music timing, spectrum-driven neon emission, occlusion zones, a draining
 * sink and a clip changer. Most tests call Manager first, because it resets the settings handlers
 * and builds a fresh mixer. The mixer and groups fields are shared by Manager and the assertions
 * that follow it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;
using SM = JALVIRIOSoundManager;

public class SoundTests : GameTest
{
    AudioMixer mixer;
    /// <summary>
    /// Rebuilt by each Manager call in the order Effects, Music, Notifications, so groups[1] is
    /// Music and groups[2] is Notifications in the assertions.
    /// </summary>
    AudioMixerGroup[] groups;

    /// <summary>
    /// Mono clip at 1000 samples per second, so the sample count equals milliseconds: 0.5 s gives
    /// 500 samples, which plays for half a second.
    /// </summary>
    static AudioClip Clip(string name, float seconds) { return AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false); }

    static SoundLibrary Library(params (string name, float volume, AudioClip clip)[] sounds)
    {
        var lib = ScriptableObject.CreateInstance<SoundLibrary>();
        lib.sounds = sounds.Select(s => new SoundLibrary.Sound { name = s.name, volume = s.volume, clips = new[] { s.clip } }).ToArray();
        return lib;
    }

    /// <summary>
    /// Clearing settingChangeHandlers first drops handlers registered by managers from earlier
    /// tests before SaveSetting is called again. A null library becomes an empty one.
    /// </summary>
    SM Manager(SoundLibrary lib = null, params SM.ImpactSoundArray[] impacts)
    {
        SettingsManager.settingChangeHandlers.Clear();
        mixer = new AudioMixer("Mixer");
        groups = new[] { "Effects", "Music", "Notifications" }.Select(n => new AudioMixerGroup(mixer, n)).ToArray();
        return Make<SM>(m =>
        {
            m.defaultAudioMixerGroup = new AudioMixerGroup(mixer, "Master");
            m.soundTypeMixers = groups;
            m.impactSounds = impacts;
            m.soundLibrary = lib ?? Library();
        });
    }

    float Db(string name) { mixer.GetFloat(name, out float v); return v; }
    /// <summary>
    /// Reads the count of idle sources left in the private CachedAudioSources stack by reflection,
    /// so a drop of one means a source is in use.
    /// </summary>
    static int Pooled(SM m) { return GetField<Stack<JALVIRIOSoundSource>>(m, "CachedAudioSources").Count; }

    [Fact]
    public void VolumeSettingsDriveTheMixerInDecibels()
    {
        Manager();
        foreach (string name in SM.SoundVolumeSettingNames) Assert.Equal(1f, SettingsManager.GetFloat(name));
        Assert.Equal(0f, Db("VolumeMaster"), 3);
        Assert.Equal(-2.499f, Db("VolumeMusic"), 3);

        SettingsManager.SaveSetting("VolumeEffects", 0.5f);
        SettingsManager.SaveSetting("VolumeMusic", 0.1f);
        SettingsManager.SaveSetting("VolumeNotifications", 0.005f);
        // 20·log10(0.5) = -6.021 dB. Music at 0.1 gives -20 plus the -2.499 offset, which is
        // -22.499.
        Assert.Equal(-6.021f, Db("VolumeEffects"), 3);
        Assert.Equal(-22.499f, Db("VolumeMusic"), 3);
        // 20·log10(0.005) would be about -46 dB, yet -80 is expected, so volumes this low are sent
        // to the -80 floor.
        Assert.Equal(-80f, Db("VolumeNotifications"));

        // Writing the mixer directly is overwritten within 0.05 s of frames, which shows the
        // manager reapplies the saved setting.
        mixer.SetFloat("VolumeEffects", 0f);
        EngineLoop.Run(0.05f, 0.02f);
        Assert.Equal(-6.021f, Db("VolumeEffects"), 3);
    }

    [Fact]
    public void OneShotsPlayOnPooledSourcesAndGoBack()
    {
        AudioClip hit = Clip("hit", 0.5f), beep = Clip("beep", 2f);
        SM m = Manager(Library(("Hit", 0.8f, hit)));
        var hand = new GameObject("Hand").transform;
        hand.position = new Vector3(1, 2, 3);
        // An unknown sound name still returns a source, but one that is not playing.
        Assert.False(SM.PlayOneShot2D("Missing", Vector3.zero).thisAudioSource.isPlaying);

        // Library volume 0.8 times the call's 0.5 gives the 0.4 checked below. The 50 and 1 become
        // maxDistance and spatialBlend.
        JALVIRIOSoundSource s = SM.PlayOneShot("Hit", new Vector3(5, 0, 0), hand, 0.5f, 50f, 1f, false, SM.SoundType.Notification);
        AudioSource a = s.thisAudioSource;
        Assert.Equal(m.transform, s.transform.parent);
        Assert.Equal(98, Pooled(m));
        Assert.True(a.isPlaying);
        Assert.Same(hit, a.clip);
        Assert.Equal(new Vector3(5, 0, 0), s.transform.position);
        Assert.Equal((50f, 1f, 0.4f), (a.maxDistance, a.spatialBlend, a.volume));
        Assert.Same(groups[2], a.outputAudioMixerGroup);
        // One frame later the source has moved from its start point to the followed hand.
        EngineLoop.Step(0.1f);
        Assert.Equal(hand.position, s.transform.position);

        // The 0.5 s clip ends within this 1.5 s. The source is then pushed back to the pool,
        // disabled and no longer follows the hand.
        EngineLoop.Run(1.5f, 0.1f);
        Assert.Equal(99, Pooled(m));
        Assert.False(s.enabled || a.enabled || s.followTransform != null);

        JALVIRIOSoundSource s2 = SM.PlayOneShot2D(beep, Vector3.zero, SM.SoundType.Music);
        // The pool hands back the same source just returned, and the 2D call resets spatialBlend
        // to 0 and volume to 1.
        Assert.Same(s, s2);
        Assert.Equal((0f, 1f), (a.spatialBlend, a.volume));
        Assert.Same(groups[1], a.outputAudioMixerGroup);
        Assert.Same(beep, a.clip);
        Assert.True(a.isPlaying);
        // DestroySound returns false and leaves the pool count unchanged. The volume starts fading
        // at once and reaches 0 within 0.1 s, after which the source is disabled.
        Assert.False(s2.DestroySound());
        Assert.Equal(99, Pooled(m));
        Assert.Equal(0.3f, a.volume, 3);
        EngineLoop.Run(0.1f, 0.05f);
        Assert.Equal(0f, a.volume);
        Assert.False(s2.enabled || a.enabled);

        JALVIRIOSoundSource placed = Make<JALVIRIOSoundSource>();
        placed.PlayOnce(beep);
        EngineLoop.Run(1.5f, 0.1f);
        // Replaying restarts the timing: 1.7 s after this call the 2 s clip still plays at full
        // volume, though 3.2 s have passed since the first PlayOnce.
        placed.PlayOnce(beep);
        EngineLoop.Run(1.7f, 0.1f);
        Assert.True(placed.enabled && placed.thisAudioSource.isPlaying && placed.thisAudioSource.volume == 1f);
    }

    [Fact]
    public void ImpactsSoundAgainOnceTheObjectIsReused()
    {
        GameManager.HasWon = false;
        SM m = Manager(Library(("Clang", 1f, Clip("clang", 0.2f))));
        ImpactEffects bottle = Make<ImpactEffects>(i => i.sounds = "Clang");
        var hit = new Collision { relativeVelocity = Vector3.up, contacts = new[] { new ContactPoint(Vector3.zero, Vector3.up, null, null) } };
        // First impact, then a disable and re-enable cycle. The 0.5 s run outlasts the 0.2 s
        // clang, and the count of 98 after the second collision shows that collision took a source
        // again.
        bottle.SendMessage("OnCollisionEnter", hit);
        bottle.gameObject.SetActive(false);
        bottle.gameObject.SetActive(true);
        EngineLoop.Run(0.5f, 0.1f);
        bottle.SendMessage("OnCollisionEnter", hit);
        Assert.Equal(98, Pooled(m));
    }

    [Fact]
    public void ImpactSoundsAreFoundBySortedSurfacePair()
    {
        AudioClip[] clips = { Clip("a", 1), Clip("b", 1) };
        Manager(null, new SM.ImpactSoundArray(SM.SurfaceType.Shoe, SM.SurfaceType.Wood, clips, 0.7f));
        var picked = new HashSet<AudioClip>();
        for (int i = 0; i < 20; i++)
        {
            // Alternating the argument order checks that Wood/Shoe and Shoe/Wood find the single
            // pair registered as Shoe/Wood.
            SM.ImpactSound sound = SM.GetRandomImpactSound(i % 2 == 0 ? SM.SurfaceType.Wood : SM.SurfaceType.Shoe, i % 2 == 0 ? SM.SurfaceType.Shoe : SM.SurfaceType.Wood);
            Assert.Equal(0.7f, sound.volume);
            picked.Add(sound.audioClip);
        }
        // Over 20 draws both clips of the pair are expected to come up.
        Assert.Equal(clips.ToHashSet(), picked);
        // A pair with no registered entry throws instead of returning a default.
        Assert.Throws<System.ArgumentOutOfRangeException>(() => SM.GetRandomImpactSound(SM.SurfaceType.Flesh, SM.SurfaceType.Wood));
    }

    static LevelMusic.Music[] Tracks(string name, int count)
    {
        // Every track is 2 s long with volume 0.5.
        return Enumerable.Range(0, count).Select(i => new LevelMusic.Music { clip = Clip(name + i, 2f), volume = 0.5f }).ToArray();
    }

    [Fact]
    public void LevelMusicPlaysTracksOfItsTypeWithWaitsBetween()
    {
        Manager();
        JALVIRIOSoundSource[] sources = { Make<JALVIRIOSoundSource>(), Make<JALVIRIOSoundSource>() };
        LevelMusic.Music[] pre = Tracks("pre", 3), combat = Tracks("combat", 2);
        Make<LevelMusic>(l => { l.preCombatMusic = pre; l.combatMusic = combat; l.ambientMusic = Tracks("ambient", 2); l.musicSources = sources; });
        AudioSource a = sources[0].thisAudioSource, b = sources[1].thisAudioSource;

        EngineLoop.Step(0.1f);
        AudioClip first = a.clip;
        Assert.Contains(pre, t => t.clip == first);
        // Both music sources play the same pre-combat clip, at the track's 0.5 volume.
        Assert.True(a.isPlaying && b.isPlaying && b.clip == first && a.volume == 0.5f);

        // The 2 s track has long ended, yet nothing plays 11 s later. Within 1.5 s more a
        // different pre-combat track starts, so a wait follows each track.
        EngineLoop.Run(11f, 0.1f);
        Assert.False(a.isPlaying);
        EngineLoop.Run(1.5f, 0.1f);
        Assert.True(a.isPlaying);
        Assert.Contains(pre, t => t.clip == a.clip);
        Assert.NotSame(first, a.clip);

        LevelMusic.SetMusicType(LevelMusic.MusicType.Combat);
        EngineLoop.Step(0.1f);
        AudioClip fight = a.clip;
        Assert.Contains(combat, t => t.clip == fight);
        Assert.True(a.isPlaying && b.clip == fight);
        // Combat waits are shorter: 3.2 s after the switch a different combat track already plays.
        EngineLoop.Run(3.2f, 0.1f);
        Assert.True(a.isPlaying);
        Assert.NotSame(fight, a.clip);

        LevelMusic.SetMusicType(LevelMusic.MusicType.Ambient);
        EngineLoop.Step(0.1f);
        // Switching to ambient stops the source within one frame. Returning to combat brings a
        // combat track back within 31 s.
        Assert.False(a.isPlaying);
        LevelMusic.SetMusicType(LevelMusic.MusicType.Combat);
        EngineLoop.Run(31f, 0.1f);
        Assert.Contains(combat, t => t.clip == a.clip);
    }

    [Fact]
    public void NeonLightsGlowWithTheLoudestOfBandsOneToThree()
    {
        // The band envelopes are static, so they are zeroed here to keep values from earlier tests
        // out of this one.
        foreach (AudioEqualizer.Band band in AudioEqualizer.bands) band.env = 0f;
        Manager();
        var spectrum = new float[512];
        spectrum[0] = 9f;
        spectrum[3] = 0.2f;
        spectrum[10] = 0.3f;
        spectrum[11] = 0.2f;
        // Bins 0 and 200 hold large values so the expected red of 20 can show whether bins outside
        // bands one to three reach the glow.
        spectrum[200] = 9f;
        AudioListener.SetSpectrum(spectrum);
        var material = new Material((Shader)null);
        var renderer = new GameObject("Sign").AddComponent<MeshRenderer>();
        renderer.sharedMaterial = material;
        Make<NeonLights>(n => n.neonRenderer = renderer);

        // The renderer gets its own material instance with emission switched on, leaving the
        // shared asset untouched.
        Assert.NotSame(material, renderer.sharedMaterial);
        Assert.True(renderer.sharedMaterial.IsKeywordEnabled("_EMISSION"));
        EngineLoop.Run(0.3f, 0.05f);
        Assert.Equal(20f, renderer.sharedMaterial.GetColor("_EmissionColor").r, 3);
    }

    /// <summary>
    /// Positions the zone or portal and sizes its BoxCollider, giving an axis-aligned box centred
    /// on center.
    /// </summary>
    static T Box<T>(Vector3 center, Vector3 size) where T : SoundOcclusionZone
    {
        return Make<T>(z =>
        {
            z.transform.position = center;
            z.GetComponent<BoxCollider>().size = size;
        });
    }

    [Fact]
    public void OcclusionZonesRegisterAndFindTheirPortals()
    {
        SoundOcclusionListener listener = Make<SoundOcclusionListener>();
        // Room A spans x -5..5, the door spans 4.5..5.5 and room B spans 6..14. So x 5.4 lies only
        // in the door and x 12 only in room B.
        var roomA = Box<SoundOcclusionZone>(Vector3.zero, new Vector3(10, 4, 10));
        var door = Box<SoundOcclusionPortal>(new Vector3(5, 0, 0), new Vector3(1, 3, 2));
        var roomB = Box<SoundOcclusionZone>(new Vector3(10, 0, 0), new Vector3(8, 4, 10));
        Box<SoundOcclusionPortal>(new Vector3(50, 0, 0), Vector3.one);
        var shut = Box<SoundOcclusionPortal>(new Vector3(-5, 0, 0), Vector3.one);
        shut.enabled = false;

        Vector3[] spots = { Vector3.zero, new Vector3(5.4f, 0, 0), new Vector3(12, 0, 0) };
        SoundOcclusionZone[] expected = { roomA, door, roomB };
        for (int i = 0; i < spots.Length; i++)
        {
            listener.transform.position = spots[i];
            EngineLoop.Step(0.1f);
            Assert.Same(expected[i], listener.CurrentSoundOcclusionZone);
        }
        roomB.enabled = false;
        EngineLoop.Step(0.1f);
        // With room B disabled, the listener at x 12 is in no enabled zone.
        Assert.Null(listener.CurrentSoundOcclusionZone);

        roomA.FindTouchingZones();
        // Only the door touches room A. The portal at x 50 is far off, the one at x -5 overlaps
        // but is disabled, and room B starts at x 6.
        Assert.Equal(new SoundOcclusionZone[] { door }, roomA.touchingZones);
    }

    [Fact]
    public void SinkDrainsOnceItsPlugMoves()
    {
        AudioClip drain = Clip("drain", 3f);
        SM m = Manager(Library(("Drain", 1f, drain)));
        var plug = new GameObject("Plug").transform;
        plug.position = new Vector3(0, 1, 0);
        ToiletSinkWater water = Make<ToiletSinkWater>(w => { w.plug = plug; w.sinkDrainSound = "Drain"; w.transform.position = new Vector3(0, 1, 0); });
        // Counts sources under the manager playing the drain clip, so a result of exactly one
        // means the drain sound did not start twice.
        int Draining() { return m.GetComponentsInChildren<AudioSource>().Count(a => a.isPlaying && a.clip == drain); }

        plug.position += new Vector3(0.05f, 0, 0);
        EngineLoop.Step(0.1f);
        // A 0.05 shift of the plug does not start draining, but a total shift of 0.25 does.
        Assert.Equal(0, Draining());
        plug.position += new Vector3(0.2f, 0, 0);
        EngineLoop.Step(0.1f);
        Assert.Equal(1, Draining());
        plug.position += new Vector3(1, 0, 0);
        EngineLoop.Run(2.5f, 0.1f);
        Assert.Equal(1, Draining());
        // After 2.5 s the water has dropped from y 1 into 0.82..0.92. It is destroyed 2.7 s later,
        // and a destroyed Unity object compares equal to null.
        Assert.InRange(water.transform.position.y, 0.82f, 0.92f);
        EngineLoop.Run(2.7f, 0.1f);
        Assert.True(water == null);
    }

    [Fact]
    public void MusicChangerCyclesItsClipsOnM()
    {
        AudioClip[] clips = { Clip("a", 60), Clip("b", 60), Clip("c", 60) };
        AudioSource[] sources = { new GameObject("L").AddComponent<AudioSource>(), new GameObject("R").AddComponent<AudioSource>() };
        MusicChanger changer = Make<MusicChanger>(c => { c.clips = clips; c.sources = sources; });
        EngineLoop.Step(0.1f);
        int index = changer.currentIndex;
        Assert.False(sources[0].isPlaying);
        for (int i = 1; i <= 3; i++)
        {
            EngineLoop.SetKey(KeyCode.M, true);
            EngineLoop.Step(0.1f);
            EngineLoop.SetKey(KeyCode.M, false);
            EngineLoop.Step(0.1f);
            // Each press and release of M advances the index by one and wraps. For example,
            // starting at index 2, the first press plays clips[0] on both sources.
            AudioClip expected = clips[(index + i) % 3];
            Assert.True(sources.All(s => s.isPlaying && s.clip == expected));
        }
    }
}
