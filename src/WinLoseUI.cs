/*
 * Shows the end-of-level panel while the game reports death or a win, enabling the matching
 * message; otherwise it hides the panel. The button handlers act only while the panel is visible.
 */
using UnityEngine;
using UnityEngine.UI;

public class WinLoseUI : MonoBehaviour
{
	public GameObject firstOption;
	public Text winText;
	public Text loseText;
	
	private CanvasGroup canvasGroup;

	private bool showing;


	void OnEnable()
	{
		canvasGroup = GetComponent<CanvasGroup>();
	}


	void LateUpdate()
	{
		if (GameManager.DeadOrWon)
		{
			// showing is never reset here, so ShowStats runs at most once for each instance of
			// this component.
			if (!showing)
			{
				showing = true;
				GetComponent<EndOfLevelStats>().ShowStats();
			}

			ShowGroup();

			winText.enabled = GameManager.HasWon;
			loseText.enabled = GameManager.IsDead;
		}
		else
		{
			HideGroup();
		}
	}


	public void RestartLevel()
	{
		// While the panel is hidden its alpha is 0, so restart requests are ignored.
		if (canvasGroup.alpha > 0f)
		{
			GameManager.RestartLevel();
		}
	}


	public void ResturnToMenu()
	{
		if (canvasGroup.alpha > 0f)
		{
			GameManager.LoadMenu();
		}
	}


	private void HideGroup()
	{
		if (canvasGroup.alpha > 0f)
		{
			canvasGroup.alpha = 0f;
			canvasGroup.blocksRaycasts = false;
			canvasGroup.interactable = false;
		}
	}


	private void ShowGroup()
	{
		// This runs only on the change from hidden to shown, so the first option is selected once
		// each time the panel appears, not on every frame.
		if (canvasGroup.alpha < 1f)
		{
			InputSystem.SelectUIObject(firstOption);
			canvasGroup.alpha = 1f;
			canvasGroup.blocksRaycasts = true;
			canvasGroup.interactable = true;
		}
	}
}
