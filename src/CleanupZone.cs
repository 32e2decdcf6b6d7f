/*
 * Destroys the game object that owns any collider entering this trigger, along with that object's
 * children but not its parent.
 */
using UnityEngine;

public class CleanupZone : MonoBehaviour
{
	void OnTriggerEnter(Collider otherCollider)
	{
		Destroy(otherCollider.gameObject);
	}
}
