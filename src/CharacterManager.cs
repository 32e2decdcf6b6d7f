using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the player and the living enemies, and decides whom each enemy fights. Characters of
/// different factions are hostile (the player is faction 0, enemies default to -1); the cheats
/// turn the player away from every enemy's choice, or set all enemies on each other.
/// </summary>
public static class CharacterManager
{
    /// <summary>
    /// The chance an enemy with another enemy to fight goes after the player instead.
    /// </summary>
    private const float GoAfterPlayerChance = 0.5f;

    public static Player player;
    public static bool ForcedCombat;
    /// <summary>
    /// Kills in the current level.
    /// </summary>
    public static int EnemiesKilled;

    private static List<Enemy> enemies = new List<Enemy>(64);
    /// <summary>
    /// For each entry of enemies, the enemy its numAttackers count was raised on, or null.
    /// </summary>
    private static List<Enemy> attacking = new List<Enemy>(64);

    public static void NewLevel()
    {
        EnemiesKilled = 0;

        // Enemies of the old level are gone; the new level's ones registered as they were enabled.
        for (int i = enemies.Count - 1; i >= 0; i--)
        {
            if (enemies[i] == null)
            {
                RemoveAt(i);
            }
        }
    }

    public static void AddEnemy(Enemy enemy)
    {
        if (enemy == null || IndexOf(enemy) >= 0)
        {
            return;
        }

        enemies.Add(enemy);
        attacking.Add(null);

        Enemy targetEnemy = enemy.Target as Enemy;
        if (!ReferenceEquals(targetEnemy, null) && !ReferenceEquals(targetEnemy, enemy))
        {
            targetEnemy.numAttackers++;
            attacking[attacking.Count - 1] = targetEnemy;
        }
    }

    /// <summary>
    /// Safe to call more than once: a killed enemy is removed by Kill and again by OnDisable.
    /// </summary>
    public static void RemoveEnemy(Enemy enemy)
    {
        int index = IndexOf(enemy);
        if (index >= 0)
        {
            RemoveAt(index);
        }
    }

    /// <summary>
    /// Sets the enemy's target at once and keeps every enemy's count of attackers.
    /// </summary>
    public static void SetEnemyTarget(Enemy enemy, IEnemyTarget target)
    {
        if (ReferenceEquals(enemy, null) || ReferenceEquals(target, enemy))
        {
            return;
        }

        enemy.Target = target;

        int index = IndexOf(enemy);
        if (index < 0)
        {
            return;
        }

        Enemy targetEnemy = target as Enemy;
        if (ReferenceEquals(attacking[index], targetEnemy))
        {
            return;
        }

        StopCountingAttack(index);

        if (!ReferenceEquals(targetEnemy, null))
        {
            targetEnemy.numAttackers++;
            attacking[index] = targetEnemy;
        }
    }

    /// <summary>
    /// Chooses a target for the enemy and sets it. Candidates are the player, while active and
    /// not ignored, and the other active enemies in combat; all of them only when hostile. Among
    /// enemies the one with the fewest other attackers wins, then the nearest. With both kinds
    /// available the player is chosen at random, never when enemies kill each other. With no
    /// candidate the target is cleared.
    /// </summary>
    public static void FindTargetForEnemy(Enemy enemy)
    {
        if (ReferenceEquals(enemy, null))
        {
            return;
        }

        bool playerAvailable = player != null && player.IsActive() && !CheatsManager.EnemiesIgnorePlayer && player.GetFaction() != enemy.GetFaction();

        Enemy bestEnemy = null;
        int bestAttackers = int.MaxValue;
        float bestDistanceSqr = float.MaxValue;
        Vector3 position = enemy.transform.position;

        for (int i = 0, count = enemies.Count; i < count; i++)
        {
            Enemy other = enemies[i];
            if (other == null || ReferenceEquals(other, enemy) || !other.IsActive() || !other.InCombat())
            {
                continue;
            }

            if (!CheatsManager.EnemiesKillEachother && other.GetFaction() == enemy.GetFaction())
            {
                continue;
            }

            // This enemy's own attack on the candidate does not count against it.
            int attackers = other.numAttackers;
            if (ReferenceEquals(enemy.Target, other))
            {
                attackers--;
            }

            float distanceSqr = (other.GetTargetPosition() - position).sqrMagnitude;
            if (attackers < bestAttackers || (attackers == bestAttackers && distanceSqr < bestDistanceSqr))
            {
                bestEnemy = other;
                bestAttackers = attackers;
                bestDistanceSqr = distanceSqr;
            }
        }

        IEnemyTarget target;
        if (bestEnemy == null)
        {
            target = playerAvailable ? player : null;
        }
        else if (!playerAvailable || CheatsManager.EnemiesKillEachother)
        {
            target = bestEnemy;
        }
        else
        {
            target = RandomShouldEnemyGoAfterPlayer() ? (IEnemyTarget)player : bestEnemy;
        }

        SetEnemyTarget(enemy, target);
    }

    /// <summary>
    /// A random choice to send an enemy after the player; never while the player is dead or
    /// ignored.
    /// </summary>
    public static bool RandomShouldEnemyGoAfterPlayer()
    {
        if (player == null || !player.IsActive() || CheatsManager.EnemiesIgnorePlayer)
        {
            return false;
        }

        return Random.value < GoAfterPlayerChance;
    }

    private static int IndexOf(Enemy enemy)
    {
        // Compared by reference: destroyed enemies all compare equal to null, and to each other.
        for (int i = 0, count = enemies.Count; i < count; i++)
        {
            if (ReferenceEquals(enemies[i], enemy))
            {
                return i;
            }
        }

        return -1;
    }

    private static void RemoveAt(int index)
    {
        StopCountingAttack(index);
        enemies.RemoveAt(index);
        attacking.RemoveAt(index);
    }

    private static void StopCountingAttack(int index)
    {
        Enemy attacked = attacking[index];
        if (!ReferenceEquals(attacked, null) && attacked.numAttackers > 0)
        {
            attacked.numAttackers--;
        }

        attacking[index] = null;
    }
}
