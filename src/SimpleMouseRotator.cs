using UnityEngine;

/// <summary>
/// The player's look: turns its transform by the look actions, within rotationRange (degrees,
/// whole span) around where it started, scaled by the mouse sensitivity and with the vertical
/// reversed while the controls are inverted.
/// </summary>
public class SimpleMouseRotator : MonoBehaviour
{
	public Vector2 rotationRange = new Vector2(60f, 60f);
	public float rotationSpeed = 5f;

	private Vector3 targetAngles;
	private Quaternion originalRotation;

	private void Start()
	{
		originalRotation = transform.localRotation;
	}

	private void Update()
	{
		float speed = rotationSpeed * InputSystem.MouseSensitivity;
		float vertical = InputSystem.GetAxis(InputSystem.ActionLookUpDown) * (InputSystem.ControlsInverted ? -1f : 1f);
		targetAngles.y = Mathf.Clamp(targetAngles.y + InputSystem.GetAxis(InputSystem.ActionLookLeftRight) * speed, -rotationRange.y * 0.5f, rotationRange.y * 0.5f);
		targetAngles.x = Mathf.Clamp(targetAngles.x + vertical * speed, -rotationRange.x * 0.5f, rotationRange.x * 0.5f);
		transform.localRotation = originalRotation * Quaternion.Euler(-targetAngles.x, targetAngles.y, 0f);
	}
}
