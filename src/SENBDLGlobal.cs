/*
 * Static fields shared across scripts: a rotation, a cube reference and a time scale.
 */
using UnityEngine;

public static class SENBDLGlobal {

	public static Quaternion sphereOfCubesRotation;
	public static SENBDLMainCube mainCube;

	public static float timeScale;
}
