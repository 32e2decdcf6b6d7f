/*
 * Pushes the nunchucks' end stick along the holder's forward direction with a fixed force on
 * attack. Every other weapon event does nothing.
 */
using UnityEngine;

public class NunchucksWeaponEffects : WeaponEffect
{
	public Rigidbody	nunchucksEndStick;

	const float			Force = 40.0f;
	
	public override void Attack()
	{
		Vector3 forceDir = weapon.characterHolding.GetTransform().forward;

		nunchucksEndStick.AddForce(forceDir * Force);
	}
	
	public override void Swing()
	{
	}
	
	public override void Thrust()
	{
	}
	
	public override void Throw()
	{
	}
	
	public override void Drop()
	{
	}
	
	public override void PlayerPickUp()
	{
	}
	
	
	public override void EnemyPickUp()
	{
	}
}
