using UnityEngine;

/// <summary>
/// One CullingGroup for every LOD object in the level, measured from the main camera. Each object
/// gets a slot in BoundingSpheres (callers move their sphere in place) and a callback that is told
/// its visibility and distance band when they change. The group is made by the first registration
/// and let go when the last object deregisters, so each level gets one for its own camera.
/// </summary>
public class LODCullingManager
{
    public delegate void LODStateChanged(bool isVisible, int distanceBand);

    public const int MaxLODObjects = 1024;

    // Band 0 is within 10 m and band 5 beyond 60 m. Enemies hide their detail renderers past band
    // 1 and their whole body past band 4.
    private static readonly float[] BandDistances = new float[] { 10f, 20f, 30f, 45f, 60f };

    public static BoundingSphere[] BoundingSpheres = new BoundingSphere[MaxLODObjects];

    private static LODStateChanged[] callbacks = new LODStateChanged[MaxLODObjects];
    private static CullingGroup cullingGroup;
    private static Camera referenceCamera;
    private static int registeredCount;
    private static int usedSlots;

    /// <summary>
    /// Returns the slot for the object, or -1 when every slot is taken.
    /// </summary>
    public static int RegisterLODObject(Vector3 center, float radius, LODStateChanged callback)
    {
        int index = -1;
        for (int i = 0; i < MaxLODObjects; i++)
        {
            if (callbacks[i] == null)
            {
                index = i;
                break;
            }
        }
        if (index < 0)
        {
            Debug.LogWarning("LODCullingManager: no free slot for another LOD object");
            return -1;
        }

        SetupCullingGroup();

        BoundingSpheres[index] = new BoundingSphere(center, radius);
        callbacks[index] = callback;
        registeredCount++;
        if (index >= usedSlots)
        {
            usedSlots = index + 1;
            cullingGroup.SetBoundingSphereCount(usedSlots);
        }

        return index;
    }

    public static void DeregisterLODObject(int index)
    {
        if (index < 0 || index >= MaxLODObjects || callbacks[index] == null)
        {
            return;
        }

        callbacks[index] = null;
        registeredCount--;

        // Only trailing free slots can be dropped from the count; slots in use keep their index.
        while (usedSlots > 0 && callbacks[usedSlots - 1] == null)
        {
            usedSlots--;
        }

        if (registeredCount == 0)
        {
            cullingGroup.Dispose();
            cullingGroup = null;
            referenceCamera = null;
        }
        else
        {
            cullingGroup.SetBoundingSphereCount(usedSlots);
        }
    }

    private static void SetupCullingGroup()
    {
        if (cullingGroup == null)
        {
            cullingGroup = new CullingGroup();
            cullingGroup.onStateChanged = StateChanged;
            cullingGroup.SetBoundingSpheres(BoundingSpheres);
            cullingGroup.SetBoundingSphereCount(usedSlots);
            cullingGroup.SetBoundingDistances(BandDistances);
        }

        // Measured from the main camera, picked up again if the camera was replaced.
        if (referenceCamera == null)
        {
            referenceCamera = Camera.main;
            if (referenceCamera)
            {
                cullingGroup.targetCamera = referenceCamera;
                cullingGroup.SetDistanceReferencePoint(referenceCamera.transform);
            }
        }
    }

    private static void StateChanged(CullingGroupEvent sphere)
    {
        int index = sphere.index;
        if (index < 0 || index >= MaxLODObjects)
        {
            return;
        }

        LODStateChanged callback = callbacks[index];
        if (callback != null)
        {
            callback(sphere.isVisible, sphere.currentDistance);
        }
    }
}
