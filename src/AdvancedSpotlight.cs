using UnityEngine;

/// <summary>
/// A spot light kept by AdvancedLightRenderer beside its AdvancedLights; Culled is set from the
/// camera's culling group.
/// </summary>
public class AdvancedSpotlight : MonoBehaviour
{
    private bool culled;
    public bool Culled
    {
        get { return culled; }
        set { culled = value; }
    }
}
