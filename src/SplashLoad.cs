/*
 * Splash screen. Awake marks the game as in a menu and fills in the version labels. The Start
 * coroutine fades the cover image out over about a second, holds for four seconds, fades it back
 * in, waits 0.1 s, and then loads either the override level or the menu. Pressing pause after the
 * first 0.3 s skips to the same level load.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class SplashLoad : MonoBehaviour
{
	private const string LevelMenu = "Menu";

	/// <summary>
	/// A non-empty value set before this scene loads redirects both load paths away from the menu.
	/// </summary>
	public static string LevelLoadOverride = string.Empty;

	public Image fadeImage;

	public Text earlyAccessVersionText;

	public Text buildInfoText;


	void Awake()
	{
		GameManager.InMenu = true;
		PaintTheTownRed.ReadBuildInfo();
		earlyAccessVersionText.text =  "Early Access Version " + PaintTheTownRed.EarlyAccessVersionNumber;
		buildInfoText.text = "v" + PaintTheTownRed.RuntimeVersion + "     r" + PaintTheTownRed.RuntimeBuildID;
	}


	IEnumerator Start()
	{
		Color c = fadeImage.color;
		c.a = 1f;
		fadeImage.color = c;

		float t = 1f;
		while (t >= 0f)
		{
			t -= Time.deltaTime;
			// Squaring t eases the fade; halfway through (t = 0.5) the alpha is 0.25.
			c.a = t*t;
			fadeImage.color = c;
			yield return null;
		}

		t = 4f;
		while (t >= 0f)
		{
			t -= Time.deltaTime;
			yield return null;
		}

		c.a = 1f;
		t = 1f;
		while (t >= 0f)
		{
			t -= Time.deltaTime;
			// The reverse curve: at t = 0.5 the alpha is 0.75.
			c.a = 1f - t*t;
			fadeImage.color = c;
			yield return null;
		}

		//fadeImage image should now be covering screen
		c.a = 1f;
		fadeImage.color = c;

		//give a bit of time to allow mouse movement to stop mouselook
		t = 0.1f;
		while (t >= 0f)
		{
			t -= Time.deltaTime;
			yield return null;
		}

		//load start screen if not overridden
		if (!string.IsNullOrEmpty(LevelLoadOverride))
		{
			Application.LoadLevel(LevelLoadOverride);
		}
		else
		{
			Application.LoadLevel(LevelMenu);
		}
	}


	void Update()
	{
		// Pause input in the first 0.3 s after startup is ignored.
		if (Time.realtimeSinceStartup > 0.3f)
		{
			if (InputSystem.GetButtonDown(InputSystem.ActionPause))
			{
				if (!string.IsNullOrEmpty(LevelLoadOverride))
				{
					Application.LoadLevel(LevelLoadOverride);
				}
				else
				{
					Application.LoadLevel(LevelMenu);
				}
			}
		}
	}
}
