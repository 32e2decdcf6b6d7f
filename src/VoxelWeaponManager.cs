using UnityEngine;

// Keeps track of voxel weapons that have hit voxel objects.
public class VoxelWeaponManager : MonoBehaviour
{
	/// <summary>
	/// Capacity of the per-frame hit list; each weapon piece takes at most one slot per frame.
	/// </summary>
	const int					VoxelWeaponHitsLength = 100;

	static int 					VoxelWeaponHitsCount = 0;
	public static VoxelWeapon[]	VoxelWeaponHits = new VoxelWeapon [VoxelWeaponHitsLength];
	
	void OnEnable()
	{
		Clear();
	}

	public static void Clear()
	{
		for ( int i=0; i < VoxelWeaponHitsLength; ++i )
		{
			VoxelWeaponHits[i] = null;
		}

		VoxelWeaponHitsCount = 0;
	}

	// Records a weapon hit to be processed later.
	public static void RegisterVoxelWeaponHit(VoxelWeapon voxelWeapon)
	{
		VoxelWeaponHits[VoxelWeaponHitsCount] = voxelWeapon;
		VoxelWeaponHitsCount++;
	}
	
	// Late update.
	void LateUpdate()
	{
		// Pieces register during physics callbacks and are processed here once, after all Updates,
		// then the list is emptied for the next frame.
		for ( int i=0; i < VoxelWeaponHitsCount; ++i )
		{
			// A piece destroyed since it registered leaves a null that is skipped.
			if (VoxelWeaponHits[i])
			{
				VoxelWeaponHits[i].HandleHitObjects();
			}

			VoxelWeaponHits[i] = null;
		}
		
		VoxelWeaponHitsCount = 0;
	}
}
