using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using System;
using System.Linq;

/// <summary>
/// Singleton that maps volume settings onto the mixer, keeps a pool of reusable sound sources and
/// looks up impact clips by surface pair.
/// </summary>
public class JALVIRIOSoundManager : MonoBehaviour
{
    private const float MusicVolumeMod = 0.75f;
    /// <summary>
    /// Number of pooled sources created in Awake; the pool grows past this when it runs dry.
    /// </summary>
    private const int StartingCachedAudioSources = 100;

    public enum SoundType : int
    {
        Effect = 0,
        Music = 1,
        Notification = 2
    }

    public enum SurfaceType : int
    {
        Default,
        MetalHard,
        MetalSoft,
        MetalGrate,
        Wood,
        Carpet,
        China,
        Glass,
        Shoe,
        Dirt,
        Rock,
        Flesh
    }

    [Serializable]
    public class ImpactSoundArray
    {
        public SurfaceType surfaceType1 = SurfaceType.MetalHard;
        public SurfaceType surfaceType2 = SurfaceType.Shoe;
        public AudioClip[] audioClip;
        public float volume = 1.0f;

        public ImpactSoundArray(SurfaceType p_surfaceType1, SurfaceType p_surfaceType2, AudioClip[] p_audioClip, float p_volume)
        {
            surfaceType1 = p_surfaceType1;
            surfaceType2 = p_surfaceType2;
            audioClip = p_audioClip;
            volume = p_volume;
        }
    }

    [Serializable]
    public class ImpactSound
    {
        public SurfaceType surfaceType1 = SurfaceType.MetalHard;
        public SurfaceType surfaceType2 = SurfaceType.Shoe;
        public AudioClip audioClip;
        public float volume = 1.0f;

        public ImpactSound(SurfaceType p_surfaceType1, SurfaceType p_surfaceType2, AudioClip p_audioClip, float p_volume)
        {
            surfaceType1 = p_surfaceType1;
            surfaceType2 = p_surfaceType2;
            audioClip = p_audioClip;
            volume = p_volume;
        }
    }

    [Serializable]
    public struct SurfaceTypePair
    {
        public SurfaceType type1;
        public SurfaceType type2;
        
        public SurfaceTypePair(SurfaceType p_type1, SurfaceType p_type2)
        {
            type1 = p_type1;
            type2 = p_type2;
        }
    }

    public AudioMixerGroup                  defaultAudioMixerGroup;
    public AudioMixerGroup[]                soundTypeMixers;
    /// <summary>
    /// Static copy so sound sources can choose a mixer group by SoundType index without a reference
    /// to the manager.
    /// </summary>
    public static AudioMixerGroup[]         SoundTypeMixers;
    public SurfaceType                      defaultSurfaceType = SurfaceType.Dirt;
    public ImpactSoundArray[]               impactSounds;
    public SoundLibrary                     soundLibrary;
    
    // This makes the assumption that Unity serializes classes in the same generated order as they are
    // defined in the file. So we can bind the volume settings by index rather than name strings.
    public static string[] SoundVolumeSettingNames = {
        "VolumeMaster",
        "VolumeEffects",
        "VolumeMusic",
        "VolumeNotifications"
    };

