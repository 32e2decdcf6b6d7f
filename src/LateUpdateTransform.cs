/*
 * Each LateUpdate moves this object by translate, expressed in translateRelative's axes and scale.
 */
using UnityEngine;

public class LateUpdateTransform : MonoBehaviour
{
	public Vector3 translate;

	public Transform translateRelative;
	
	void LateUpdate()
	{
		transform.Translate( translateRelative.TransformVector( translate ), Space.World );
	}
}
