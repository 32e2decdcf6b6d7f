/*
 * Clears the Text, waits timeBeforeStart, then adds one character back every charWait seconds. For
 * example, 10 characters at 0.1 s take 1 s after the delay.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class UITypewriter : MonoBehaviour
{
	public Text text;
	public float timeBeforeStart;
	public float charWait = 0.1f;


	IEnumerator Start()
	{
		int numChars = text.text.Length;
		string finalText = text.text;
		string newText = string.Empty;
		text.text = newText;

		yield return new WaitForSeconds(timeBeforeStart);

		for (int i = 0; i < numChars; i++)
		{
			yield return new WaitForSeconds(charWait);
			newText += finalText[i];
			text.text = newText;
		}

		// The complete text is restored at the end, which also covers a starting text of zero
		// length.
		text.text = finalText;
	}
}
