/*
 * Drains sink water once the plug moves more than 0.1 units from where it started. It then plays
 * the drain sound, lowers the water 0.5 units over five seconds and destroys it.
 */
using UnityEngine;

public class ToiletSinkWater : MonoBehaviour {

	private const float plugMinDistance = 0.1f;
	private const float plugMinDistanceSqr = plugMinDistance * plugMinDistance;

	public Transform plug;
	public string sinkDrainSound;

	private Vector3 plugPosition;
	private Vector3 position;
	private Vector3 positionTarget;

	private bool draining = false;

	private float t = 0;
	private float speed = 0.2f;

	void OnEnable()
	{
		position = transform.position;
		positionTarget = position;
		positionTarget.y -= 0.5f;

		plugPosition = plug.position;
	}

	void Update()
	{
		if(draining)
		{
			t += Time.deltaTime * speed;

			if( t >= 1 )
			{
				transform.position = positionTarget;
				Destroy( gameObject );
			}
			else
			{
				// Squaring t eases the drop in; at 2.5 seconds the water has fallen only 0.125
				// units.
				transform.position = Vector3.Lerp(position, positionTarget, t * t);
			}
		}
		else
		{
			if( Vector3.SqrMagnitude( plug.position - plugPosition ) > plugMinDistanceSqr )
			{
				draining = true;

				JALVIRIOSoundManager.PlayOneShot(sinkDrainSound, transform.position, JALVIRIOSoundManager.SoundType.Effect);
			}
		}
	}
}
