using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Asset holding the game's named sounds. JALVIRIOSoundManager installs one with InitRuntime;
/// every lookup after that is static, by name or by index into sounds.
/// </summary>
public class SoundLibrary : ScriptableObject
{
    [Serializable]
    public class Sound
    {
        public string name;
        /// <summary>
        /// One clip is picked at random each time the sound is prepared.
        /// </summary>
        public AudioClip[] clips;
        [Range(0f, 1f)]
        public float volume = 1.0f;
    }

    public Sound[] sounds;

    /// <summary>
    /// Returned for an index outside the library, so callers can still read its volume of 1.
    /// </summary>
    private static readonly Sound NoSound = new Sound();

    private static SoundLibrary Runtime;
    private static Dictionary<string, int> SoundIndices = new Dictionary<string, int>(256);

    /// <summary>
    /// Makes the library the one all static lookups use; with duplicate names the first wins.
    /// </summary>
    public static void InitRuntime(SoundLibrary library)
    {
        Runtime = library;
        SoundIndices.Clear();

        if (library == null || library.sounds == null)
        {
            return;
        }

        for (int i = 0; i < library.sounds.Length; ++i)
        {
            Sound sound = library.sounds[i];
            if (sound != null && !string.IsNullOrEmpty(sound.name) && !SoundIndices.ContainsKey(sound.name))
            {
                SoundIndices[sound.name] = i;
            }
        }
    }

    /// <summary>
    /// -1 for an unknown name or when no library is installed.
    /// </summary>
    public static int SoundIndexFromName(string soundName)
    {
        int index;
        if (Runtime != null && !string.IsNullOrEmpty(soundName) && SoundIndices.TryGetValue(soundName, out index))
        {
            return index;
        }
        return -1;
    }

    /// <summary>
    /// Null for an unknown name.
    /// </summary>
    public static Sound GetSound(string soundName)
    {
        int index = SoundIndexFromName(soundName);
        return index >= 0 ? Runtime.sounds[index] : null;
    }

    /// <summary>
    /// Never null: an index outside the library (such as -1) gives an empty sound of volume 1.
    /// </summary>
    public static Sound GetSound(int index)
    {
        if (Runtime == null || Runtime.sounds == null || index < 0 || index >= Runtime.sounds.Length || Runtime.sounds[index] == null)
        {
            return NoSound;
        }
        return Runtime.sounds[index];
    }

    public static AudioClip GetClip(int index)
    {
        return PickClip(GetSound(index));
    }

    public static AudioClip GetClip(string soundName)
    {
        return PickClip(GetSound(soundName));
    }

    public static void PrepareSourceForSound(int index, JALVIRIOSoundSource source)
    {
        PrepareSourceForSound(GetSound(index), source);
    }

    /// <summary>
    /// Puts one of the sound's clips on the source's AudioSource at the sound's volume; a sound
    /// with no clips leaves the source without one, so it does not play.
    /// </summary>
    public static void PrepareSourceForSound(Sound sound, JALVIRIOSoundSource source)
    {
        if (sound == null)
        {
            return;
        }

        source.thisAudioSource.clip = PickClip(sound);
        source.SetSourceVolume(sound.volume);
    }

    private static AudioClip PickClip(Sound sound)
    {
        if (sound == null || sound.clips == null || sound.clips.Length == 0)
        {
            return null;
        }
        return sound.clips[UnityEngine.Random.Range(0, sound.clips.Length)];
    }
}
