/// <summary>
/// Debug switches. FreeCam makes the first-person controller fly where the camera looks, with no
/// gravity, grounding or collisions.
/// </summary>
public class DebugManager
{
    public static bool FreeCam;
}
