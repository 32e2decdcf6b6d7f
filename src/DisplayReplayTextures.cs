/*
 * Drives the replay-to-GIF panel: it previews the captured frame ring buffer, lets the player pick
 * a range with two sliders, encodes that range to a GIF file, and uploads the result. Update moves
 * a normalised playbackTime through the chosen range each frame. The Start coroutine maps
 * playbackTime to a buffer slot through GifCapture.GetFrameAtTime and shows that slot while the
 * game is paused or over. CreateGif copies the range into Texture2D frames and starts a staged
 * encode; Update polls that encode until it ends, then frees the frames. UploadLastGIF runs the
 * upload coroutine, whose static and instance flags Update reads to write progress text and to dim
 * the capture toggle.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using UnityEngine.UI;
using System;
using Steamworks;
using System.Text;

public class DisplayReplayTextures : MonoBehaviour
{
    public const string Numbers = "0123456789";
    public const string AlphabetCapital = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
    public const string Alphabet = "abcdefghijklmnopqrstuvwxyz";
    /// <summary>
    /// Holds 62 characters, digits then capitals then lower case, and is the pool for the random
    /// upload key.
    /// </summary>
    public const string Alphanumeric = Numbers + AlphabetCapital + Alphabet;

    /// <summary>
    /// Shows up to two decimals with no trailing zeros, so 87.50 prints as 87.5.
    /// </summary>
    private const string FloatStringFormatTwoDecimal = "#.##";
    private const string CreatingGIFText = "Creating GIF... {0}%";
    private const string TranscodingGIFText = "gfycat Transcoding... (Timeout: {0})";
    private const int MaxImgurUploadBytesLength = 10485760;
    /// <summary>
    /// Seconds of unscaled time the transcode request may run; the countdown in the progress text
    /// is this minus the time elapsed, so after 30.25 s it shows 89.75.
    /// </summary>
    private const float TranscodeTimout = 120f;
    private const string EnableGifCaptureButton_Enabled = "Disable GIF Replay Capture";
    private const string EnableGifCaptureButton_Disabled = "Enable GIF Replay Capture";

    public RawImage gifFrameImage;
    public Slider startSlider, endSlider;
    public RectTransform gifFrameTransform;
    public RectTransform gifImageTransform;
    public RectTransform playbackPoint;
    public RectTransform gifMakerPanel;
    public Text gifProgressText;
    public GameObject buttonUploadGif;
    public GameObject buttonOpenURL;
    public CanvasGroup gifCaptureButtonGroup;
    public Text gifCaptureEnabledText;

    /// <summary>
    /// Panel heights: the normal one at rest, the first extra one once encoding shows the progress
    /// text, and the second once a GIF exists and the upload button appears.
    /// </summary>
    public float gifMakerNormalHeight = 390f;
    public float gifMakerExtraHeight = 430f;
    public float gifMakerExtraHeight2 = 470f;

    /// <summary>
    /// startTime and endTime are slider values as fractions of the whole buffer; actualStartTime
    /// and actualEndTime are those values times the filled fraction of the buffer, which is also
    /// the unit playbackTime uses.
    /// </summary>
    public float startTime;
    public float endTime = 1f;
    public float actualStartTime = 1f;
    public float actualEndTime = 1f;

    /// <summary>
    /// Buffer slot now shown; the Start loop waits until the slot for playbackTime differs from it,
    /// and ToggleGifCapture overwrites it.
    /// </summary>
    private int displayIndex;
    /// <summary>
    /// Paused state seen by the last Update that ran the range logic, used to detect the frame on
    /// which a pause begins.
    /// </summary>
    private bool wasPaused;

    /// <summary>
    /// Preview position in the same units as actualStartTime and actualEndTime, where 1 is a full
    /// buffer of TotalCaptureFrames.
    /// </summary>
    private float playbackTime;

    public Texture2D blankTexture;

    /// <summary>
    /// Frames handed to the encoder by CreateGif; they stay alive until Update sees the encode
    /// finish, and are then destroyed.
    /// </summary>
    private Texture2D[] textures;

    /// <summary>
    /// Static, so it outlives any one panel; Start clears it, so a new panel never begins in the
    /// uploading state.
    /// </summary>
    public static bool uploadingGIF = false;
    private bool waitingForGifCreation;
    private bool hasMadeGif;

    /// <summary>
    /// Set only after a gfycat upload succeeds; OpenGifURL needs it to be non-empty.
    /// </summary>
    public string lastGifURL = string.Empty;

    /// <summary>
    /// Raised once the storage upload succeeds, so that Update stops writing upload percentages
    /// while the transcode countdown writes the progress text.
    /// </summary>
    private bool transcodingGIF;
    private bool uploadingToGFYCAT;

    /// <summary>
    /// The request in flight, shared with Update for upload progress; each branch disposes it and
    /// sets it to null once its result has been read.
    /// </summary>
    private WWW gifUpload;

    /// <summary>
    /// Last seen screen aspect ratio; it starts at 0, so the first HandleRatio call always sizes
    /// the preview.
    /// </summary>
    private float currentRatio;

    /// <summary>
    /// Coroutine that runs while the component is enabled and replaces the preview image only when
    /// the buffer slot for playbackTime changes.
    /// </summary>
    IEnumerator Start()
    {
        // Starts at -1 while displayIndex starts at 0, so the first pass skips the wait loop.
        int newDisplayIndex = -1;
        uploadingGIF = false;
        gifCaptureEnabledText.text = GifCapture.CaptureEnabled ? EnableGifCaptureButton_Enabled : EnableGifCaptureButton_Disabled;
        gifMakerPanel.sizeDelta = new Vector2(gifMakerPanel.sizeDelta.x, gifMakerNormalHeight);
        gifProgressText.enabled = false;
        buttonUploadGif.SetActive(false);
        buttonOpenURL.SetActive(false);
        while (enabled)
        {
            while (newDisplayIndex == displayIndex)
            {
                yield return null;
                // Turns playbackTime into a fraction of the captured frames, because the slider
                // span over the actual span is 1/limit. With 50 of 200 frames captured (limit
                // 0.25), a playbackTime of 0.05 becomes 0.2, which GetFrameAtTime maps to slot 10.
                float resolvedTime = (playbackTime * (endTime - startTime) / (actualEndTime - actualStartTime));
                newDisplayIndex = GifCapture.GetFrameAtTime(resolvedTime);
            }
            displayIndex = newDisplayIndex;

            // The image changes only while paused or after death or victory; during play
            // displayIndex still follows the playback position, but the shown texture stays as it
            // is.
            if (GameManager.Paused || GameManager.DeadOrWon)
            {
                if (GifCapture.CaptureEnabled)
                {
                    // Shows the ring buffer's own render texture for that slot, so nothing is
                    // copied; GetRenderTexture returns null for an index out of range.
                    gifFrameImage.texture = GifCapture.Instance.GetRenderTexture(displayIndex);
                }
                else
                {
                    gifFrameImage.texture = blankTexture;
                }
            }
        }
    }

    /// <summary>
    /// Two-step upload: posts the encoded bytes to an S3 bucket under a random key, then asks
    /// gfycat to transcode that key and polls for up to TranscodeTimout seconds. stage records how
    /// far it got (0 storage post failed, 2 timeout, 3 transcode error or empty reply, 4 reply
    /// received) and is sent to analytics on failure.
    /// </summary>
    private IEnumerator UploadToGFYCat()
    {
        uploadingGIF = true;
        uploadingToGFYCAT = true;
        // Copies the stream of the last encoded GIF; UploadLastGIF starts this coroutine only when
        // that stream exists.
        byte[] bytes = GifEncode.PreviousFileStream.ToArray();
        // Ten characters from Alphanumeric serve both as the storage key and as the name passed to
        // the transcode endpoint.
        string gfycatRandomName = RandomString();
        bool success = false;
        int stage = 0;

        Debug.Log("Attempting to upload Gif to gfyCat. URL: http://gfycat.com/" + gfycatRandomName);

        WWWForm gifUploadForm = new WWWForm();

        gifUploadForm.AddField("key", gfycatRandomName);
        gifUploadForm.AddField("acl", "private");
        gifUploadForm.AddField("AWSAccessKeyId", "YOUR_AWS_ACCESS_KEY_ID");
        gifUploadForm.AddField("policy",
            "eyAiZXhwaXJhdGlvbiI6ICIyMDIwLTEyLTAxVDEyOjAwOjAwLjAwMFoiLAogICAgICAgICAgICAiY29uZGl0aW9ucyI6IFsKICAgICAgICAgICAgeyJidWNrZXQiOiAiZ2lmYWZmZSJ9LAogICAgICAgICAgICBbInN0YXJ0cy13aXRoIiwgIiRrZXkiLCAiIl0sCiAgICAgICAgICAgIHsiYWNsIjogInByaXZhdGUifSwKCSAgICB7InN1Y2Nlc3NfYWN0aW9uX3N0YXR1cyI6ICIyMDAifSwKICAgICAgICAgICAgWyJzdGFydHMtd2l0aCIsICIkQ29udGVudC1UeXBlIiwgIiJdLAogICAgICAgICAgICBbImNvbnRlbnQtbGVuZ3RoLXJhbmdlIiwgMCwgNTI0Mjg4MDAwXQogICAgICAgICAgICBdCiAgICAgICAgICB9");
        gifUploadForm.AddField("success_action_status", "200");
        gifUploadForm.AddField("signature", "YOUR_POLICY_SIGNATURE");
        gifUploadForm.AddField("Content-Type", "image/gif");
        // S3 form uploads ignore fields that come after the file, so the file part is added last.
        gifUploadForm.AddBinaryData("file", bytes, gfycatRandomName, "image/gif");

        // Yielding the WWW suspends the coroutine until the request completes or fails.
        gifUpload = new WWW("https://gifaffe.s3.amazonaws.com/", gifUploadForm);
        yield return gifUpload;
        if (!string.IsNullOrEmpty(gifUpload.error))
        {
            Debug.LogWarning("gfycat Upload failed (1): " + gifUpload.error + " | " + gifUpload.text);
            gifProgressText.text = "gfycat Upload Failed";

            gifUpload.Dispose();
            gifUpload = null;
        }
        else
        {
            // Storage accepted the file; stage moves on, so a later failure reports that it got
            // past this point.
            stage = 1;
            Debug.Log("gfycat Upload passed stage 1: " + gifUpload.text);

            // From here on, Update stops showing the upload percentage.
            transcodingGIF = true;

            gifUpload.Dispose();
            gifUpload = null;

            // Waits 0.3 s of unscaled time, which keeps passing while the game is paused.
            for (float t = 0f; t < 0.3f; t += Time.unscaledDeltaTime)
                yield return null;

            gifUploadForm = new WWWForm();
            gifUploadForm.AddField("description", WWW.EscapeURL("#PaintTheTownRed"));
            // Posting a form to the transcode URL with the random name starts the conversion; the
            // reply is read below.
            gifUpload = new WWW("https://upload.gfycat.com/transcode/" + gfycatRandomName, gifUploadForm);

            for (float t = 0f; t < 0.3f; t += Time.unscaledDeltaTime)
                yield return null;

            // Polls each frame, counting unscaled seconds and showing the time left, and breaks
            // once more than 120 s pass without a reply.
            for (float t = 0f; !gifUpload.isDone; )
            {
                yield return null;
                t += Time.unscaledDeltaTime;
                gifProgressText.text = string.Format(TranscodingGIFText, (TranscodeTimout - t).ToString(FloatStringFormatTwoDecimal));
                if (t > TranscodeTimout)
                {
                    break;
                }
            }

            // Three failure cases: the request is still running (timed out), it returned an error
            // string, or it returned an empty body.
            if (!gifUpload.isDone || !string.IsNullOrEmpty(gifUpload.error) || string.IsNullOrEmpty(gifUpload.text))
            {
                // On a timeout the request is disposed, which aborts it.
                if (!gifUpload.isDone)
                {
                    stage = 2;
                    Debug.LogWarning("gfycat Transcode timed out (2)");
                    gifProgressText.text = "gfycat Transcode Timed Out";

                    gifUpload.Dispose();
                    gifUpload = null;
                }
                else
                {
                    stage = 3;
                    Debug.LogWarning("gfycat Upload failed (3): " + gifUpload.error + " | " + gifUpload.text);
                    gifProgressText.text = "gfycat Upload Failed";

                    gifUpload.Dispose();
                    gifUpload = null;
                }
            }
            else
            {
                stage = 4;
                string gfynameurl = string.Empty;

                string resultText = gifUpload.text;
                string searchGfyNameKey = "gfyName\":\"";
                // Reads gfyName from the reply by a plain string search: for a reply holding
                // "gfyName":"abcXyz", the text after the key is cut at the next quote, giving
                // abcXyz. The key must be found after position 0 and be followed by a non-empty
                // name.
                int indexOfGfyName = resultText.IndexOf(searchGfyNameKey);
                if (indexOfGfyName > 0)
                {
                    resultText = resultText.Substring(indexOfGfyName + searchGfyNameKey.Length);

                    int indexOfQuote = resultText.IndexOf('"');
                    if (indexOfQuote > 0)
                    {
                        gfynameurl = resultText.Substring(0, indexOfQuote);
                        success = true;
                    }
                }

                // If no name is found, stage stays 4 in the failure report.
                if (success)
                {
                    Debug.Log("gfycat upload complete http://gfycat.com/" + gfynameurl + "\n" + gifUpload.text);
                    gifProgressText.text = "gfycat Upload Complete";
                    lastGifURL = "http://gfycat.com/" + gfynameurl;
                    // The URL is also added to the local list file in the GIF folder.
                    SaveManager.AppendURLToUploadedGifsFile(lastGifURL);
                }
                else
                {
                    Debug.Log("gfycat upload failed (3). " + gifUpload.text);
                    gifProgressText.text = "gfycat Upload Failed";
                }

                gifUpload.Dispose();
                gifUpload = null;

                if (success)
                {
                    // Fire-and-forget GET that reports the new URL, player name, game version and
                    // GIF size; this request is neither yielded on nor disposed here.
                    WWW sendGif = new WWW("http://gifs.example/paintthetownred/gifs/addgif.php" +
                        string.Format("?gfyurl={0}&username={1}&version={2}&width={3}&height={4}",
                        NetUtils.URLEncode(lastGifURL), NetUtils.URLEncode(GameManager.GetUsername()),
                        NetUtils.URLEncode(PaintTheTownRed.RuntimeVersion), GifEncode.LastGifWidth, GifEncode.LastGifHeight));
                }
            }
            transcodingGIF = false;
        }
        // success is true only when a gfyName was parsed; the upload button then gives way to the
        // open-URL button.
        if (success)
        {
            buttonUploadGif.SetActive(false);
            buttonOpenURL.SetActive(true);
            JALVIRIOAnalytics.LogUnityEvent("GifUploadSuccess", new System.Collections.Generic.Dictionary<string, object>{
                { "GifUrl", lastGifURL }
            });
            JALVIRIOAnalytics.LogGoogleEvent("GifUploadSuccess", lastGifURL, 1);
        }
        else
        {
            JALVIRIOAnalytics.LogUnityEvent("GifUploadFail", new System.Collections.Generic.Dictionary<string, object>{
                { "GifFailStage", stage }
            });
            JALVIRIOAnalytics.LogGoogleEvent("GifUploadFail", stage.ToString(), 1);
        }

        // The flags are cleared on every path, which lets UploadLastGIF start again and brightens
        // the capture toggle.
        transcodingGIF = false;
        uploadingToGFYCAT = false;
        uploadingGIF = false;
    }

    /// <summary>
    /// Single-request upload to the Imgur image API; it reports the result only in the progress
    /// text and does not set lastGifURL.
    /// </summary>
    private IEnumerator UploadToImgur()
    {
        uploadingGIF = true;
        byte[] bytes = GifEncode.PreviousFileStream.ToArray();
        Debug.Log("Attempting to upload Gif to Imgur");

        WWWForm gifUploadForm = new WWWForm();
        gifUploadForm.AddField("title", "Paint the Town Red");
        gifUploadForm.AddField("client_id", "YOUR_IMGUR_CLIENT_ID");
        gifUploadForm.AddField("type", "base64");
        gifUploadForm.AddBinaryData("image", bytes, "imgurRandomName.gif", "image/gif");
        gifUpload = new WWW("https://api.imgur.com/3/image", gifUploadForm);
        yield return gifUpload;
        if (!string.IsNullOrEmpty(gifUpload.error))
        {
            Debug.LogWarning("Imgur Upload failed (1): " + gifUpload.error);
            gifProgressText.text = "Imgur Upload Failed";
        }
        else
        {
            Debug.Log("Imgur Upload Complete. " + gifUpload.text);
            gifProgressText.text = "Imgur Upload Complete";
        }
        gifUpload.Dispose();
        gifUpload = null;
        uploadingGIF = false;
    }

    public void UploadLastGIF()
    {
        // Needs a finished GIF in memory, which only exists once an encode has run since capture
        // began, and no upload already running.
        if (GameManager.Paused && (GifCapture.CaptureEnabled && GifEncode.PreviousFileStream != null) && !uploadingGIF)
        {
            // The open-URL button stays hidden until this upload succeeds.
            buttonOpenURL.SetActive(false);

            StartCoroutine(UploadToGFYCat());
        }
    }

    /// <summary>
    /// Opens the last uploaded URL in the Steam overlay when Steam is running; otherwise it hands
    /// the URL to the operating system's default handler through shell execute.
    /// </summary>
    public void OpenGifURL()
    {
        if (GameManager.Paused && !string.IsNullOrEmpty(lastGifURL))
        {
            if (SteamManager.Initialized)
            {
                SteamFriends.ActivateGameOverlayToWebPage(lastGifURL);
            }
            else
            {
                System.Diagnostics.Process process = new System.Diagnostics.Process();
                process.StartInfo.UseShellExecute = true;
                process.StartInfo.FileName = lastGifURL;
                process.Start();
            }
        }
    }

    /// <summary>
    /// Opens the GIF folder in the system file browser; LocalGifDirectory creates the folder first
    /// if needed.
    /// </summary>
    public void OpenLocalGifFolder()
    {
        if (GameManager.Paused)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("file://" + SaveManager.LocalGifDirectory()) { UseShellExecute = true });
        }
    }

    /// <summary>
    /// Flips capture on or off and resets both time ranges and the playback marker. actualStartTime
    /// equal to actualEndTime leaves an empty range until Update, after the first captured frame,
    /// rebuilds it from the sliders.
    /// </summary>
    public void ToggleGifCapture()
    {
        if (GifCapture.CaptureEnabled)
        {
            GifCapture.DisableGifCapture();
            gifCaptureEnabledText.text = EnableGifCaptureButton_Disabled;
            startTime = 0f;
            endTime = 1f;
            actualStartTime = 1f;
            actualEndTime = 1f;
            // No slot is -1, so the preview loop swaps in blankTexture at once.
            displayIndex = -1;
            playbackTime = 0f;
            playbackPoint.anchoredPosition = new Vector2(0f, playbackPoint.anchoredPosition.y);
        }
        else
        {
            GifCapture.EnableGifCapture();
            gifCaptureEnabledText.text = EnableGifCaptureButton_Enabled;
            startTime = 0f;
            endTime = 1f;
            actualStartTime = 1f;
            actualEndTime = 1f;
            displayIndex = 0;
            playbackTime = 0f;
            playbackPoint.anchoredPosition = new Vector2(0f, playbackPoint.anchoredPosition.y);
        }
    }

    /// <summary>
    /// Each frame it follows the encode or upload state and dims the capture toggle while busy.
    /// Once frames exist, it clamps the sliders, rebuilds the actual range and advances the looping
    /// playback marker.
    /// </summary>
    void Update()
    {
        HandleRatio();

        if (waitingForGifCreation)
        {
            if (GifEncode.CreatingGif)
            {
                gifProgressText.text = string.Format(CreatingGIFText, Mathf.RoundToInt(GifEncode.GifProgress * 100f).ToString());
                // Moves the marker across the range as the encode progresses; progress 0.5 over
                // 0.05..0.2 gives 0.125.
                playbackTime = Mathf.Lerp(actualStartTime, actualEndTime, GifEncode.GifProgress);
            }
            else
            {
                waitingForGifCreation = false;
                gifProgressText.text = "GIF Created";

                // The upload controls appear only when an encoded stream is available.
                if (GifEncode.PreviousFileStream != null)
                {
                    hasMadeGif = true;
                    if (!buttonUploadGif.activeInHierarchy)
                    {
                        buttonUploadGif.SetActive(true);
                    }                    
                    buttonOpenURL.SetActive(false);
                    gifMakerPanel.sizeDelta = new Vector2(gifMakerPanel.sizeDelta.x, gifMakerExtraHeight2);
                }


                // The encode has finished, so the frames copied by CreateGif are destroyed to
                // release their memory.
                for (int i = 0; i < textures.Length; i++)
                {
                    if (textures[i])
                    {
                        DestroyImmediate(textures[i]);
                    }
                    textures[i] = null;
                }
                textures = null;
            }
        }
        else if (uploadingGIF && uploadingToGFYCAT && !transcodingGIF)
        {
            // While the file upload to storage runs, this shows its percentage; once transcoding
            // starts, the coroutine writes the text instead.
            gifProgressText.text = "Uploading to gfycat...";
            if (gifUpload != null && !gifUpload.isDone)
            {
                gifProgressText.text += " " + Mathf.RoundToInt(gifUpload.uploadProgress * 100f) + "%";
            }
        }

        if (GifEncode.CreatingGif || uploadingGIF || transcodingGIF)
        {
            // This is only a visual cue; ToggleGifCapture does not check these flags.
            gifCaptureButtonGroup.alpha = 0.3f;
        }
        else
        {
            gifCaptureButtonGroup.alpha = 1f;
        }

        if (GifCapture.FramesCaptured > 0 && GifCapture.CaptureEnabled)
        {
            // limit is the filled part of the buffer: 50 of 200 frames gives 0.25, and a full
            // buffer gives 1.
            float limit = 1f;
            if (GifCapture.FramesCaptured < GifCapture.TotalCaptureFrames)
            {
                limit = GifCapture.FramesCaptured / (float)GifCapture.TotalCaptureFrames;
            }

            // The range stays fixed while encoding or uploading, so the encoded span and the
            // marker do not move.
            if (!GifEncode.CreatingGif && !uploadingGIF)
            {
                // Keeps start 0.01 below end: with both at 0.5, start becomes 0.49. The second
                // check moves end only when start cannot be lowered, for example when the slider's
                // minimum holds it in place.
                if (startSlider.value >= endSlider.value)
                {
                    startSlider.value = endSlider.value - 0.01f;
                }
                if (endSlider.value <= startSlider.value)
                {
                    endSlider.value = startSlider.value + 0.01f;
                }

                startTime = startSlider.value;
                endTime = endSlider.value;

                actualStartTime = startTime * limit;
                actualEndTime = endTime * limit;

                if (playbackTime < actualStartTime)
                {
                    playbackTime = actualStartTime;
                }

                float length = actualEndTime - actualStartTime;
                // Ranges of about two slider steps or less do not animate, and the marker rests on
                // the start; the threshold is in actual units, so a partly filled buffer reaches
                // it with wider slider gaps.
                if (length <= 0.0201f)
                {
                    playbackTime = actualStartTime;
                }
                else
                {
                    // Advances in real time, with one unit being the full 10-second buffer, so 50
                    // frames (0.25) take 2.5 s to play, which matches 20 frames per second.
                    playbackTime += Time.unscaledDeltaTime / GifCapture.CaptureLengthSeconds;

                    // Wraps back by the range length: with the range 0.05..0.2, a marker at 0.21
                    // becomes 0.06.
                    while (playbackTime > actualEndTime)
                    {
                        playbackTime -= length;
                    }
                    if (playbackTime < actualStartTime)
                    {
                        playbackTime = actualStartTime;
                    }
                }

                // On the frame the pause starts, the preview restarts from the start of the chosen
                // range.
                if (!wasPaused && GameManager.Paused)
                {
                    playbackTime = actualStartTime;
                }
                wasPaused = GameManager.Paused;
            }

            // Marker x is the position in slider units times the frame width: 0.05 with limit 0.25
            // and width 480 gives 96, which is 0.2 of the bar.
            playbackPoint.anchoredPosition = new Vector2(playbackTime * gifFrameTransform.sizeDelta.x / limit,
                playbackPoint.anchoredPosition.y);
        }
    }

    /// <summary>
    /// Resizes the preview image to the capture aspect for the current screen, only when the ratio
    /// has changed.
    /// </summary>
    private void HandleRatio()
    {
        float ratio = Screen.width / (float)Screen.height;
        if(ratio != currentRatio)
        {
            currentRatio = ratio;
            gifImageTransform.sizeDelta = GifCapture.TextureSizeForCurrentRatio(true);
        }
    }

    /// <summary>
    /// Encodes the selected range; the guard needs a pause, capture turned on, at least one
    /// captured frame and no encode already being awaited.
    /// </summary>
    public void CreateGif()
    {
        if (GameManager.Paused && (GifCapture.CaptureEnabled && GifCapture.FramesCaptured > 0) && !waitingForGifCreation)
        {
            // Same conversion as in the preview loop: dividing by limit turns the actual range
            // back into fractions of the captured frames, which here equal startTime and endTime.
            float startFrameTime = actualStartTime * (endTime - startTime) / (actualEndTime - actualStartTime);
            float endFrameTime = actualEndTime * (endTime - startTime) / (actualEndTime - actualStartTime);

            int firstFrame = GifCapture.GetFrameAtTime(startFrameTime);
            int lastFrame = GifCapture.GetFrameAtTime(endFrameTime);

            // A single-slot range is skipped, so no one-frame GIF is made; once the buffer has
            // wrapped, lastFrame can be below firstFrame, and GetTextures counts across the wrap.
            if (lastFrame != firstFrame)
            {
                textures = GifCapture.GetTextures(firstFrame, lastFrame);
                if (textures.Length > 0)
                {
                    // Starts a staged encode into a timestamped file in the GIF folder, using the
                    // first frame's size and CaptureRate as the frame delay; GifCapture.LateUpdate
                    // then encodes one frame per update while CreatingGif is set.
                    GifEncode.EncodeGIFStaged(Path.Combine(SaveManager.LocalGifDirectory(), "PTTRGif_" + TimeScaleManager.GetTimeString(true) + ".gif"),
                        textures, textures[0].width, textures[0].height, GifCapture.CaptureRate, 0, 5, 256);

                    waitingForGifCreation = true;

                    // Grows the panel for the progress text only the first time, since after a GIF
                    // exists the panel is already taller.
                    if (!hasMadeGif)
                    {
                        gifMakerPanel.sizeDelta = new Vector2(gifMakerPanel.sizeDelta.x, gifMakerExtraHeight);
                    }

                    gifProgressText.enabled = true;
                    gifProgressText.text = string.Format(CreatingGIFText, Mathf.RoundToInt(GifEncode.GifProgress * 100f).ToString());
                }
            }
        }
    }



    /// <summary>
    /// Ten alphanumeric characters give 62^10 possible names.
    /// </summary>
    private static string RandomString()
    {
        return GetRandomAlphanumeric(10);
    }

    public static char GetRandomChar(string chars)
    {
        // Range with ints excludes the upper bound, so every character of chars can be chosen.
        return chars[UnityEngine.Random.Range(0, chars.Length)];
    }

    /// <summary>
    /// Draws length characters independently; a zero or negative length returns an empty string.
    /// </summary>
    public static string GetRandomString(string chars, int length)
    {
        StringBuilder result = new StringBuilder();
        while (length-- > 0)
        {
            result.Append(GetRandomChar(chars));
        }
        return result.ToString();
    }

    public static string GetRandomNumber(int length)
    {
        return GetRandomString(Numbers, length);
    }

    public static string GetRandomAlphanumeric(int length)
    {
        // Reseeds Unity's shared generator on every call, using the clock ticks plus the lengths
        // of the machine and user names, so every later Random call in the game continues from
        // this seed.
        UnityEngine.Random.seed = (int)DateTime.Now.Ticks + Environment.ProcessorCount * Environment.MachineName.Length + Environment.UserDomainName.Length * Environment.UserName.Length;
        return GetRandomString(Alphanumeric, length);
    }
}
