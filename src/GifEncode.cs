using UnityEngine;
using System;
using System.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Formats.Gif;
using SixLabors.ImageSharp.Processing.Processors.Quantization;

/// <summary>
/// Staged GIF encoder: EncodeGIFStaged takes the frames, EncodeNextFrame copies a few of them per
/// call (once a frame while CreatingGif), and once all are in the GIF is encoded by ImageSharp,
/// written to the path and kept in PreviousFileStream. The caller owns the frame textures and
/// may destroy them once CreatingGif is false.
/// </summary>
public class GifEncode
{
    public static bool CreatingGif;
    public static float GifProgress;

    // The last GIF made, for uploading.
    public static MemoryStream PreviousFileStream;
    public static int LastGifWidth;
    public static int LastGifHeight;

    private static string gifPath;
    private static Texture2D[] gifFrames;
    private static int gifWidth, gifHeight;
    private static int gifFrameDelay;
    private static int gifRepeat;
    private static int gifColours;
    private static int nextFrame;
    private static Image<Rgba32> gifImage;

    /// <summary>
    /// frameDelay is in seconds (kept to 1/100 s in the file); repeat 0 loops for ever; colours is
    /// the palette size of each frame. quality has no counterpart in ImageSharp's quantizer (it
    /// was a sampling factor) and is not used.
    /// </summary>
    public static void EncodeGIFStaged(string path, Texture2D[] frames, int width, int height, float frameDelay, int repeat, int quality, int colours)
    {
        DisposeImage();

        gifPath = path;
        gifFrames = frames;
        gifWidth = width;
        gifHeight = height;
        gifFrameDelay = Mathf.Max(0, Mathf.RoundToInt(frameDelay * 100f));
        gifRepeat = Mathf.Clamp(repeat, 0, ushort.MaxValue);
        gifColours = Mathf.Clamp(colours, 2, 256);
        nextFrame = 0;

        GifProgress = 0f;
        CreatingGif = frames != null && frames.Length > 0 && width > 0 && height > 0;
    }

    public static void EncodeNextFrame(int count)
    {
        if (!CreatingGif)
        {
            return;
        }

        for (int i = 0; i < count && nextFrame < gifFrames.Length; i++, nextFrame++)
        {
            AddFrame(gifFrames[nextFrame]);
        }

        GifProgress = nextFrame / (float)gifFrames.Length;

        if (nextFrame >= gifFrames.Length)
        {
            Finish();
        }
    }

    public static void ClosePreviousFileStream()
    {
        if (PreviousFileStream != null)
        {
            PreviousFileStream.Dispose();
            PreviousFileStream = null;
        }
    }

    /// <summary>
    /// Textures keep their bottom row first and GIFs their top row first, so rows are flipped. The
    /// captures are opaque, so alpha is dropped.
    /// </summary>
    private static void AddFrame(Texture2D frame)
    {
        Rgba32[] pixels = new Rgba32[gifWidth * gifHeight];
        if (frame)
        {
            Color32[] source = frame.GetPixels32();
            int sourceWidth = frame.width;
            int sourceHeight = frame.height;
            int copyWidth = Mathf.Min(gifWidth, sourceWidth);
            int copyHeight = Mathf.Min(gifHeight, sourceHeight);
            for (int y = 0; y < copyHeight; y++)
            {
                int sourceRow = (sourceHeight - 1 - y) * sourceWidth;
                int row = y * gifWidth;
                for (int x = 0; x < copyWidth; x++)
                {
                    Color32 c = source[sourceRow + x];
                    pixels[row + x] = new Rgba32(c.r, c.g, c.b, 255);
                }
            }
        }

        ImageFrame<Rgba32> imageFrame;
        if (gifImage == null)
        {
            gifImage = Image.LoadPixelData(pixels, gifWidth, gifHeight);
            imageFrame = gifImage.Frames.RootFrame;
        }
        else
        {
            imageFrame = gifImage.Frames.AddFrame(pixels);
        }
        imageFrame.Metadata.GetGifMetadata().FrameDelay = gifFrameDelay;
    }

    /// <summary>
    /// The previous GIF is replaced even when this one fails, so it can never be taken for the new
    /// one.
    /// </summary>
    private static void Finish()
    {
        MemoryStream stream = new MemoryStream();
        try
        {
            gifImage.Metadata.GetGifMetadata().RepeatCount = (ushort)gifRepeat;

            // A palette per frame, no dithering.
            GifEncoder encoder = new GifEncoder();
            encoder.ColorTableMode = GifColorTableMode.Local;
            encoder.Quantizer = new WuQuantizer(new QuantizerOptions { MaxColors = gifColours, Dither = null });

            gifImage.SaveAsGif(stream, encoder);
            stream.Position = 0;
        }
        catch (Exception e)
        {
            Debug.LogError("GIF encoding failed: " + e.Message);
            stream.Dispose();
            stream = null;
        }

        if (stream != null)
        {
            try
            {
                File.WriteAllBytes(gifPath, stream.ToArray());
                Debug.Log("GIF written to " + gifPath);
            }
            catch (Exception e)
            {
                Debug.LogError("GIF could not be written to " + gifPath + ": " + e.Message);
            }
        }

        ClosePreviousFileStream();
        PreviousFileStream = stream;
        LastGifWidth = gifWidth;
        LastGifHeight = gifHeight;

        DisposeImage();
        gifFrames = null;
        GifProgress = 1f;
        CreatingGif = false;
    }

    private static void DisposeImage()
    {
        if (gifImage != null)
        {
            gifImage.Dispose();
            gifImage = null;
        }
    }
}
