/*
 * Shows an intro notice for the sandbox level and keeps two text displays of the spawned enemy and
 * weapon counts from WorldButtonSpawner against their limits.
 */
using UnityEngine;

public class SandboxLevel : MonoBehaviour
{
    public SimpleTextMesh enemiesSpawnedText;
    public SimpleTextMesh weaponsSpawnedText;

    /// <summary>
    /// Cached counts let the text be rebuilt only when a count changes, not every frame. Because
    /// they start at 0, the text is not written until the first spawn.
    /// </summary>
    private int previousNumSpawnedEnemies = 0;
    private int previousNumSpawnedWeapons = 0;

    void Start()
    {
        DebugInfo.ShowInfo("The Sandbox level is a bonus level for testing.\nIt will evolve and be added to throughout Early Access", 10.0f);
    }

    void Update()
    {
        if (previousNumSpawnedEnemies != WorldButtonSpawner.SpawnedEnemyCount)
        {
            previousNumSpawnedEnemies = WorldButtonSpawner.SpawnedEnemyCount;
            enemiesSpawnedText.text = string.Format("{0}/{1} ENEMIES SPAWNED\nRESTART LEVEL TO RESET ", previousNumSpawnedEnemies, WorldButtonSpawner.MaxEnemySpawns);
        }

        if (previousNumSpawnedWeapons != WorldButtonSpawner.SpawnedWeaponCount)
        {
            previousNumSpawnedWeapons = WorldButtonSpawner.SpawnedWeaponCount;
            weaponsSpawnedText.text = string.Format("{0}/{1} WEAPONS SPAWNED\nRESTART LEVEL TO RESET ", previousNumSpawnedWeapons, WorldButtonSpawner.MaxWeaponSpawns);
        }
    }
}
