using UnityEngine;

/// <summary>
/// A button on the microfiche reader whose look follows its state (0 normal, 1 highlighted,
/// 2 pressed): the state's material is put on its renderer.
/// </summary>
public class MicroficheButton : MonoBehaviour
{
    public Renderer buttonRenderer;
    public Material[] stateMaterials;

    public virtual void SetButtonState(int buttonState)
    {
        if (buttonRenderer && stateMaterials != null && buttonState >= 0 && buttonState < stateMaterials.Length)
        {
            buttonRenderer.sharedMaterial = stateMaterials[buttonState];
        }
    }
}
