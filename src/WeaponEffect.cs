/*
 * Declares the event hooks that each weapon effect component must implement: attack, swing,
 * thrust, throw, drop and the two pick-ups.
 */
using UnityEngine;

public abstract class WeaponEffect : MonoBehaviour
{
	public Weapon weapon;

	public abstract void Attack();
	public abstract void Swing();
	public abstract void Thrust();
	public abstract void Throw();
	public abstract void Drop();
	public abstract void PlayerPickUp();
	public abstract void EnemyPickUp();
}
