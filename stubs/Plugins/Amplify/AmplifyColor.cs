// Stand-in for Amplify Color: the colour grading effect, keeping its lookup textures and blend amount (it draws nothing).
using UnityEngine;

public class AmplifyColorBase : MonoBehaviour
{
    public Texture LutTexture;
    public Texture LutBlendTexture;
    /// <summary>How far the grading has moved from LutTexture towards LutBlendTexture, 0 to 1.</summary>
    public float BlendAmount;
}

public class AmplifyColorEffect : AmplifyColorBase
{
}
