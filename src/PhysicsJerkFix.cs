using UnityEngine;

/// <summary>
/// Smooths sudden jumps of this object's rigidbody velocity: a change larger than
/// maxVelocityChange in one physics step is cut back to that size.
/// </summary>
public class PhysicsJerkFix : MonoBehaviour
{
    public float maxVelocityChange = 10.0f;

    private Rigidbody thisRigidbody;
    private Vector3 previousVelocity;

    void OnEnable()
    {
        // Looked up again on enable, because Ragdoll removes and re-adds bone rigidbodies.
        thisRigidbody = GetComponent<Rigidbody>();
        previousVelocity = thisRigidbody ? thisRigidbody.velocity : Vector3.zero;
    }

    void FixedUpdate()
    {
        if (!thisRigidbody)
        {
            return;
        }

        Vector3 velocity = thisRigidbody.velocity;
        Vector3 change = velocity - previousVelocity;

        if (change.sqrMagnitude > maxVelocityChange * maxVelocityChange)
        {
            velocity = previousVelocity + Vector3.ClampMagnitude(change, maxVelocityChange);
            thisRigidbody.velocity = velocity;
        }

        previousVelocity = velocity;
    }
}
