/*
 * Pushes door-layer rigidbodies away from this trigger: a push of 50 on entry, then 2 every
 * physics step while they stay inside.
 */
using UnityEngine;

public class DoorForceTrigger : MonoBehaviour {
	const float ForceEnter = 50f;
	const float ForceStay = 2f;

	void OnTriggerEnter(Collider other)
	{
		if(other.gameObject.layer == LayerManager.DoorLayer)
		{
			Rigidbody body = other.attachedRigidbody;
			if(body)
			{
				Vector3 force = body.worldCenterOfMass - transform.position;
				force.Normalize();
				// Applying the force at the trigger's position rather than the center of mass also
				// turns the door, instead of only sliding it.
				body.AddForceAtPosition(force * ForceEnter, transform.position);
			}
		}
	}

	void OnTriggerStay(Collider other)
	{
		if(other.gameObject.layer == LayerManager.DoorLayer)
		{
			Rigidbody body = other.attachedRigidbody;
			if(body)
			{
				Vector3 force = body.worldCenterOfMass - transform.position;
				force.Normalize();
				body.AddForceAtPosition(force * ForceStay, transform.position);
			}
		}
	}
}
