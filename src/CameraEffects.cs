using UnityEngine;
using System.Collections;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// Hit feedback on the main camera: shakes, snaps (the view knocked away from a hit, settling
/// back) and a vignette blur. Called statically; the component applies the offsets each frame in
/// LateUpdate and takes them off again at the end of the frame, so the camera's own movement and
/// the player's vignette settings are never changed by them.
/// </summary>
public class CameraEffects : MonoBehaviour
{
    private const float SnapAngle = 5f;
    private const float SnapRoll = 2f;
    private const float SnapTime = 0.3f;

    private static float shakeX, shakeY, shakeTime, shakeElapsed;
    private static Vector3 snapEuler;
    private static float snapElapsed = SnapTime;
    private static float vignetteIntensity, vignetteBlur, vignetteTime, vignetteElapsed;

    // What LateUpdate applied this frame, taken off again at the end of the frame.
    private Transform shakenCamera;
    private Vector3 appliedPosition;
    private Quaternion appliedRotation = Quaternion.identity;
    private VignetteAndChromaticAberration blurredVignette;
    private float appliedIntensity, appliedBlur;

    /// <summary>
    /// Shakes the camera up to amountX sideways and amountY up and down (metres), fading out over
    /// time seconds. A weaker shake does not cut a stronger one short.
    /// </summary>
    public static void Shake(float amountX, float amountY, float time)
    {
        float left = ShakeStrength();
        if (amountX >= shakeX * left && amountY >= shakeY * left)
        {
            shakeX = amountX;
            shakeY = amountY;
            shakeTime = time;
            shakeElapsed = 0f;
        }
    }

    // Hit from the front: the head goes back and the view up.
    public static void SnapBack()
    {
        Snap(new Vector3(-SnapAngle, 0f, 0f));
    }

    // Hit from behind: the view goes down.
    public static void SnapForward()
    {
        Snap(new Vector3(SnapAngle, 0f, 0f));
    }

    // Hit on the right: the view turns and tilts left.
    public static void SnapLeft()
    {
        Snap(new Vector3(0f, -SnapAngle, SnapRoll));
    }

    // Hit on the left: the view turns and tilts right.
    public static void SnapRight()
    {
        Snap(new Vector3(0f, SnapAngle, -SnapRoll));
    }

    /// <summary>
    /// Raises the player's vignette to the given intensity and blur at once; both ease back to
    /// what the player has set over time seconds.
    /// </summary>
    public static void VignetteBlur(float intensity, float blur, float time)
    {
        vignetteIntensity = intensity;
        vignetteBlur = blur;
        vignetteTime = time;
        vignetteElapsed = 0f;
    }

    private static void Snap(Vector3 euler)
    {
        snapEuler = euler;
        snapElapsed = 0f;
    }

    private static float ShakeStrength()
    {
        return shakeElapsed < shakeTime ? 1f - shakeElapsed / shakeTime : 0f;
    }

    void OnEnable()
    {
        StartCoroutine(RemoveAtEndOfFrame());
    }

    void OnDisable()
    {
        Remove();
    }

    void LateUpdate()
    {
        // Nothing is applied while paused; the effects carry on afterwards. Real time, so slow
        // motion does not stretch them.
        if (GameManager.Paused)
        {
            return;
        }
        float deltaTime = TimeScaleManager.UnscaledUnPausedDeltaTime;
        bool shaking = Advance(ref shakeElapsed, shakeTime, deltaTime);
        bool snapping = Advance(ref snapElapsed, SnapTime, deltaTime);
        bool blurring = Advance(ref vignetteElapsed, vignetteTime, deltaTime);

        Transform cameraTransform = CameraManager.MainCameraTransform();
        if (cameraTransform && (shaking || snapping))
        {
            Vector3 position = Vector3.zero;
            if (shaking)
            {
                float strength = ShakeStrength();
                position = cameraTransform.localRotation * new Vector3(
                    Random.Range(-shakeX, shakeX) * strength,
                    Random.Range(-shakeY, shakeY) * strength,
                    0f);
            }

            Quaternion rotation = Quaternion.identity;
            if (snapping)
            {
                // Knocked away at once, then eased back.
                float t = 1f - snapElapsed / SnapTime;
                rotation = Quaternion.Euler(snapEuler * (t * t));
            }

            cameraTransform.localPosition += position;
            cameraTransform.localRotation = cameraTransform.localRotation * rotation;
            shakenCamera = cameraTransform;
            appliedPosition = position;
            appliedRotation = rotation;
        }

        VignetteAndChromaticAberration vignette = EntityManager.MainPlayer ? EntityManager.MainPlayer.vignette : null;
        if (vignette && blurring)
        {
            float t = 1f - vignetteElapsed / vignetteTime;
            appliedIntensity = Mathf.Max(0f, vignetteIntensity - vignette.intensity) * t;
            appliedBlur = Mathf.Max(0f, vignetteBlur - vignette.blur) * t;
            vignette.intensity += appliedIntensity;
            vignette.blur += appliedBlur;
            blurredVignette = vignette;
        }
    }

    // Moves an effect's clock on; false once the effect is over.
    private static bool Advance(ref float elapsed, float duration, float deltaTime)
    {
        if (elapsed >= duration)
        {
            return false;
        }
        elapsed += deltaTime;
        return elapsed < duration;
    }

    private IEnumerator RemoveAtEndOfFrame()
    {
        while (true)
        {
            yield return new WaitForEndOfFrame();
            Remove();
        }
    }

    private void Remove()
    {
        if (shakenCamera)
        {
            shakenCamera.localRotation = shakenCamera.localRotation * Quaternion.Inverse(appliedRotation);
            shakenCamera.localPosition -= appliedPosition;
        }
        shakenCamera = null;

        if (blurredVignette)
        {
            blurredVignette.intensity -= appliedIntensity;
            blurredVignette.blur -= appliedBlur;
        }
        blurredVignette = null;
    }
}
