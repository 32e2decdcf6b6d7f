/*
 * Coroutine started with the object: unless the user is authorized, it waits 55 seconds of
 * unscaled time, so pausing does not stop it, shows the group at 0.4 alpha for 5 seconds, hides it
 * and repeats; authorization is rechecked once per cycle.
 */
using System.Collections;
using UnityEngine;

public class PiracyUI : MonoBehaviour 
{
	private const float ShowTime = 5f;
	private const float Frequency = 55f;

	public CanvasGroup canvasGroup;

	private IEnumerator Start ()
	{
		while (enabled)
		{
			if (GameManager.IsUserAuthorized ())
			{
				canvasGroup.alpha = 0f;
				break;
			}
			float _t = 0f;
			while (_t < Frequency)
			{
				_t += Time.unscaledDeltaTime;
				yield return null;
			}
			canvasGroup.alpha = 0.4f;
			_t = 0f;
			while (_t < ShowTime)
			{
				_t += Time.unscaledDeltaTime;
				yield return null;
			}
			canvasGroup.alpha = 0f;
		}
	}
}
