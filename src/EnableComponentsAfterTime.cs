/*
 * After time seconds of frame time, sets the enabled state of every listed behaviour and collider
 * to doEnable.
 */
using UnityEngine;
using System.Collections;

public class EnableComponentsAfterTime : MonoBehaviour {
	public Behaviour[] behaviours;
	public Collider[] colliders;
	public float time = 1f;
	public bool doEnable = true;

	IEnumerator Start()
	{
		float t = time;

		while(t > 0f)
		{
			yield return null;
			t -= Time.deltaTime;
		}

		// Disabling this component doesn't stop the coroutine, so this check is what makes it skip
		// the switch.
		if (enabled)
		{
			int numBehaviours = behaviours.Length;
			for (int i = 0; i < numBehaviours; i++)
			{
				behaviours[i].enabled = doEnable;
			}

			int numColliders = colliders.Length;
			for (int i = 0; i < numColliders; i++)
			{
				colliders[i].enabled = doEnable;
			}
		}
	}
}
