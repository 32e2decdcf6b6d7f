/*
 * Keeps player.nearbyEnemies in step with living enemies whose own collider or head collider
 * enters or leaves this trigger. Once LevelProgression reports killsP above 0.5, an entering enemy
 * may also be randomly set to target the player.
 */
using System.Collections.Generic;
using UnityEngine;

public class NearbyEnemyTrigger : MonoBehaviour
{
	public Player player;

	private LevelProgression levelProgression;
	
	private void OnEnable()
	{
		levelProgression = FindObjectOfType<LevelProgression>();
	}

	private void OnTriggerEnter(Collider otherCollider)
	{
		var enemy = otherCollider.GetComponent<Enemy>();

		if (enemy == null)
		{
			// Head colliders carry no Enemy component, so they are resolved through their enemy
			// reference.
			var bodyPartHead = otherCollider.GetComponent<BodyPartHead>();
			if (bodyPartHead)
			{
				enemy = bodyPartHead.enemy;
			}
		}

		if (enemy != null && enemy.isDead == false)
		{
			player.nearbyEnemies.Add(enemy);

			if (levelProgression && levelProgression.killsP > 0.5f && CharacterManager.RandomShouldEnemyGoAfterPlayer())
			{
				CharacterManager.SetEnemyTarget(enemy, CharacterManager.player);
			}
		}
	}

	private void OnTriggerExit(Collider otherCollider)
	{
		var enemy = otherCollider.GetComponent<Enemy>();

		if (enemy == null)
		{
			var bodyPartHead = otherCollider.GetComponent<BodyPartHead>();
			if (bodyPartHead)
			{
				enemy = bodyPartHead.enemy;
			}
		}

		// Exit mirrors entry, including the check that the enemy is still alive.
		if (enemy != null && enemy.isDead == false)
		{
			player.nearbyEnemies.Remove(enemy);
		}
	}
}
