/*
 * Child trigger for one cube face. Its convex mesh collider reports colliders entering and leaving
 * to the parent renderer under triggerIndex, and LateUpdate pins its world rotation to
 * forcedRotation.
 */
using UnityEngine;

public class AdvancedLightDynamicTrigger : MonoBehaviour
{
	public int triggerIndex;
	public AdvancedLightDynamicRenderer parentRenderer;
	
	public bool forceRotation;
	public Quaternion forcedRotation;

	MeshCollider meshCollider;
	
	void OnEnable()
	{
		// OnEnable runs again when the light is reactivated; the collider and body made the first
		// time are kept.
		if(meshCollider == null)
			meshCollider = gameObject.AddComponent<MeshCollider>();
		meshCollider.convex = true;
		meshCollider.isTrigger = true;

		// Unity sends trigger events only when a Rigidbody is involved; freezing every axis and
		// turning off gravity keeps this one from moving.
		Rigidbody rigidbody = GetComponent<Rigidbody>();
		if(rigidbody == null)
			rigidbody = gameObject.AddComponent<Rigidbody>();
		rigidbody.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionZ;
		rigidbody.useGravity = false;
	}

	private void LateUpdate()
	{
		this.transform.rotation = forcedRotation;
	}

	void OnTriggerEnter(Collider other)
	{
		parentRenderer.ObjectEnteredFrustum(triggerIndex, other);
	}

	void OnTriggerExit(Collider other)
	{
		parentRenderer.ObjectExitedFrustum(triggerIndex, other);
	}

	public void AssignMesh(Mesh mesh)
	{
		meshCollider.sharedMesh = mesh;
		meshCollider.convex = true;
	}
}
