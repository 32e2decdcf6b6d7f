/*
 * Hides the HUD canvas group once, on the first frame the player is dead or has won; this code
 * never shows it again.
 */
using UnityEngine;

public class GameHUD : MonoBehaviour
{
    private CanvasGroup canvasGroup;

    private bool isShowing = true;

    private void OnEnable()
    {
        canvasGroup = this.GetComponent<CanvasGroup>();
    }

    private void LateUpdate()
    {
        if (isShowing && GameManager.DeadOrWon)
        {
            canvasGroup.alpha = 0f;
            isShowing = false;
        }
    }
}
