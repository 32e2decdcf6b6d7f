/*
 * Shows its CanvasGroup at full alpha while paused and hides it otherwise; with no group assigned
 * it disables itself.
 */
using UnityEngine;

public class PauseBasedVisibility : MonoBehaviour
{
	public CanvasGroup canvasGroup;

	private void OnEnable ()
	{
		if (canvasGroup == null)
		{
			enabled = false;
		}
	}

	private void Update ()
	{
		if (GameManager.Paused)
		{
			canvasGroup.alpha = 1f;
		}
		else
		{
			canvasGroup.alpha = 0f;
		}
	}
}
