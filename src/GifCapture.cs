/*
 * Records the last ten seconds of camera output into a ring buffer of 200 render textures at 20
 * frames per second, skipping time spent paused. OnRenderImage copies a frame each time its timer
 * runs out. The static bufferIndex and FramesCaptured track the next slot to write and the total
 * written, and the replay panel turns 0..1 times into slots through GetFrameAtTime. GetTextures
 * reads a run of slots back into CPU textures for the encoder, which LateUpdate advances by one
 * frame per update, and enabling or disabling capture allocates or frees the whole buffer.
 */
using UnityEngine;

public class GifCapture : MonoBehaviour
{
    public const string SettingGIFCapture = "GIFCapture";

    //16:9
    public const int CaptureWidthDisplay = 480;
    public const int CaptureHeightDisplay = 270;
    public const float CaptureWidthDisplayRecip = 1f/ CaptureWidthDisplay;
    public const float CaptureHeightDisplayRecip = 1f / CaptureHeightDisplay;

    //16:9
    public const int CaptureWidth = 576;
    public const int CaptureHeight = 324;
    /// <summary>
    /// Both scales equal 480/576 = 270/324, about 0.833, so display sizes keep the capture aspect.
    /// </summary>
    public const float CaptureWidthToDisplayScale = CaptureWidthDisplay / (float)CaptureWidth;
    public const float CaptureHeightToDisplayScale = CaptureHeightDisplay / (float)CaptureHeight;
    public const int CaptureFPS = 20;
    public const int CaptureLengthSeconds = 10;
    /// <summary>
    /// 0.05 s between captures.
    /// </summary>
    public const float CaptureRate =  1f / CaptureFPS;
    public const int CaptureFPSDelayMS = 30; //Milliseconds.
    /// <summary>
    /// 200 frames fill the buffer.
    /// </summary>
    public const int TotalCaptureFrames = CaptureFPS * CaptureLengthSeconds;
    public const float TotalCaptureFramesRecip = 1f / TotalCaptureFrames;

    /// <summary>
    /// 324/576 = 0.5625, the inverse of the 16:9 capture aspect.
    /// </summary>
    private const float RatioRecip = CaptureHeight / (float)CaptureWidth;

    public static bool CaptureEnabled = true; 

    public Material gifCaptureMaterial;
    public Material gifCaptureUnpackMaterial;

    /// <summary>
    /// Next slot to write; once the buffer has wrapped, it is also the slot of the oldest frame.
    /// </summary>
    private static int bufferIndex = 0;
    /// <summary>
    /// Total frames written since the last reset; it keeps counting past 200, so code compares it
    /// with TotalCaptureFrames to tell whether the buffer has wrapped.
    /// </summary>
    public static int FramesCaptured = 0;
    private float captureTimer;
    
    private RenderTexture[] textureArray = new RenderTexture[GifCapture.TotalCaptureFrames];
    /// <summary>
    /// Only its initializer sets it, so the first eligible rendered frame in this component's
    /// lifetime is never captured.
    /// </summary>
    private bool skipFirstFrame = true;

    public static GifCapture Instance = null;
    /// <summary>
    /// Reused result; Vector2 is a struct, so callers receive a copy.
    /// </summary>
    private static Vector2 textureSizeForCurrentRatioResult = new Vector2();

    private bool cleanedUp;

    private void OnEnable()
    {
        Instance = this;
        FramesCaptured = 0;
        bufferIndex = 0;
        // Graphics cards reporting under 900 MB of video memory get capture off by default; the
        // buffer alone takes about 142 MB.
        bool useCompatibility = SystemInfo.graphicsMemorySize < 900;
        SettingsManager.SetDefaultSetting(SettingGIFCapture, !useCompatibility);
        CaptureEnabled = SettingsManager.GetBool(SettingGIFCapture);
        cleanedUp = false;

        if (textureArray == null)
        {
            textureArray = new RenderTexture[TotalCaptureFrames];
        }
        // Allocates every slot up front, even when capture is off; the block below frees them
        // again in that case.
        for (int i = 0; i < TotalCaptureFrames; i++)
        {
            textureArray[i] = new RenderTexture(CaptureWidth, CaptureHeight, 0, RenderTextureFormat.ARGB32);
        }

        if (!CaptureEnabled)
        {
            DisableGifCapture();
        }

        Debug.Log("Gif Replay Capture Initialised. Total Memory Usage: " + 
            (CaptureWidth * CaptureHeight * TotalCaptureFrames * 4 / 1048576f).ToString("#.##") + "MB");
    }

