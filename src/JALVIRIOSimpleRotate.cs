using UnityEngine;

public class JALVIRIOSimpleRotate : MonoBehaviour
{
    public Vector3 eulerAnglePerSecond;
    public bool localSpace = true;

    // Update is called once per frame
    void Update()
    {
        // Scaling by deltaTime makes the rate per second, not per frame.
        transform.Rotate(eulerAnglePerSecond * Time.deltaTime, localSpace ? Space.Self : Space.World);
    }
}
