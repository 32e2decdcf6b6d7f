/*
 * Provides a level exit that stays invisible and untouchable until LevelProgression reports that
 * all enemies are dead. When the player then touches it, the level is marked as won,
 * LevelProgression's win sequence starts, the exit hides again and the win is logged to analytics.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelExitZone : MonoBehaviour
{
	private Renderer thisRenderer;
	private Collider thisCollider;

	private LevelProgression levelProgression;

	private bool showing = false;

	void OnEnable()
	{
		thisRenderer = GetComponent<Renderer>();
		thisCollider = GetComponent<Collider>();
		levelProgression = FindObjectOfType<LevelProgression>();

		// Turning off both renderer and collider keeps the exit from being seen or triggered
		// early.
		Hide();
	}

	/// <summary>
	/// Runs after the frame's Updates, so it sees the kill fraction LevelProgression calculated
	/// this frame.
	/// </summary>
	void LateUpdate()
	{
		// HasWon stops the exit from reappearing after Hide once the level has been won.
		if(!showing && !GameManager.HasWon && levelProgression.AreAllEnemiesDead())
			Show();
	}

	void Show()
	{
		showing = true;
		thisRenderer.enabled = true;
		thisCollider.enabled = true;
	}

	void Hide()
	{
		showing = false;
		thisRenderer.enabled = false;
		thisCollider.enabled = false;
	}

	void OnTriggerEnter(Collider otherCollider)
	{
		// Searching the parents lets any child collider of the player count.
		Player player = otherCollider.GetComponentInParent<Player>();

		if(player)
		{
			// HasWon is set before Hide, so LateUpdate cannot show the exit again.
			GameManager.HasWon = true;
			levelProgression.StartWinRoutine();
			Hide();


            // Logs the level name and elapsed level time. The second event truncates the time to
            // whole seconds.
            JALVIRIOAnalytics.LogUnityEvent("LevelWon", new Dictionary<string, object>{
                {"LevelName", Application.loadedLevelName },
                {"GameTime", GameManager.LevelTime}
            });

            JALVIRIOAnalytics.LogGoogleEvent("LevelWon", Application.loadedLevelName, (int)GameManager.LevelTime);

		}
	}
}
