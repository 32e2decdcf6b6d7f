/*
 * On press, spawns the requested numbers of randomly chosen weapons and enemy types through the
 * spawn area, one at a time. Release does nothing.
 */
using UnityEngine;

public class WorldButtonSpawner : WorldButtonAction
{
	/// <summary>
	/// These counters are static, so every spawner button shares the caps. This class only
	/// increments them.
	/// </summary>
	public static int SpawnedEnemyCount;
	public static int SpawnedWeaponCount;
	public static int MaxEnemySpawns = 100;
	public static int MaxWeaponSpawns = 100;

	public SpawnArea spawnArea;

	public int numWeaponsToSpawn;
	public Weapon[] weapons;

	public int numEnemiesToSpawn;
	public Enemy.EnemyInstanceSettings[] enemyTypes;

	public override void DoPressAction()
	{
		if(weapons != null && weapons.Length > 0)
		{
			for(int i = 0; i < numWeaponsToSpawn; i++)
			{
				// The cap is checked per spawn, so with a count of 98 and 5 requested, only 2
				// spawn.
				if (SpawnedWeaponCount < MaxWeaponSpawns)
				{
					spawnArea.SpawnWeapon(weapons[Random.Range(0, weapons.Length)], 1);
					SpawnedWeaponCount++;
				}
			}
		}

		if(enemyTypes != null && enemyTypes.Length > 0)
		{
			for(int i = 0; i < numEnemiesToSpawn; i++)
			{
				if (SpawnedEnemyCount < MaxEnemySpawns)
				{
					spawnArea.SpawnEnemies(enemyTypes[Random.Range(0, enemyTypes.Length)], 1);
					SpawnedEnemyCount++;
				}
			}
		}
	}

	public override void DoUnpressAction()
	{

	}

	[ContextMenu("Copy Mats from LevelSetup")]
	void CopyMaterialsFromLevelSetup()
	{
		LevelSetup setup = GetComponent<LevelSetup>();
		if(setup && enemyTypes != null && enemyTypes.Length > 0)
		{
			// Only the first enemy type receives the level's head materials.
			enemyTypes[0].overrideHeadMaterial = setup.randomHeadMaterials;
		}
	}
}
