/*
 * Lets the Space key cut the test voxel object along this plane, using the transform's up vector
 * as the normal and its position as a point on the plane. A static helper clears every filled
 * voxel on the normal side of a given plane.
 */
using UnityEngine;

// A plane that cuts away any voxels part of a test voxel object it is facing.
public class VoxelSlicePlane : MonoBehaviour
{
	public VoxelObject			testVoxelObject;
	
	#region Methods
	
	// Update.
	void Update()
	{
		if ( Input.GetKeyDown(KeyCode.Space) )
		{
			testVoxelObject.SliceByPlane(transform.up, transform.position);
		}
	}
	
	// Slices the voxel object.
	public static void SliceVoxelObject(VoxelObject voxelObject, Plane slicePlane)
	{
		for ( int x=0; x < voxelObject.width; ++x )
		{
			for ( int y=0; y < voxelObject.height; ++y )
			{
				for ( int z=0; z < voxelObject.depth; ++z )
				{
					// Blocks sit in a flat array with z varying fastest, so with depth 4 the block
					// (0,2,3) is at index 2*4 + 3 = 11.
					int index = (x * voxelObject.heightTimesDepth) + (y * voxelObject.depth) + z;
					if ( voxelObject.blocks[index] > 0 )
					{
						Vector3 blockPos = voxelObject.BlockToWorldPosition(x, y, z);
						// GetSide is true on the side the normal points to, so only filled blocks
						// in front of the plane are cleared.
						if ( slicePlane.GetSide(blockPos) )
						{
							voxelObject.SetBlock(x, y, z, 0);
						}
					}
				}
			}
		}
	}
	
	// Debug.
	void OnDrawGizmos()
	{
		float planeSize = 5.0f;
		
		Gizmos.matrix = transform.localToWorldMatrix;
			
		Gizmos.color = new Color(1.00f, 0.10f, 0.00f, 0.20f);
		// A box only 0.001 thick along local y draws as a flat 5 by 5 square lying in the plane,
		// with up as its normal.
		Gizmos.DrawCube(Vector3.zero, new Vector3(planeSize, 0.001f, planeSize));
		
		Gizmos.color = new Color(1.00f, 0.10f, 0.00f, 0.50f);
		Gizmos.DrawWireCube(Vector3.zero, new Vector3(planeSize, 0.001f, planeSize));
		
		Gizmos.color = new Color(1.00f, 0.75f, 0.50f, 0.50f);
		Gizmos.DrawLine(Vector3.zero, Vector3.up * 0.3f);
		Gizmos.DrawLine(Vector3.forward * -planeSize * 0.5f, Vector3.forward * planeSize * 0.5f);
		Gizmos.DrawLine(Vector3.right * -planeSize * 0.5f, Vector3.right * planeSize * 0.5f);
	
		// Resets the matrix so that gizmos drawn later are not placed in this plane's local space.
		Gizmos.matrix = Matrix4x4.identity;
	}

	#endregion
}
