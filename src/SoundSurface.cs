/*
 * Marks an object with one of three surface types: Default, Carpet or Wood.
 */
using UnityEngine;

public class SoundSurface : MonoBehaviour
{
	public enum SurfaceType
	{
		Default,
		Carpet,
		Wood
	}
	
	public SoundSurface.SurfaceType surfaceType;
}
