using System;
using UnityEngine;
using Rewired;

/// <summary>
/// Represents a gun weapon. Handles firing projectiles.
/// </summary>
public class WeaponGun : WeaponBase
{
	public Transform		shootPoint;
	public float			spreadAngle = 0.0f;

	public GameObject		bullet;

	public bool				chargedShot;

	public int				numBullets = 1;

	#region MonoBehaviour

	/// <summary>
	/// When we start attacking we fire our projectile.
	/// </summary>
	public override void StartAttacking()
	{
		// Each bullet has its own random spread, so a shot with several bullets fans out.
		for (int index = 0; index < numBullets; ++index)
		{
			GameObject bulletObject = Instantiate(bullet, shootPoint.position, shootPoint.rotation);
			// Pitch spread within plus or minus spreadAngle, then a random roll about the barrel,
			// so the offsets form a cone around shootPoint.forward.
			bulletObject.transform.Rotate(shootPoint.right, UnityEngine.Random.Range(-spreadAngle, spreadAngle), Space.World);
			bulletObject.transform.Rotate(shootPoint.forward, UnityEngine.Random.Range(0.0f, 360.0f), Space.World);
		}
	}

	#endregion
}