    void Awake()
    {
        Instance = this;
        SoundTypeMixers = soundTypeMixers;
        if (GetComponent<AudioEqualizer>() == null) { gameObject.AddComponent<AudioEqualizer>(); }

        // Each volume setting gets a default of 1, a change handler, and an immediate push of its
        // stored value to the mixer.
        for (int i = 0; i < SoundVolumeSettingNames.Length; ++i)
        {
            SettingsManager.SetDefaultSetting(SoundVolumeSettingNames[i], 1.0f);
            SettingsManager.RegisterHandler(SoundVolumeSettingNames[i], SettingsChanged);
            SettingsChanged(SoundVolumeSettingNames[i], null, SettingsManager.GetFloat(SoundVolumeSettingNames[i]));
        }
        
        if (soundLibrary)
        {
            SoundLibrary.InitRuntime(soundLibrary);
        }

        // The map is static, so it is cleared to drop entries left from an earlier instance.
        ImpactSoundsMap.Clear();

		// Pre-populate some number of audio source components which are pulled from and disabled between calls
		for (int i = 0; i < StartingCachedAudioSources; ++i) 
        {
			GameObject go = new GameObject();
			go.transform.parent = this.transform;

			AudioSource audioSource = go.AddComponent<AudioSource>();
			JALVIRIOSoundSource jalvirioSoundSource = go.AddComponent<JALVIRIOSoundSource>();

			audioSource.enabled = false;
			jalvirioSoundSource.enabled = false;

			CachedAudioSources.Push(jalvirioSoundSource);
		}

        Array surfaceTypes = Enum.GetValues(typeof(SurfaceType));

        // Only pairs with outer <= inner are created, so lookups must put the smaller surface
        // first.
        for (int outer = 0; outer < surfaceTypes.Length; ++outer) 
        {
            for (int inner = outer; inner < surfaceTypes.Length; ++inner)
            {
                ImpactSoundsMap[new SurfaceTypePair((SurfaceType)outer, (SurfaceType)inner)] = new List<ImpactSound>(16);
            }
        }
        
        for (int i = 0; i < impactSounds.Length; ++i)
        {
            for (int j = 0; j < impactSounds[i].audioClip.Length; ++j)
            {
                // Both orders of a configured pair land in one list, keyed with the smaller type
                // first.
                ImpactSoundsMap[new SurfaceTypePair(
                    (SurfaceType)Mathf.Min((int)impactSounds[i].surfaceType1, (int)impactSounds[i].surfaceType2),
                    (SurfaceType)Mathf.Max((int)impactSounds[i].surfaceType1, (int)impactSounds[i].surfaceType2))
                ].Add(new ImpactSound(impactSounds[i].surfaceType1, impactSounds[i].surfaceType2,
                impactSounds[i].audioClip[j], impactSounds[i].volume));
            }
        }
    }

    void OnEnable()
    {
        Instance = this;
    }

    // Unclear what mechanism is being used to allow us to set the volume to the levels in which the setting demands as, but this is a stopgap.
    private IEnumerator Start()
    {
        // Waits one frame and then reapplies all volumes to the mixer.
        yield return null;
        NewLevel();
    }

    /// <summary>
    /// Reapplies every stored volume setting to the mixer; does nothing when no manager exists.
    /// </summary>
    public static void NewLevel()
    {
        if (Instance)
        {
            for (int i = 0; i < SoundVolumeSettingNames.Length; ++i)
            {
                Instance.SettingsChanged(SoundVolumeSettingNames[i], null, SettingsManager.GetFloat(SoundVolumeSettingNames[i]));
            }
        }
    }

    public static SurfaceType DefaultSurfaceType
    {
        get { return Instance.defaultSurfaceType; }
    }

    /// <summary>
    /// Throws if no clip is configured for the pair, because Random.Range(0, 0) returns 0 and
    /// indexes an empty list.
    /// </summary>
    public static ImpactSound GetRandomImpactSound(SurfaceType surfaceType1, SurfaceType surfaceType2)
    {
        if (surfaceType2 < surfaceType1)
        {
            SurfaceType temp = surfaceType1;
            surfaceType1 = surfaceType2;
            surfaceType2 = temp;
        }
        
        List<ImpactSound> impacts = ImpactSoundsMap[new SurfaceTypePair(surfaceType1, surfaceType2)];

        return impacts[UnityEngine.Random.Range(0, impacts.Count)];
    }

    //------------------------------------------------------*
    // PlayOneShot overloads - these are to make it simple *
    //----------------------------------------------------*

    /* PlayOneShot overloads that use more limited methods to play sounds.
     * In some cases, we already have the AudioClip in hand and want to use it directly instead of addressing it with a string.
     * In other cases, we want the overload to also make the sound 2D instead of 3D by using 0 as the spatial blend.
    */
    public static JALVIRIOSoundSource PlayOneShot(string soundName, Vector3 position, JALVIRIOSoundManager.SoundType soundType = SoundType.Effect)
    {
        return PlayOneShot(SoundLibrary.GetSound(soundName), position, null, 1.0f, 200.0f, 1.0f, false, soundType);
    }

