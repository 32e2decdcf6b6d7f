/*
 * Spawns enemies or weapons at random points over this object's renderer bounds, which are
 * captured in OnEnable. Points are spread across the full x and z extents and placed just above
 * the top of the bounds.
 */
using UnityEngine;
using System;

public class SpawnArea : MonoBehaviour
{
	private Bounds bounds;

	void OnEnable()
	{
		// The bounds are cached once, so moving or resizing the object after it is enabled does
		// not change where things spawn.
		bounds = GetComponent<Renderer>().bounds;
	}

	public void SpawnEnemies(Enemy.EnemyInstanceSettings enemyType, int count)
	{
		// The static spawn settings are set once for the whole batch, and each enemy gets a random
		// facing around the vertical axis.
		Enemy.readFromInstanceSettings = true;
		Enemy.instanceSettings = enemyType;

		for(int i = 0; i < count; ++i)
		{
			EntityManager.SpawnEnemy(GetRandomPosition(), Quaternion.Euler(0.0f, UnityEngine.Random.Range(0.0f, 360.0f), 0.0f));
		}
	}

	public void SpawnWeapon(Weapon weaponType, int count)
	{
		for(int i = 0; i < count; ++i)
		{
			// Weapons get a random rotation on all three axes.
			Instantiate(weaponType, GetRandomPosition(), Quaternion.Euler(UnityEngine.Random.Range(0.0f, 360.0f), UnityEngine.Random.Range(0.0f, 360.0f), UnityEngine.Random.Range(0.0f, 360.0f)));
		}
	}

	public Vector3 GetRandomPosition()
	{
		return new Vector3(bounds.center.x 	+ UnityEngine.Random.Range(-bounds.extents.x, bounds.extents.x),
		                   bounds.center.y	+ bounds.extents.y + 0.1f,
		                   bounds.center.z	+ UnityEngine.Random.Range(-bounds.extents.z, bounds.extents.z));
	}
}
