// Stand-in for Amplify Motion: the motion blur effect and the objects it tracks, keeping their values (it draws nothing).
using UnityEngine;

public class AmplifyMotionEffectBase : MonoBehaviour
{
    public float MotionScale = 1f;
    /// <summary>The layers whose objects are blurred; all by default.</summary>
    public LayerMask CullingMask = -1;
}

public class AmplifyMotionEffect : AmplifyMotionEffectBase
{
}

public class AmplifyMotionObjectBase : MonoBehaviour
{
}

public class AmplifyMotionObject : AmplifyMotionObjectBase
{
}

/// <summary>Motion made by hand for the blur: each capture keeps the transform's placement and the one before it.</summary>
public class AmplifyMotionFake : MonoBehaviour
{
    public Matrix4x4 previousMatrix { get; private set; } = Matrix4x4.identity;
    public Matrix4x4 currentMatrix { get; private set; } = Matrix4x4.identity;

    public void CaptureMovement()
    {
        previousMatrix = currentMatrix;
        currentMatrix = transform.localToWorldMatrix;
    }
}