    void OnDestroy()
    {
        CleanUp();
    }

    void OnDisable()
    {
        CleanUp();
    }

    /// <summary>
    /// Runs from both OnDisable and OnDestroy; the flag makes the second call do nothing. OnEnable
    /// clears it, so re-enabling arms it again.
    /// </summary>
    private void CleanUp()
    {
        if (!cleanedUp)
        {
            cleanedUp = true;

            Instance = null;

            if (textureArray != null)
            {
                for (int i = 0; i < TotalCaptureFrames; i++)
                {
                    DestroyImmediate(textureArray[i]);
                    textureArray[i] = null;
                }
                textureArray = null;
            }

            GifEncode.ClosePreviousFileStream();
        }
    }

    void LateUpdate()
    {
        if (GifEncode.CreatingGif)
        {
            GifEncode.EncodeNextFrame(1);
        }
    }

    void OnRenderImage(RenderTexture source, RenderTexture dest)
    {
        if (!GameManager.Paused && CaptureEnabled)
        {
            if (!skipFirstFrame)
            {
                captureTimer -= Time.unscaledDeltaTime;
                // Adds whole capture intervals until the timer is no longer negative, so a slow
                // frame captures once and drops the missed slots: a timer of 0.03 minus a 0.12 s
                // frame is -0.09, which becomes 0.01 after two steps.
                if (captureTimer < 0)
                {
                    while (captureTimer < 0)
                        captureTimer += CaptureRate;
                    CaptureFrame(source);
                }
            }
            else
            {
                skipFirstFrame = false;
            }
        }
        // The camera image always passes through unchanged.
        Graphics.Blit(source, dest);
    }

    /// <summary>
    /// Returns the capture size cut to the screen's aspect: 4:3 gives scale 0.75 and 432x324, while
    /// 21:9 keeps the width and gives a height of about 247. scaled converts the size to display
    /// units, so 4:3 becomes 360x270.
    /// </summary>
    public static Vector2 TextureSizeForCurrentRatio(bool scaled = false)
    {
        float ratio = Screen.width / (float)Screen.height;
        float scale = ratio * RatioRecip;
        if (scale < 1f)
        {
            textureSizeForCurrentRatioResult.x = CaptureWidth * scale;
            textureSizeForCurrentRatioResult.y = CaptureHeight;
        }
        else if (scale > 1f)
        {
            textureSizeForCurrentRatioResult.x = CaptureWidth;
            textureSizeForCurrentRatioResult.y = CaptureHeight / scale;
        }
        else
        {
            textureSizeForCurrentRatioResult.x = CaptureWidth;
            textureSizeForCurrentRatioResult.y = CaptureHeight;
        }
        if (scaled)
        {
            textureSizeForCurrentRatioResult.x *= CaptureWidthToDisplayScale;
            textureSizeForCurrentRatioResult.y *= CaptureHeightToDisplayScale;
        }
        return textureSizeForCurrentRatioResult;
    }

    /// <summary>
    /// Turns a 0..1 time into a buffer slot. The slot is counted among the captured frames, then,
    /// once the buffer has wrapped, on from the oldest slot so 0 maps to the oldest frame.
    /// </summary>
    public static int GetFrameAtTime(float time)
    {
        // At least one slot is assumed, so with no frames every time maps to slot 0; time 1 is
        // capped at the last frame. For a full buffer with bufferIndex 100, time 0 maps to slot
        // 100 and time 1 to slot 99.
        int framesInBuffer = Mathf.Max(1, Mathf.Min(TotalCaptureFrames, FramesCaptured));
        int frame = Mathf.Min(Mathf.FloorToInt(time * framesInBuffer), framesInBuffer - 1);

        return (frame + GetFirstIndexOfReplay()) % TotalCaptureFrames;
    }

