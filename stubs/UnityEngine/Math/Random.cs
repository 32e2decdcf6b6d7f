// Part of the stand-in for the Unity engine's maths types: Random, a seedable static generator.
using System;

namespace UnityEngine
{
	public static class Random
	{
		private static int s_Seed;
		private static System.Random s_Generator = new System.Random(0);

		// Setting the seed restarts the sequence, so the same seed always gives the same values.
		public static int seed
		{
			get { return s_Seed; }
			set
			{
				s_Seed = value;
				s_Generator = new System.Random(value);
			}
		}

		// 0..1, both ends included.
		public static float value
		{
			get { return (float)(s_Generator.Next() / (double)(int.MaxValue - 1)); }
		}

		// max is excluded; gives min when max <= min.
		public static int Range(int min, int max)
		{
			if (max <= min) return min;
			return (int)s_Generator.NextInt64(min, max);
		}

		// min and max are both included; min may be larger than max.
		public static float Range(float min, float max)
		{
			float v = min + (max - min) * value;
			return Mathf.Clamp(v, Math.Min(min, max), Math.Max(min, max));
		}

		public static Vector3 insideUnitSphere
		{
			get
			{
				while (true)
				{
					Vector3 v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
					if (v.sqrMagnitude <= 1f) return v;
				}
			}
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				while (true)
				{
					Vector3 v = insideUnitSphere;
					float sqr = v.sqrMagnitude;
					if (sqr > 1E-4f) return v / (float)Math.Sqrt(sqr);
				}
			}
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				while (true)
				{
					Vector2 v = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
					if (v.sqrMagnitude <= 1f) return v;
				}
			}
		}

		// Uniformly distributed unit quaternion (Shoemake's method).
		public static Quaternion rotation
		{
			get
			{
				double u1 = s_Generator.NextDouble(), u2 = s_Generator.NextDouble() * 2.0 * Math.PI, u3 = s_Generator.NextDouble() * 2.0 * Math.PI;
				double a = Math.Sqrt(1.0 - u1), b = Math.Sqrt(u1);
				return new Quaternion((float)(a * Math.Sin(u2)), (float)(a * Math.Cos(u2)), (float)(b * Math.Sin(u3)), (float)(b * Math.Cos(u3)));
			}
		}
	}
}