    public static JALVIRIOSoundSource PlayOneShot2D(string soundName, Vector3 position, JALVIRIOSoundManager.SoundType soundType = SoundType.Effect)
    {
        return PlayOneShot(SoundLibrary.GetSound(soundName), position, null, 1.0f, 200.0f, 0.0f, false, soundType);
    }

    public static JALVIRIOSoundSource PlayOneShot(AudioClip clip, Vector3 position, JALVIRIOSoundManager.SoundType soundType = SoundType.Effect)
    {
        return PlayOneShot(clip, position, null, 1.0f, 200.0f, 1.0f, false, soundType);
    }

    public static JALVIRIOSoundSource PlayOneShot2D(AudioClip clip, Vector3 position, JALVIRIOSoundManager.SoundType soundType = SoundType.Effect)
    {
        return PlayOneShot(clip, position, null, 1.0f, 200.0f, 0.0f, false, soundType);
    }

    // uses a cached audio source - do not store the passed in audio source. attachTo transform attached can be null.
    public static JALVIRIOSoundSource PlayOneShot(string soundName, Vector3 position, Transform attachTo,
        float volume = 1.0f, float maxDistance = 200.0f, float spatialBlend = 1.0f, bool soundOcclusion = false, JALVIRIOSoundManager.SoundType soundType = SoundType.Effect)
    {
        float typeModifier = 1.0f;
        return PlayOneShot(SoundLibrary.GetSound(soundName), position, attachTo, volume * typeModifier, maxDistance, spatialBlend, soundOcclusion, soundType);
    }

    /// <summary>
    /// Takes a pooled source, or makes a new one when the pool is empty, resets its position,
    /// range, blend and pitch, then plays once.
    /// </summary>
    public static JALVIRIOSoundSource PlayOneShot(SoundLibrary.Sound sound, Vector3 position, Transform attachTo,
        float volume = 1.0f, float maxDistance = 200.0f, float spatialBlend = 1.0f, bool soundOcclusion = false, JALVIRIOSoundManager.SoundType soundType = SoundType.Effect)
    {
        if (Instance == null)
        {
            return null; // probably at a menu screen  - sound library not set up yet!
        }

		AudioSource source = null;
        JALVIRIOSoundSource jalvirioSoundSource = null;

		if (Instance.CachedAudioSources.Count > 0) 
        {
            jalvirioSoundSource = Instance.CachedAudioSources.Pop();
            source = jalvirioSoundSource.thisAudioSource;
        } 
        else 
		{
			GameObject go = new GameObject();
			go.transform.parent = Instance.transform;

			source = go.AddComponent<AudioSource>();
			jalvirioSoundSource = go.AddComponent<JALVIRIOSoundSource>();
		}
        source.transform.position = position;
        source.maxDistance = maxDistance;
        source.spatialBlend = spatialBlend; //SB how much is sound affected by 3d postition (0.0 - 1.0, as in 0+100%)
        // The default group is assigned first and then replaced by SetMixer with the group for
        // soundType.
        source.outputAudioMixerGroup = Instance.defaultAudioMixerGroup;
        source.pitch = 1.0f;
        source.enabled = true;

        jalvirioSoundSource.enabled = true; // needs to be updated it's position every frame, to handle possible transform attachment (to move with a model)
		jalvirioSoundSource.type = soundType;

		jalvirioSoundSource.SetMixer();
        jalvirioSoundSource.PlayOnce(volume, attachTo, sound);
	    return jalvirioSoundSource;
    }

