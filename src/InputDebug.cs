/*
 * Stores the mouse position every frame in a 1024-slot ring buffer that wraps and overwrites the
 * oldest slot. OnGUI draws nothing.
 */
using UnityEngine;

public class InputDebug : MonoBehaviour
{
	private const int BufferLength = 1024;

	private int currentIndex;
	private Vector2[] mouseInputs = new Vector2[BufferLength];


	void Update()
	{
		Vector3 inputIn = Input.mousePosition;
		mouseInputs[currentIndex] = new Vector2(inputIn.x, inputIn.y);

		currentIndex++;
		if (currentIndex >= BufferLength)
		{
			currentIndex = 0;
		}
	}


	void OnGUI()
	{
	}
}
