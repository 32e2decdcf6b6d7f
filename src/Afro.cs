using UnityEngine;

public class Afro : MonoBehaviour
{
	public GameObject[] combs;

	// Use this for initialization
	void Start ()
	{
		// The integer Random.Range excludes its top, so this picks one of the combs. Every other
		// entry is destroyed.
		int comb = Random.Range(0, combs.Length);
		for (int c = 0, cLen = combs.Length; c < cLen; c++)
		{
			if (comb != c)
			{
				Destroy(combs[c]);
			}
		}
	}
}
