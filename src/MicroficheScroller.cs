/*
 * Animates a microfiche reel that spins to a requested image. ScrollToImage sets a target,
 * direction and capped spin time, and LateUpdate runs the motion as a small state machine. The
 * reel speeds up, shifting three RawImages one frame at a time with random filler textures. Once
 * the time runs out, it places the target in the incoming slot, slows down, overshoots, reverses
 * and settles with the target centred in images[1]. Speed drives animation playback, loop volume
 * and motion blur, and after stopping a coroutine plays a few random zooms while turning the focus
 * knob.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class MicroficheScroller : MonoBehaviour
{
    private const  string AnimationName = "Take 001";
    private const float AnimationSpeed = 3.0f;

    /// <summary>
    /// Upper bound on the spin time that repeated ScrollToImage calls can add up to.
    /// </summary>
    private const float MaxScrollTime = 4.0f;

    /// <summary>
    /// Distance scrollPos.y travels per image shift; crossing it in either direction wraps the
    /// position and rotates the three textures.
    /// </summary>
    private const float SingleFrameHeight = 2.01f;

    private const float FullScrollSpeed = 10.0f;

    private const  float SlowScrollSpeedMin = 0.8f;
    private const float SlowScrollSpeedMax = 1.0f;
    private const float StopScrollSpeed = 0.3f;

    private const float ScrollSpeedChangeSpeedMin = 22.5f;
    private const float ScrollSpeedChangeSpeedMax = 17.5f;
    private const float FullScrollSpeedRecip = 0.1f; // 1.0f / FullScrollSpeed

    private const float MotionBlurMultiplyMin = 3.0f;
    private const float MotionBlurMultiplyMax = 50.0f;

    private const float ZoomMin = 1.0f;
    private const float ZoomMax = 1.07f;

    private const float ScrollAudioVolume = 0.3f;

    public Transform scroller;
    public Transform motionBlurQuad;
    public Transform focusKnob;
    private float scrollTime;

    public AmplifyMotionFake fakeMotion;

    private AmplifyMotionEffect motionBlurEffect;

    public Animation thisAnimation;
    public Texture desiredImage;
    public Texture[] inBetweenImages;
    public RawImage[] images;

    /// <summary>
    /// The flags mean: scroll lasts while scrollTime counts down; isScrolling covers all motion;
    /// stopScroll marks slowing down; fixDirection means the target waits in the incoming slot;
    /// changingDirectionA is the overshoot past the target; changingDirectionB is the slow creep
    /// back.
    /// </summary>
    public bool scroll;
    public bool isScrolling;
    public bool stopScroll;

    public bool fixDirection;

    public bool changingDirectionA;
    public bool changingDirectionB;

    public AudioSource audioScrollLoop;

    public bool scrollUp = true;

    private float scrollSpeed;

    private float scrollSpeedChangeSpeed = 20.0f; // this is random

    private float slowScrollSpeed = 0.8f;

    /// <summary>
    /// Net count of up (+1) and down (-1) requests since the reel last started from rest.
    /// </summary>
    private int dirCount;
    /// <summary>
    /// Generation number: each zoom coroutine records it at start and quits once a newer one has
    /// bumped it.
    /// </summary>
    private int zoomRoutineCount;

    private Vector3 scrollPos = new Vector3();

    private void OnEnable()
    {
        motionBlurEffect = FindObjectOfType<AmplifyMotionEffect>();
    }

    private void LateUpdate()
    {
        // Spin time counts down to zero, then clears scroll so the next full-speed wrap can begin
        // stopping.
        if (scroll)
        {
            scrollTime -= Time.deltaTime;

            if (scrollTime <= 0.0f)
            {
                scrollTime = 0.0f;
                scroll = false;
            }
        }

        // After the reversal, speed only climbs back to slowScrollSpeed, so the reel creeps home.
        if (changingDirectionB)
        {
            if (scrollSpeed < slowScrollSpeed)
            {
                scrollSpeed += scrollSpeedChangeSpeed * Time.deltaTime;
                
                if (scrollSpeed > slowScrollSpeed)
                {
                    scrollSpeed = slowScrollSpeed;
                }
            }
        }
        else
        {
            if (isScrolling && !stopScroll)
            {
                if (scrollSpeed < FullScrollSpeed)
                {
                    scrollSpeed += scrollSpeedChangeSpeed * Time.deltaTime;

                    if (scrollSpeed > FullScrollSpeed)
                    {
                        scrollSpeed = FullScrollSpeed;
                    }
                }
            }
            else if (stopScroll)
            {
                scrollSpeed -= scrollSpeedChangeSpeed * Time.deltaTime;

                // Overshoot: once speed falls below 0.3 the direction flips and the creep-back
                // phase begins.
                if (changingDirectionA)
                {
                    if (scrollSpeed < StopScrollSpeed)
                    {
                        changingDirectionA = false;
                        changingDirectionB = true;
                        scrollUp = !scrollUp;
                    }
                }
                else if (!changingDirectionB)
                {
                    // Outside a reversal, speed bottoms out at slowScrollSpeed, so the reel keeps
                    // moving until the target reaches the centre.
                    if (scrollSpeed < slowScrollSpeed)
                    {
                        scrollSpeed = slowScrollSpeed;
                    }
                }

                // Once slow, the centre frame is forced to the target, whatever the wraps left
                // there, and the overshoot begins.
                if (fixDirection && (scrollSpeed <= slowScrollSpeed))
                {
                    if (images[1].texture != desiredImage)
                    {
                        images[1].texture = desiredImage;
                    }

                    changingDirectionA = true;

                    fixDirection = false;
                }
            }
        }

        if (isScrolling)
        {
            scrollPos.y += scrollSpeed * (scrollUp ? 1.0f : -1.0f) * Time.deltaTime;

            bool endScroll = false;

            // During the final creep back, the reel stops when scrollPos.y crosses 0 in its
            // direction of travel instead of wrapping.
            if (stopScroll && !changingDirectionA && !fixDirection)
            {
                if (!scrollUp && (scrollPos.y < 0.0f))
                {
                    endScroll = true;
                }
                else if (scrollUp && (scrollPos.y > 0.0f))
                {
                    endScroll = true;
                }
            }
            else
            {

                // The loops handle a step longer than one frame height by shifting once per wrap.
                while (scrollPos.y < -SingleFrameHeight)
                {
                    scrollPos.y += SingleFrameHeight;

                    ShiftImagesDown();

                    // Stopping can only start on a wrap made at full speed after the spin time has
                    // run out.
                    if (!scroll && (scrollSpeed >= FullScrollSpeed))
                    {
                        endScroll = true;
                    }
                }

                // Example: y = 1.5 moving up at speed 10 for 0.1 s reaches 2.5, wraps to 0.49 and
                // calls ShiftImagesUp once.
                while (scrollPos.y > SingleFrameHeight)
                {
                    scrollPos.y -= SingleFrameHeight;

                    ShiftImagesUp();

                    if (!scroll && (scrollSpeed >= FullScrollSpeed))
                    {
                        endScroll = true;
                    }
                }
            }

            if (endScroll)
            {
                // Final stop: the position resets to 0, the settle zooms start, the centre frame
                // is checked against the target and both neighbours get fresh filler.
                if (!fixDirection && stopScroll)
                {
                    scrollSpeed = 0.0f;
                    isScrolling = false;

                    scrollPos.y = 0.0f;

                    StartCoroutine(ZoomRoutine());

                    if (images[1].texture != desiredImage)
                    {
                        images[1].texture = desiredImage;
                        Debug.LogError("WRONG IMAGE");
                    }

                    images[0].texture = inBetweenImages[Random.Range(0, inBetweenImages.Length)];
                    images[2].texture = inBetweenImages[Random.Range(0, inBetweenImages.Length)];
                }
                else
                {
                    // First trigger: the target goes into the slot that the next wrap moves to the
                    // centre, which is images[0] moving up and images[2] moving down.
                    if (scrollUp)
                    {
                        images[0].texture = desiredImage;
                    }
                    else
                    {
                        images[2].texture = desiredImage;
                    }

                    fixDirection = true;
                }

                stopScroll = true;
            }

            // Playback follows direction and speed. At full speed 10 the animation runs at 3x, or
            // -3x when moving down.
            thisAnimation[AnimationName].speed = (scrollUp ? 1.0f : -1.0f) * scrollSpeed * FullScrollSpeedRecip * AnimationSpeed;

            audioScrollLoop.volume = scrollSpeed * FullScrollSpeedRecip * ScrollAudioVolume;

            // Lerp clamps its factor, so blur runs from 3 at rest to 50 at full speed.
            motionBlurEffect.MotionScale = Mathf.Lerp(MotionBlurMultiplyMin, MotionBlurMultiplyMax, scrollSpeed * FullScrollSpeedRecip);
        }
        else
        {
            thisAnimation[AnimationName].speed = 0.0f;

            audioScrollLoop.volume = 0.0f;

            scrollPos.y = 0.0f;

            motionBlurEffect.MotionScale = MotionBlurMultiplyMin;
        }

        scroller.transform.localPosition = scrollPos;

        fakeMotion.CaptureMovement();
    }

    /// <summary>
    /// images[1] is the centred frame. Each shift moves a neighbour into it and fills the vacated
    /// end with a random filler.
    /// </summary>
    private void ShiftImagesDown()
    {
        images[0].texture = images[1].mainTexture;
        images[1].texture = images[2].mainTexture;
        images[2].texture = inBetweenImages[Random.Range(0, inBetweenImages.Length)];
    }

    private void ShiftImagesUp()
    {
        images[2].texture = images[1].mainTexture;
        images[1].texture = images[0].mainTexture;
        images[0].texture = inBetweenImages[Random.Range(0, inBetweenImages.Length)];
    }

    [ContextMenu("Scroll")]
    public void Scroll()
    {
        scroll = true;
        stopScroll = false;
        isScrolling = true;
        fixDirection = false;

        changingDirectionA = false;
        changingDirectionB = false;
    }

    public void SetToImage(Texture desiredImage)
    {
        // Changes only the centre frame. The parameter hides the field, so the desiredImage field
        // keeps its old value.
        images[1].texture = desiredImage;
    }

    public void ScrollToImage(Texture image, float scrollTime, bool scrollUp)
    {
        if (!isScrolling)
        {
            dirCount = 0;
        }

        // A request extends the spin time only when it does not oppose the net direction already
        // queued. For example, up, up, down leaves dirCount at 2 before the down, so that down
        // adds nothing. Added time is capped, so 2.5 s left plus 2 s gives 4.
        if (scrollUp && dirCount > -1)
        {
            this.scrollTime = Mathf.Min(this.scrollTime + scrollTime, MaxScrollTime);
        }
        else if (!scrollUp && dirCount < 1)
        {
            this.scrollTime = Mathf.Min(this.scrollTime + scrollTime, MaxScrollTime);
        }

        dirCount += scrollUp ? 1 : -1;

        scroll = true;
        stopScroll = false;
        isScrolling = true;
        fixDirection = false;

        changingDirectionA = false;
        changingDirectionB = false;

        this.desiredImage = image;
        this.scrollUp = scrollUp;

        scrollSpeedChangeSpeed = Random.Range(ScrollSpeedChangeSpeedMin, ScrollSpeedChangeSpeedMax);
        slowScrollSpeed = Random.Range(SlowScrollSpeedMin, SlowScrollSpeedMax);

        // Starting a zoom bumps zoomRoutineCount, which ends any zoom still running.
        StartCoroutine(ZoomRoutineOne());
    }

    IEnumerator ZoomRoutineOne()
    {
        zoomRoutineCount++;

        int zCheck = zoomRoutineCount;

        yield return new WaitForSeconds(0.2f);

        float t = Random.Range(0.1f, 0.4f);

        float tRecip = 1.0f / t;

        Vector3 startScale = scroller.localScale;
        Vector3 endScale = Vector3.one * Mathf.Lerp(ZoomMin, ZoomMax, Random.value);

        while (t > 0.0f)
        {
            if (zCheck != zoomRoutineCount)
            {
                yield break;
            }

            // Setting parent keeps the blur quad's world transform, so unparenting it around the
            // scale change leaves its size untouched.
            motionBlurQuad.parent = null;

            // Interpolates from startScale to endScale as t falls. For example, t = 0.25 gives
            // tRecip 4, so after 0.125 s the scale is halfway.
            scroller.localScale = Vector3.Lerp(endScale, startScale, t * tRecip);

            motionBlurQuad.parent = scroller;

            t -= Time.deltaTime;

            if (t < 0.0f)
            {
                t = 0.0f;
            }

            yield return null;
        }
    }

    IEnumerator ZoomRoutine()
    {
        zoomRoutineCount++;

        int zCheck = zoomRoutineCount;

        // The integer Random.Range excludes 5, which gives 2, 3 or 4. Since 3 becomes 4, there are
        // either 2 or 4 zooms.
        int numZooms = Random.Range(2, 5);

        if ((numZooms == 3) || (numZooms > 4))
        {
            numZooms = 4;
        }

        for (int i = 0; i < numZooms; ++i)
        {
            if (zCheck != zoomRoutineCount)
            {
                yield break;
            }

            float t = Random.Range(0.1f, 0.4f);

            float tRecip = 1.0f / t;

            Vector3 startScale = scroller.localScale;
            Vector3 endScale = Vector3.one * Mathf.Lerp(ZoomMin, ZoomMax, Random.value);

            // The knob turns 5 to 30 degrees per second, signed by whether this zoom grows or
            // shrinks the reel.
            float rotateAmount = Mathf.Sign(endScale.x - startScale.x) * Random.Range(5.0f, 30.0f);

            if (i == (numZooms - 1))
            {
                // The last zoom always returns to scale 1, and the knob turns that way.
                endScale = Vector3.one;
                rotateAmount = Mathf.Sign(endScale.x - startScale.x) * Mathf.Abs(rotateAmount);
            }

            while (t > 0.0f)
            {
                if (zCheck != zoomRoutineCount)
                {
                    yield break;
                }

                motionBlurQuad.parent = null;

                scroller.localScale = Vector3.Lerp(endScale, startScale, t * tRecip);

                motionBlurQuad.parent = scroller;

                focusKnob.Rotate(0.0f, 0.0f, rotateAmount * Time.deltaTime);

                t -= Time.deltaTime;

                if (t < 0.0f)
                {
                    t = 0.0f;
                }

                yield return null;
            }
        }

        // Reached only when no newer zoom has cancelled this one.
        scroller.localScale = Vector3.one;
    }
}