    // this one assumes the AudioClip is in hand and we want to use it directly. do not store the passed in audio source.
    public static JALVIRIOSoundSource PlayOneShot(AudioClip clip, Vector3 position, Transform attachTo,
        float volume = 1.0f, float maxDistance = 200.0f, float spatialBlend = 1.0f, bool soundOcclusion = false, JALVIRIOSoundManager.SoundType soundType = SoundType.Effect)
    {
        if (Instance == null)
        {
            return null; // probably at a menu screen  - sound library not set up yet!
        }

        AudioSource source = null;
        JALVIRIOSoundSource jalvirioSoundSource = null;

        if (Instance.CachedAudioSources.Count > 0)
        {
            jalvirioSoundSource = Instance.CachedAudioSources.Pop();
            source = jalvirioSoundSource.thisAudioSource;
        }
        else
        {
            GameObject go = new GameObject();
            go.transform.parent = Instance.transform;

            source = go.AddComponent<AudioSource>();
            jalvirioSoundSource = go.AddComponent<JALVIRIOSoundSource>();
        }
        source.transform.position = position;
        source.maxDistance = maxDistance;
        source.spatialBlend = spatialBlend; //SB how much is sound affected by 3d postition (0.0 - 1.0, as in 0+100%)
        source.outputAudioMixerGroup = Instance.defaultAudioMixerGroup;
        source.pitch = 1.0f;
        source.enabled = true;

        jalvirioSoundSource.enabled = true; // needs to be updated it's position every frame, to handle possible transform attachment (to move with a model)
        jalvirioSoundSource.type = soundType;

        jalvirioSoundSource.SetMixer();
        jalvirioSoundSource.PlayOnce(volume, attachTo, clip);
        return jalvirioSoundSource;
    }


    /// <summary>
    /// Adds the audio source to the soundSourceCache so it can be re-used.
    /// Previously this would destroy the component.
    /// </summary>
    /// <param name="jalvirioSoundSource">The audio source component.</param>
    public static void PushAudioSourceToCache(JALVIRIOSoundSource jalvirioSoundSource)
    {
        jalvirioSoundSource.followTransform = null;
        Instance.CachedAudioSources.Push(jalvirioSoundSource);
    }

    // A settings setter function that binds to events related to our given volume setting
    // and adjusts the volume of the given mixer thus.
    public void SettingsChanged(string settingName, object oldValue, object newValue)
    {
        // The game's val to Unity audio mixer val conversions were absolutely hamstrung by creating a mod to the Music volume
        // which was carrying over even to the menus.
        if (settingName == "VolumeMusic") 
        {
            // Music is cut to 75% before the dB conversion, so a setting of 1.0 gives about -2.5
            // dB.
            defaultAudioMixerGroup.audioMixer.SetFloat(settingName, LinearToDb((float)newValue * MusicVolumeMod));
            
        }
        else 
        {
            defaultAudioMixerGroup.audioMixer.SetFloat(settingName, LinearToDb((float)newValue));
        }
    }

    // Utility function to convert linear representations of audio data or control values to decibels. The Unity AudioMixer
    // slider controls work in dB units - but our variables are linear (0-1). This function performs the conversion.
    // Note the clamping of very low linear values to a fixed level (which is equivalent to the 'off' position of an attenuator):
    public static float LinearToDb(float linearVolume) 
    {
        float result;
        if (linearVolume <= 0.01f)
        {
            result = -80.0f;
        }
        else
        {
            result = 20.0f * Mathf.Log10(linearVolume);
        }
        return result;
    } 

    // The inverse function - converting from dB units to linear:
    public static float DbToLinear(float decibels)
    {
        float result;
        if (decibels <= -80.0f)
        {
            result = 0.0f;
        }
        else
        {
            result = Mathf.Pow(10.0f, decibels / 20.0f);
        }
        return result;
    }

    // source pool - useful to cache and enable / disable sounds that don't get built into the scene / level, allowing us to
    // preplace more sound emitters than tend to be used
    private Stack<JALVIRIOSoundSource> CachedAudioSources = new Stack<JALVIRIOSoundSource>(StartingCachedAudioSources);

	private static Dictionary<SurfaceTypePair, List<ImpactSound>> ImpactSoundsMap = new Dictionary<SurfaceTypePair, List<ImpactSound>>(100);

    private static JALVIRIOSoundManager Instance;
}
