/*
 * Defines a four-step quality setting and a five-kind object category, each numbered from zero.
 */
using UnityEngine;

namespace AmplifyMotion
{
	public enum Quality
	{
		Mobile,
		Standard,
		Standard_SM3,
		SoftEdge_SM3
	}

	public enum ObjectType
	{
		None,
		Solid,
		Skinned,
		Cloth,
		Particle
	}
}
