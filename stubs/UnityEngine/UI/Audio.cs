// Stand-in for the Unity engine: audio (AudioClip, AudioSource, AudioListener, AudioMixer); nothing is heard.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }
    public enum FFTWindow { Rectangular = 0, Triangle = 1, Hamming = 2, Hanning = 3, Blackman = 4, BlackmanHarris = 5 }

    public sealed class AudioClip : Object
    {
        int samplesValue, channelsValue, frequencyValue;

        AudioClip() { }

        /// <summary>A silent clip of the given number of samples; its length is samples / frequency seconds.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samplesValue = lengthSamples, channelsValue = channels, frequencyValue = frequency };
        }

        public float length { get { return frequencyValue > 0 ? samplesValue / (float)frequencyValue : 0f; } }
        public int samples { get { return samplesValue; } }
        public int channels { get { return channelsValue; } }
        public int frequency { get { return frequencyValue; } }
    }

    /// <summary>Plays (in Time.time times pitch) until its clip's length has passed, or until Stop when looping.</summary>
    public sealed class AudioSource : Behaviour
    {
        const float DelaySampleRate = 44100f;

        AudioClip clipValue;
        float pitchValue = 1f;
        bool playing, paused;
        float anchorTime, anchorPosition, pausedPosition;
        float oneShotsEndTime = float.NegativeInfinity;

        float volumeValue = 1f;

        public float volume { get { return volumeValue; } set { volumeValue = Mathf.Clamp01(value); } }
        public bool loop;
        public bool mute;
        public bool playOnAwake = true;
        public float spatialBlend;
        public float minDistance = 1f;
        public float maxDistance = 500f;
        public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;
        public float dopplerLevel = 1f;
        public float spread;
        public int priority = 128;
        public AudioMixerGroup outputAudioMixerGroup;

        /// <summary>Setting another clip stops the source.</summary>
        public AudioClip clip
        {
            get { return clipValue; }
            set
            {
                if (ReferenceEquals(value, clipValue)) return;
                Stop();
                clipValue = value;
            }
        }

        public float pitch
        {
            get { return pitchValue; }
            set
            {
                if (!playing || paused)
                {
                    pitchValue = value;
                    return;
                }
                float position = Position();
                pitchValue = value;
                Anchor(position);
            }
        }

        float Position()
        {
            if (!playing) return 0f;
            if (paused) return pausedPosition;
            return anchorPosition + (Time.time - anchorTime) * pitchValue;
        }

        void Anchor(float position)
        {
            anchorTime = Time.time;
            anchorPosition = position;
            pausedPosition = position;
        }

        bool ClipPlaying()
        {
            if (!playing || clipValue == null) return false;
            return loop || Position() < clipValue.length;
        }

        public bool isPlaying
        {
            get
            {
                if (!isActiveAndEnabled) return false;
                if (!paused && Time.time < oneShotsEndTime) return true;
                return ClipPlaying() && !paused;
            }
        }

        /// <summary>The position in the clip, in seconds.</summary>
        public float time
        {
            get
            {
                if (clipValue == null || clipValue.length <= 0f) return 0f;
                float position = Mathf.Max(0f, playing ? Position() : pausedPosition);
                return loop ? position % clipValue.length : Mathf.Min(position, clipValue.length);
            }
            set { Anchor(value); }
        }

        /// <summary>Plays from the start, or from the time set while the source was stopped.</summary>
        public void Play()
        {
            if (clipValue == null) return;
            float start = playing ? 0f : pausedPosition;
            playing = true;
            paused = false;
            Anchor(start);
        }

        /// <summary>Plays after a delay given in samples at 44.1 kHz.</summary>
        public void Play(ulong delay)
        {
            Play();
            if (playing) Anchor(Position() - (delay / DelaySampleRate) * pitchValue);
        }

        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null || pitchValue <= 0f) return;
            oneShotsEndTime = Mathf.Max(oneShotsEndTime, Time.time + clip.length / pitchValue);
        }

        public void Stop()
        {
            playing = false;
            paused = false;
            oneShotsEndTime = float.NegativeInfinity;
            Anchor(0f);
        }

        public void Pause()
        {
            if (paused || !playing) return;
            pausedPosition = Position();
            paused = true;
        }

        public void UnPause()
        {
            if (!paused) return;
            paused = false;
            Anchor(pausedPosition);
        }
    }

    public sealed class AudioListener : Behaviour
    {
        static float[] spectrum;

        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }

        /// <summary>Stand-in only: the spectrum GetSpectrumData reports (there is no audio device; zeros otherwise).</summary>
        public static void SetSpectrum(float[] values) { spectrum = values != null ? (float[])values.Clone() : null; }

        /// <summary>
        /// channel and window are ignored and any array length is accepted; Unity applies the
        /// window and needs a power-of-two length from 64 to 8192.
        /// </summary>
        public static void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            for (int i = 0; i < samples.Length; i++)
                samples[i] = spectrum != null && i < spectrum.Length ? spectrum[i] : 0f;
        }

        static void ResetStatics()
        {
            spectrum = null;
            volume = 1f;
            pause = false;
        }
    }
}

namespace UnityEngine.Audio
{
    /// <summary>Keeps the exposed parameters set on it.</summary>
    public class AudioMixer : Object
    {
        Dictionary<string, float> floats = new Dictionary<string, float>();

        public AudioMixer() { }
        public AudioMixer(string name) { this.name = name; }

        /// <summary>
        /// Accepts any name and returns true, whereas Unity returns false unless the name is an
        /// exposed parameter of the mixer.
        /// </summary>
        public bool SetFloat(string name, float value)
        {
            floats[name] = value;
            return true;
        }

        /// <summary>
        /// A name that was never set returns false here, whereas Unity returns true with the
        /// current value for any exposed parameter.
        /// </summary>
        public bool GetFloat(string name, out float value) { return floats.TryGetValue(name, out value); }
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixerGroup() { }
        public AudioMixerGroup(AudioMixer mixer, string name)
        {
            audioMixer = mixer;
            this.name = name;
        }

        public AudioMixer audioMixer { get; private set; }
    }
}
