/*
 * Rolls roll about its local z axis from 0 to 90 degrees each second, then restarts, while thing
 * keeps the forward it had on enable.
 */
using UnityEngine;

public class RollThing : MonoBehaviour
{
	public Transform roll;
	public Transform thing;

	Quaternion		startR;
	Vector3			dir;
	float			t;

	void OnEnable ()
	{
		startR = roll.rotation;
		dir = thing.forward;
	}

	void Update ()
	{
		t += Time.deltaTime;
		// Wraps t back into (0, 1], so 1.3 becomes 0.3 and the angle restarts.
		while ( t > 1 )
		{
			t--;
		}
		roll.rotation = startR * Quaternion.Euler( 0, 0, 90 * t );
		thing.rotation = Quaternion.LookRotation( dir );
	}
}
