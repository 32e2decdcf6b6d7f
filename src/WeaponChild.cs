/*
 * Links a child object back to its owning Weapon, set through Setup or the inspector.
 */
using UnityEngine;

public class WeaponChild : MonoBehaviour
{
	public Weapon parentWeapon;

    public void Setup(Weapon parentWeapon)
    {
        this.parentWeapon = parentWeapon;
    }
}
