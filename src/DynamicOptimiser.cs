using UnityEngine;

/// <summary>
/// While GraphicsManager.UseDynamicOptimiser is on, watches the frame time and lowers graphics
/// quality one level at a time while frames stay slow. The lowered qualities are applied but not
/// saved.
/// </summary>
public class DynamicOptimiser : MonoBehaviour
{
    /// <summary>
    /// Frames longer than this (below about 45 frames per second) count as slow.
    /// </summary>
    private const float SlowFrameTime = 1.0f / 45.0f;

    /// <summary>
    /// Slow time, less the fast time in between, needed before the next level.
    /// </summary>
    private const float SlowTimeBeforeNextLevel = 3.0f;

    /// <summary>
    /// Level n sets LevelOptions[n - 1] to LevelQualities[n - 1]. Shadows and texture resolution
    /// go down as their number goes up; the other options are off at 0.
    /// </summary>
    private static readonly short[] LevelOptions =
    {
        GraphicsManager.MotionBlur,
        GraphicsManager.AntiAliasing,
        GraphicsManager.DynamicReflections,
        GraphicsManager.Bloom,
        GraphicsManager.Shadows,
        GraphicsManager.Shadows
    };
    private static readonly int[] LevelQualities = { 0, 0, 0, 0, 1, 2 };

    /// <summary>
    /// 0 is no reduction.
    /// </summary>
    public static int OptimisationLevel = 0;

    /// <summary>
    /// Set during a frame of heavy one-off work; the next frame's time, which holds that work, is
    /// not counted.
    /// </summary>
    public static bool IgnoreFrame = false;

    private bool skipFrame;
    private float slowTime;

    void Update()
    {
        if (skipFrame)
        {
            skipFrame = false;
            return;
        }

        if (!GraphicsManager.UseDynamicOptimiser)
        {
            slowTime = 0.0f;
            return;
        }

        float frameTime = Time.unscaledDeltaTime;
        if (frameTime > SlowFrameTime)
        {
            slowTime += frameTime;
        }
        else
        {
            slowTime = Mathf.Max(0.0f, slowTime - frameTime);
        }

        if (slowTime >= SlowTimeBeforeNextLevel)
        {
            slowTime = 0.0f;

            // Levels that would change nothing, because the option is already that low, are
            // passed over.
            while (OptimisationLevel < LevelOptions.Length)
            {
                OptimisationLevel++;
                if (LowerQuality(LevelOptions[OptimisationLevel - 1], LevelQualities[OptimisationLevel - 1]))
                {
                    break;
                }
            }
        }
    }

    void LateUpdate()
    {
        if (IgnoreFrame)
        {
            IgnoreFrame = false;
            skipFrame = true;
        }
    }

    private static bool LowerQuality(short graphicsOptionID, int quality)
    {
        GraphicsManager.GraphicsOption option;
        if (!GraphicsManager.GraphicsOptions.TryGetValue(graphicsOptionID, out option))
        {
            return false;
        }

        bool higherIsLower = (graphicsOptionID == GraphicsManager.Shadows || graphicsOptionID == GraphicsManager.TextureResolution);
        if (higherIsLower ? (quality <= option.quality) : (quality >= option.quality))
        {
            return false;
        }

        option.ApplyQuality(quality);
        return true;
    }
}
