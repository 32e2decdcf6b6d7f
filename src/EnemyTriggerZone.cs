/*
 * Sets up a box trigger that holds a group of enemies until the player walks in. Awake marks each
 * listed enemy as waiting and links every enemy to all the others. Start can keep the box off
 * until everyone is angry. On player entry it starts combat for all of them and removes itself.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(BoxCollider))]
public class EnemyTriggerZone : MonoBehaviour
{
	public Enemy[] enemies;
	public bool onlyActivePostCombat;
	public bool enterCombatWithOthers = true;

	void Awake()
	{
		BoxCollider bc = GetComponent<BoxCollider>();
		bc.isTrigger = true;

		bc.gameObject.layer = LayerMask.NameToLayer("EnemyCollide");

		// Make enemies wait for this trigger
		int enemiesLength = enemies.Length;
		for(int i = 0; i < enemiesLength; ++i)
		{
			enemies[i].waitForTrigger = true;

			// Make all enemies aware of each other
			if( enterCombatWithOthers )
			{
				for( int j = 0; j < enemiesLength; ++j )
				{
					// Don't ourselves
					if( i == j )
						continue;

					// Does it exist
					bool exists = false;

					// Each enemy's list is scanned before adding, so enemies already listed are
					// not added twice. With three enemies and empty lists, each list ends up
					// holding the other two.
					int othersLength = enemies[i].enterCombatWithOthers.Length;

					for( int k = 0; k < othersLength; ++k )
					{
						if( enemies[i].enterCombatWithOthers[k] == enemies[j] )
						{
							exists = true;
							break;
						}
					}

					// Add it if it does not exist
					if( !exists )
					{
						System.Array.Resize<Enemy>( ref enemies[i].enterCombatWithOthers, othersLength + 1 );
						enemies[i].enterCombatWithOthers[ othersLength ] = enemies[j];
					}
				}
			}
		}
	}

	IEnumerator Start()
	{
		if( onlyActivePostCombat )
		{
			// Shut it off until everyone is angry
			BoxCollider bc = GetComponent<BoxCollider>();
			bc.enabled = false;

			// Checked once per frame; the zone cannot fire until the flag is set.
			while( !EntityManager.EveryoneIsAngry )
			{
				yield return null;
			}

			// Turn it back on
			bc.enabled = true;
		}
		yield break;
	}
	
	public void Trigger()
	{
		EntityManager.StartCombat();

		int enemiesLength = enemies.Length;
		for (int i = 0; i < enemiesLength; ++i)
		{
			enemies[i].StartCombat(0.3f);
		}
		
		// Destroying the zone keeps later player entries from starting combat again.
		GameObject.Destroy(gameObject);
	}
	
	void OnTriggerEnter(Collider otherCollider)
	{
		if(otherCollider.GetComponent<Player>())
		{
			Trigger();
		}
	}
	
	void OnDrawGizmosSelected()
	{
		var b = GetComponent<BoxCollider>();
		
		Gizmos.color = new Color(1.0f, 0.1f, 0.1f, 0.3f);		
		// Converts the collider's local centre and size into world space, so the gizmo follows the
		// zone's position and scale.
		Gizmos.DrawCube(transform.TransformPoint(b.center), transform.TransformVector(b.size));
	}
}
