using UnityEngine;

/// <summary>
/// Follows the spectrum of what is playing: each band's env is an envelope of the level in one
/// frequency range, rising at once and falling off slowly. Other scripts read the static bands.
/// </summary>
public class AudioEqualizer : MonoBehaviour
{
    /// <summary>
    /// A power of two; with 512 bins each bin covers about 47 Hz at a 48 kHz output.
    /// </summary>
    private const int SpectrumSize = 512;

    /// <summary>
    /// Fraction of the gap to a lower level closed per second.
    /// </summary>
    private const float EnvReleaseSpeed = 4.0f;

    public class Band
    {
        public int startBin;
        public int endBin;
        public float env;

        public Band(int startBin, int endBin)
        {
            this.startBin = startBin;
            this.endBin = endBin;
        }
    }

    /// <summary>
    /// Bass, low mids, mids, high mids and highs, each four times as wide as the one before. They
    /// exist before any equalizer runs, so readers see silence rather than nothing.
    /// </summary>
    public static Band[] bands = new Band[]
    {
        new Band(0, 2),
        new Band(2, 8),
        new Band(8, 32),
        new Band(32, 128),
        new Band(128, SpectrumSize)
    };

    /// <summary>
    /// Scale readers apply to env; set from envMultiplier while an equalizer is enabled.
    /// </summary>
    public static float EnvMultiplier = 1.0f;

    public float envMultiplier = 1.0f;

    private float[] spectrum = new float[SpectrumSize];

    void Update()
    {
        EnvMultiplier = envMultiplier;

        AudioListener.GetSpectrumData(spectrum, 0, FFTWindow.BlackmanHarris);

        float release = Mathf.Clamp01(EnvReleaseSpeed * Time.unscaledDeltaTime);

        for (int b = 0; b < bands.Length; ++b)
        {
            Band band = bands[b];

            float level = 0.0f;
            for (int i = band.startBin; i < band.endBin; ++i)
            {
                level += spectrum[i];
            }

            band.env = (level >= band.env) ? level : Mathf.Lerp(band.env, level, release);
        }
    }
}
