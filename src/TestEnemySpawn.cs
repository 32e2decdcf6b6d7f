/*
 * Each press of the top-row 0 key spawns a copy of enemy at this object's position and rotation.
 */
using UnityEngine;

public class TestEnemySpawn : MonoBehaviour
{
	public GameObject enemy;

	void OnEnable ()
	{
	}

	void Update ()
	{
		if( Input.GetKeyDown( KeyCode.Alpha0 ) )
		{
			Instantiate( enemy, transform.position, transform.rotation );
		}
	}
}
