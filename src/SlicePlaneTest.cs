/*
 * Pressing G passes every assigned cut plane to the voxel object in a single slice call.
 */
using UnityEngine;

public class SlicePlaneTest : MonoBehaviour
{
	public VoxelSlicePlane[] cutPlanes;
	public VoxelObject voxelObject;

	void Update ()
	{
		if (Input.GetKeyDown(KeyCode.G))
		{
			voxelObject.SliceByPlane(cutPlanes);
		}
	}
}
