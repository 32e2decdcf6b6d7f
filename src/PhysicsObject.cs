using UnityEngine;

/// <summary>
/// A rigidbody that can be held: while parented it is kinematic and moves with its holder.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class PhysicsObject : MonoBehaviour
{
    private Rigidbody thisRigidbody;

    void Awake()
    {
        thisRigidbody = GetComponent<Rigidbody>();
    }

    public void ParentTo(Transform parent)
    {
        thisRigidbody.isKinematic = true;
        transform.parent = parent;
    }

    public void UnParent()
    {
        transform.parent = null;
        thisRigidbody.isKinematic = false;
    }

    public void AddForce(Vector3 force)
    {
        thisRigidbody.AddForce(force, ForceMode.Impulse);
    }
}
