using UnityEngine;

/// <summary>
/// Static access to the level's main camera. The camera is looked up again once the cached one
/// is gone, e.g. after a level load.
/// </summary>
public class CameraManager
{
    private static Camera mainCamera;

    private static Camera MainCamera()
    {
        if (mainCamera == null)
        {
            mainCamera = Camera.main;
        }
        return mainCamera;
    }

    public static Transform MainCameraTransform()
    {
        Camera camera = MainCamera();
        return camera ? camera.transform : null;
    }

    /// <summary>
    /// Cameras parented under the main camera (the highlight camera) get the same planes.
    /// </summary>
    public static void SetCameraPlanes(float near, float far)
    {
        Camera camera = MainCamera();
        if (!camera)
        {
            return;
        }

        Camera[] cameras = camera.GetComponentsInChildren<Camera>();
        for (int i = 0; i < cameras.Length; i++)
        {
            cameras[i].nearClipPlane = near;
            cameras[i].farClipPlane = far;
        }
    }

    /// <summary>
    /// Frees the camera from the player's head, as on death: the player's arms, legs and mouse
    /// look go, so the camera can be placed freely.
    /// </summary>
    public static void SeparateCameraFromPlayer()
    {
        if (EntityManager.MainPlayer)
        {
            EntityManager.MainPlayer.SeparateCameraAndHide();
        }
        else
        {
            Transform cameraTransform = MainCameraTransform();
            if (cameraTransform)
            {
                cameraTransform.SetParent(null, true);
            }
        }
    }

    public static void SetCameraPosition(Transform target)
    {
        Transform cameraTransform = MainCameraTransform();
        if (cameraTransform && target)
        {
            cameraTransform.position = target.position;
            cameraTransform.rotation = target.rotation;
        }
    }
}
