// Stand-in for Unity Standard Assets image effects: Grayscale, ScreenOverlay, VignetteAndChromaticAberration, PostEffectsBase (they draw nothing and keep their values).
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class PostEffectsBase : MonoBehaviour
    {
    }

    /// <summary>Shows the picture in grey while enabled.</summary>
    public class Grayscale : MonoBehaviour
    {
    }

    public class ScreenOverlay : PostEffectsBase
    {
        public float intensity;
        public Texture2D texture;
    }

    public class VignetteAndChromaticAberration : PostEffectsBase
    {
        public float intensity;
        public float blur;
    }
}
