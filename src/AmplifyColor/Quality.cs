/*
 * Defines two quality levels, Mobile (0) and Standard (1), in declaration order.
 */
using UnityEngine;

namespace AmplifyColor
{
	public enum Quality
	{
		Mobile,
		Standard
	}
}
