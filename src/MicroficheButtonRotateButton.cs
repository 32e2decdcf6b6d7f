/*
 * A MicroficheButton whose SetButtonState override ignores every requested state.
 */
using UnityEngine;

public class MicroficheButtonRotateButton : MicroficheButton
{
    public override void SetButtonState(int buttonState)
    {
    }
}
