// Stand-in for the Unity Standard Assets SimpleMouseRotator (in the global namespace, where Player.cs looks for it).
using UnityEngine;

/// <summary>Turns its transform by the mouse's movement, within rotationRange (degrees, whole span) around where it started.</summary>
public class SimpleMouseRotator : MonoBehaviour
{
    public Vector2 rotationRange = new Vector2(60f, 60f);
    public float rotationSpeed = 5f;

    Vector3 targetAngles;
    Quaternion originalRotation;

    void Start()
    {
        originalRotation = transform.localRotation;
    }

    void Update()
    {
        targetAngles.y = Mathf.Clamp(targetAngles.y + Input.GetAxis("Mouse X") * rotationSpeed, -rotationRange.y * 0.5f, rotationRange.y * 0.5f);
        targetAngles.x = Mathf.Clamp(targetAngles.x + Input.GetAxis("Mouse Y") * rotationSpeed, -rotationRange.x * 0.5f, rotationRange.x * 0.5f);
        transform.localRotation = originalRotation * Quaternion.Euler(-targetAngles.x, targetAngles.y, 0f);
    }
}
