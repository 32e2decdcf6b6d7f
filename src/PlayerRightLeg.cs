/*
 * After animation each frame, shifts the leg by offsetMax in local space, scaled by how steeply
 * the camera looks down.
 */
using UnityEngine;

public class PlayerRightLeg : MonoBehaviour
{
	public Transform cameraTransform;
	public Vector3 offsetMax;

	private void LateUpdate()
	{
		float cameraForwardY = cameraTransform.forward.y;

		if (cameraForwardY < 0.0f)
		{
            transform.Translate(offsetMax * -cameraForwardY, Space.Self);
        }
	}
}