    public static void EnableGifCapture()
    {
        CaptureEnabled = true;
        SettingsManager.SaveSetting(SettingGIFCapture, true);
        // Restarts counting and replaces each slot with a new texture, so earlier frames are lost.
        FramesCaptured = 0;
        bufferIndex = 0;
        if (Instance)
        {
            if(Instance.textureArray == null)
            {
                Instance.textureArray = new RenderTexture[TotalCaptureFrames];
            }
            for (int i = 0; i < TotalCaptureFrames; i++)
            {
                DestroyImmediate(Instance.textureArray[i]);
                Instance.textureArray[i] = new RenderTexture(CaptureWidth, CaptureHeight, 0, RenderTextureFormat.ARGB32);
            }
        }
    }

    public static void DisableGifCapture()
    {
        CaptureEnabled = false;
        SettingsManager.SaveSetting(SettingGIFCapture, false);
        if (Instance && Instance.textureArray != null)
        {
            for (int i = 0; i < TotalCaptureFrames; i++)
            {
                DestroyImmediate(Instance.textureArray[i]);
                Instance.textureArray[i] = null;
            }
            Instance.textureArray = null;
        }
    }

    public RenderTexture GetRenderTexture(int index)
    {
        if (textureArray != null && index >= 0 && index < textureArray.Length)
        {
            return textureArray[index];
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Writes the slot, then advances the index modulo 200; it does nothing once the buffer has
    /// been freed.
    /// </summary>
    public static void CaptureFrame(RenderTexture source)
    {
        if (Instance && Instance.textureArray != null)
        {
            Graphics.Blit(source, Instance.textureArray[bufferIndex]);

            bufferIndex = ++bufferIndex % TotalCaptureFrames;
            FramesCaptured++;
        }
    }

    public static int GetFirstIndexOfReplay()
    {
        return FramesCaptured < TotalCaptureFrames ? 0 : bufferIndex;
    }

    public static int GetLastIndexOfReplay()
    {
        // Newest slot: before wrapping it is FramesCaptured - 1 (0 when empty); after wrapping it
        // is the slot before bufferIndex, so 0 gives 199.
        return FramesCaptured < TotalCaptureFrames ? Mathf.Max(0, FramesCaptured - 1) : (bufferIndex + TotalCaptureFrames - 1) % TotalCaptureFrames;
    }

    public static Texture2D[] GetTextures(int firstFrame, int lastFrame)
    {
        // Counts the slots inclusively, across the wrap when lastFrame is lower: 150 to 20 is 50 +
        // 21 = 71 frames.
        int numFrames = lastFrame >= firstFrame ? lastFrame - firstFrame + 1 : TotalCaptureFrames - (firstFrame - lastFrame) + 1;

        // ReadPixels reads from the active render texture, so each slot is made active in turn and
        // the previous active texture is restored afterwards.
        RenderTexture currentRenderTexture = RenderTexture.active;
        Rect captureRect = new Rect(0, 0, CaptureWidth, CaptureHeight);
        Texture2D[] results = new Texture2D[numFrames];
        Vector2 targetSize = TextureSizeForCurrentRatio();

        for (int i = 0, currentFrame = firstFrame; i < numFrames; i++)
        {
            // RGB24 drops alpha; the caller owns these textures and must destroy them.
            results[i] = new Texture2D(CaptureWidth, CaptureHeight, TextureFormat.RGB24, false);
            RenderTexture.active = Instance.textureArray[currentFrame];
            results[i].ReadPixels(captureRect, 0, 0);
            results[i].Apply();

            //Scale
            if (targetSize.x != CaptureWidth || targetSize.y != CaptureHeight)
            {
                TextureScale.Bilinear(results[i], Mathf.RoundToInt(targetSize.x), Mathf.RoundToInt(targetSize.y));
            }

            currentFrame = (currentFrame + 1) % TotalCaptureFrames;
        }

        RenderTexture.active = currentRenderTexture;

        return results;
    }
}
