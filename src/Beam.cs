using UnityEngine;

/// <summary>
/// The smite beam. It plays at SmiteSpeed so that, in the 0.1 smite time scale, it lands in
/// about two real seconds; the smite's damage waits SmiteSpeedRecip game seconds for it. The
/// beam object removes itself once it has struck and faded.
/// </summary>
public class Beam : MonoBehaviour
{
    public const float SmiteSpeed = 5f;
    public const float SmiteSpeedRecip = 1f / SmiteSpeed;

    // The strike, then as long again to fade.
    private const float LifeTime = 2f * SmiteSpeedRecip;

    void Start()
    {
        Destroy(gameObject, LifeTime);
    }
}
