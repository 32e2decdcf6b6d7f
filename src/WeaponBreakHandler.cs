/*
 * Replaces the shared material of this object's renderer with the given material.
 */
using UnityEngine;

public class WeaponBreakHandler : MonoBehaviour {

	public void SetMaterial(Material material)
	{
		GetComponent<Renderer>().sharedMaterial = material;
	}
}
