// Stand-in for Unity Standard Assets utility scripts: FOVKick, CurveControlledBob, LerpControlledBob.
using System;
using System.Collections;
using UnityEngine;

namespace UnityStandardAssets.Utility
{
    /// <summary>Widens the camera's field of view when running starts and narrows it back, on a linear ramp.</summary>
    [Serializable]
    public class FOVKick
    {
        public Camera Camera;
        [HideInInspector] public float originalFov;
        public float FOVIncrease = 5f;
        public float TimeToIncrease = 0.5f;
        public float TimeToDecrease = 0.5f;

        public void Setup(Camera camera)
        {
            Camera = camera;
            originalFov = camera.fieldOfView;
        }

        public IEnumerator FOVKickUp()
        {
            return Ramp(originalFov + FOVIncrease, TimeToIncrease);
        }

        public IEnumerator FOVKickDown()
        {
            return Ramp(originalFov, TimeToDecrease);
        }

        /// <summary>Moves the field of view from where it is to the target over the duration, a step each frame.</summary>
        IEnumerator Ramp(float target, float duration)
        {
            float start = Camera.fieldOfView;
            float t = 0f;
            while (t < duration)
            {
                t += Time.deltaTime;
                Camera.fieldOfView = Mathf.Lerp(start, target, t / duration);
                yield return null;
            }
            Camera.fieldOfView = target;
        }
    }

    /// <summary>
    /// Head bob while walking: the camera sways left and right once per cycle and up and down
    /// VerticaltoHorizontalRatio times per cycle, on a sine curve; a cycle lasts bobBaseInterval
    /// at speed 1.
    /// </summary>
    [Serializable]
    public class CurveControlledBob
    {
        public float HorizontalBobRange = 0.1f;
        public float VerticalBobRange = 0.1f;
        public float VerticaltoHorizontalRatio = 2f;

        float cyclePositionX;
        float cyclePositionY;
        float bobBaseInterval;
        Vector3 originalCameraPosition;

        public void Setup(Camera camera, float bobBaseInterval)
        {
            this.bobBaseInterval = bobBaseInterval;
            originalCameraPosition = camera.transform.localPosition;
            cyclePositionX = 0f;
            cyclePositionY = 0f;
        }

        /// <summary>The camera's local position for this frame; each call moves along the cycle by speed times the frame time.</summary>
        public Vector3 DoHeadBob(float speed)
        {
            float x = originalCameraPosition.x + Mathf.Sin(cyclePositionX * 2f * Mathf.PI) * HorizontalBobRange;
            float y = originalCameraPosition.y + Mathf.Sin(cyclePositionY * 2f * Mathf.PI) * VerticalBobRange;
            if (bobBaseInterval > 0f)
            {
                float step = speed * Time.deltaTime / bobBaseInterval;
                cyclePositionX = Mathf.Repeat(cyclePositionX + step, 1f);
                cyclePositionY = Mathf.Repeat(cyclePositionY + step * VerticaltoHorizontalRatio, 1f);
            }
            return new Vector3(x, y, originalCameraPosition.z);
        }
    }

    /// <summary>A dip on landing: the offset goes from 0 to BobAmount over BobDuration, then back to 0 over the same time.</summary>
    [Serializable]
    public class LerpControlledBob
    {
        public float BobDuration = 0.2f;
        public float BobAmount = 0.1f;

        float offset;

        public float Offset()
        {
            return offset;
        }

        public IEnumerator DoBobCycle()
        {
            float t = 0f;
            while (t < BobDuration)
            {
                offset = Mathf.Lerp(0f, BobAmount, t / BobDuration);
                t += Time.deltaTime;
                yield return null;
            }
            t = 0f;
            while (t < BobDuration)
            {
                offset = Mathf.Lerp(BobAmount, 0f, t / BobDuration);
                t += Time.deltaTime;
                yield return null;
            }
            offset = 0f;
        }
    }
}
