/*
 * The O key spawns testPrefab one unit ahead and parents it here; Space throws the held object
 * along this transform's forward with throwStrength; a left click with nothing held spawns and
 * throws in the same frame.
 */
using UnityEngine;

public class ObjectHold : MonoBehaviour
{
    public PhysicsObject heldObject;
    public GameObject testPrefab;
    public float throwStrength = 50f;


    private void OnEnable()
    {
        
    }

    private void Update()
    {
        if (heldObject == null)
        {
            if (Input.GetKeyUp(KeyCode.O))
            {
                CreateObject();
            }
        }

        if (heldObject != null)
        {
            if (Input.GetKeyDown(KeyCode.Space))
            {
                ThrowObject(throwStrength);
            }
        }

        if (!heldObject && Input.GetMouseButtonDown(0))
        {
            CreateObject();
            ThrowObject(throwStrength);
        }
    }

    public void ThrowObject(float power)
    {
        // Unparents before applying force, then clears heldObject so another object can be
        // created; heldObject must be set.
        heldObject.UnParent();
        heldObject.AddForce(transform.forward * power);
        heldObject = null;
    }

    void CreateObject()
    {
        heldObject = Instantiate(testPrefab, transform.position + transform.forward, transform.rotation).GetComponent<PhysicsObject>();
        heldObject.ParentTo(transform);
    }
}
