using UnityEngine;
using System;
using System.Globalization;

/// <summary>
/// Owns Time.timeScale: set at once or eased over unscaled seconds. Its state is static; the
/// component only drives the easing and the FPS readout each frame.
/// </summary>
public class TimeScaleManager : MonoBehaviour
{
    public delegate void TimeScaleCallback();

    // Fired when the time scale drops below 1 (slow) and when it is back at 1 (normal).
    public static TimeScaleCallback TimeNormalCallbacks;
    public static TimeScaleCallback TimeSlowCallbacks;

    // The scale being eased towards, or already reached.
    public static float DesiredTimeScale = 1f;

    public static bool ShowFPS;
    public static string CurrentSmoothFPSString = string.Empty;

    private const float FPSSmoothing = 0.1f;

    private static float transitionFrom = 1f;
    private static float transitionTime;
    private static float transitionElapsed;
    private static bool timeIsSlow;
    private static float smoothDeltaTime = 1f / 60f;

    /// <summary>
    /// Real frame time that stops while the game is paused, for timers that should ignore slow
    /// motion.
    /// </summary>
    public static float UnscaledUnPausedDeltaTime
    {
        get { return GameManager.Paused ? 0f : Time.unscaledDeltaTime; }
    }

    public static void SetTimeScale(float scale)
    {
        SetTimeScale(scale, 0f);
    }

    /// <summary>
    /// A transition time of 0 or less applies the scale at once.
    /// </summary>
    public static void SetTimeScale(float scale, float transitionTime)
    {
        DesiredTimeScale = scale;
        transitionFrom = Time.timeScale;
        TimeScaleManager.transitionTime = transitionTime;
        transitionElapsed = 0f;

        if (transitionTime <= 0f)
        {
            ApplyTimeScale(scale);
        }
    }

    /// <summary>
    /// The local date and time, e.g. 2016-05-04_21-30-05_0042 for a file name (with milliseconds,
    /// as screenshots are named) or 2016-05-04 21:30:05 for display.
    /// </summary>
    public static string GetTimeString(bool forFileName)
    {
        DateTime now = DateTime.Now;
        if (forFileName)
        {
            return now.ToString("yyyy-MM-dd_HH-mm-ss", CultureInfo.InvariantCulture) + "_" + now.Millisecond.ToString("0000", CultureInfo.InvariantCulture);
        }
        return now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
    }

    void Update()
    {
        // DesiredTimeScale may also be set directly; with no transition running it is applied at once.
        float scale = DesiredTimeScale;
        if (transitionElapsed < transitionTime)
        {
            transitionElapsed += Time.unscaledDeltaTime;
            // The last step lands on the desired scale exactly.
            if (transitionElapsed < transitionTime)
            {
                scale = Mathf.Lerp(transitionFrom, DesiredTimeScale, transitionElapsed / transitionTime);
            }
        }

        if (Time.timeScale != scale)
        {
            ApplyTimeScale(scale);
        }

        smoothDeltaTime = Mathf.Lerp(smoothDeltaTime, Time.unscaledDeltaTime, FPSSmoothing);
        if (ShowFPS && smoothDeltaTime > 0f)
        {
            CurrentSmoothFPSString = Mathf.RoundToInt(1f / smoothDeltaTime).ToString(CultureInfo.InvariantCulture) + " FPS";
        }
    }

    private static void ApplyTimeScale(float scale)
    {
        Time.timeScale = scale;

        bool slow = scale < 1f;
        if (slow != timeIsSlow)
        {
            timeIsSlow = slow;
            TimeScaleCallback callbacks = slow ? TimeSlowCallbacks : TimeNormalCallbacks;
            if (callbacks != null)
            {
                callbacks();
            }
        }
    }
}
