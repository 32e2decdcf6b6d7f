using System.Collections;
using UnityEngine;

/// <summary>
/// Lets a broken weapon piece fall for a while, then takes away its rigidbody and colliders so it
/// stays where it lies as scenery.
/// </summary>
public class RemovePhysicsAndCollision : MonoBehaviour
{
    public float removeAfterTime = 5.0f;

    IEnumerator Start()
    {
        yield return new WaitForSeconds(removeAfterTime);

        Collider[] colliders = GetComponentsInChildren<Collider>();
        for (int i = 0; i < colliders.Length; i++)
        {
            Destroy(colliders[i]);
        }

        Rigidbody thisRigidbody = GetComponent<Rigidbody>();
        if (thisRigidbody)
        {
            Destroy(thisRigidbody);
        }

        Destroy(this);
    }
}
