using UnityEngine;

/// <summary>
/// Per-level scene settings in a static Instance: where fallen enemies are put back, the points
/// idle enemies wander between and the camera's clip planes. Instance is cleared on destroy.
/// </summary>
public class Level : MonoBehaviour
{
    private const float DefaultCameraNearClip = 0.05f;
    private const float DefaultCameraFarClip = 1000f;

    public static Level Instance = null;

    public Transform enemyResetPoint;
    public Transform[] wanderPoints = new Transform[0];

    public float cameraNearClip = DefaultCameraNearClip;
    public float cameraFarClip = DefaultCameraFarClip;

    // A scene with no Level gets the defaults.
    public static float CameraNearClip
    {
        get { return Instance ? Instance.cameraNearClip : DefaultCameraNearClip; }
    }

    public static float CameraFarClip
    {
        get { return Instance ? Instance.cameraFarClip : DefaultCameraFarClip; }
    }

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// One of the wander points at random. With none, the Level's own position, or the origin
    /// when the scene has no Level.
    /// </summary>
    public static Vector3 GetRandomPosition()
    {
        if (!Instance)
        {
            return Vector3.zero;
        }

        Transform[] points = Instance.wanderPoints;
        if (points == null || points.Length == 0)
        {
            return Instance.transform.position;
        }

        Transform point = points[Random.Range(0, points.Length)];
        return point ? point.position : Instance.transform.position;
    }
}
