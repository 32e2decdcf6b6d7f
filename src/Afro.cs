using UnityEngine;

public class Afro : MonoBehaviour
{
	public GameObject[] combs;

	// Use this for initialization
	void Start ()
	{
		// The integer Random.Range excludes 5, so this picks 0 to 4. Every other entry is
		// destroyed, and if the pick exceeds the array, none remain.
		int comb = Random.Range(0, 5);
		for (int c = 0, cLen = combs.Length; c < cLen; c++)
		{
			if (comb != c)
			{
				Destroy(combs[c]);
			}
		}
	}
}
