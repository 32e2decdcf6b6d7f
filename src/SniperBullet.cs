using UnityEngine;

/// <summary>
/// The sniper's bullet, a tracer that flies from the sniper's point to its target and removes
/// itself there.
/// </summary>
public class SniperBullet : MonoBehaviour
{
    // Metres per second, in game time.
    public float speed = 200f;

    private Vector3 target;
    private bool flying;

    public void Setup(Vector3 start, Vector3 target)
    {
        this.target = target;
        transform.position = start;

        Vector3 direction = target - start;
        if (direction != Vector3.zero)
        {
            transform.rotation = Quaternion.LookRotation(direction);
        }
        flying = true;
    }

    void Update()
    {
        if (!flying)
        {
            return;
        }

        transform.position = Vector3.MoveTowards(transform.position, target, speed * Time.deltaTime);
        if (transform.position == target)
        {
            flying = false;
            Destroy(gameObject);
        }
    }
}
