// Stand-in for UnityEngine.Random: one shared xorshift128 generator. InitState(seed) makes the sequence repeatable
// (without it the seed comes from the clock, as a fresh Unity player does). value and Range(float, float) include
// both ends; Range(int, int) excludes max (and returns min when min == max).
using System;

namespace UnityEngine
{
	public static class Random
	{
		[Serializable]
		public struct State
		{
			int s0;
			int s1;
			int s2;
			int s3;

			internal State(uint a, uint b, uint c, uint d)
			{
				s0 = (int)a;
				s1 = (int)b;
				s2 = (int)c;
				s3 = (int)d;
			}

			internal uint S0 { get { return (uint)s0; } }
			internal uint S1 { get { return (uint)s1; } }
			internal uint S2 { get { return (uint)s2; } }
			internal uint S3 { get { return (uint)s3; } }
		}

		static uint s0, s1, s2, s3;

		static Random()
		{
			InitState(Environment.TickCount);
		}

		public static void InitState(int seed)
		{
			s0 = (uint)seed;
			s1 = s0 * 1812433253u + 1u;
			s2 = s1 * 1812433253u + 1u;
			s3 = s2 * 1812433253u + 1u;
		}

		public static State state
		{
			get { return new State(s0, s1, s2, s3); }
			set
			{
				s0 = value.S0;
				s1 = value.S1;
				s2 = value.S2;
				s3 = value.S3;
			}
		}

		static uint Next()
		{
			uint t = s0 ^ (s0 << 11);
			s0 = s1;
			s1 = s2;
			s2 = s3;
			s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
			return s3;
		}

		// Uniform in [0, 1], both ends included.
		public static float value
		{
			get { return (Next() & 0x7FFFFFu) / 8388607f; }
		}

		public static float Range(float minInclusive, float maxInclusive)
		{
			float t = value;
			return minInclusive + (maxInclusive - minInclusive) * t;
		}

		// [min, max) when min < max; (max, min] when min > max; min when equal.
		public static int Range(int minInclusive, int maxExclusive)
		{
			if (minInclusive < maxExclusive)
				return (int)(minInclusive + (long)(Next() % (ulong)((long)maxExclusive - minInclusive)));
			if (minInclusive > maxExclusive)
				return (int)(minInclusive - (long)(Next() % (ulong)((long)minInclusive - maxExclusive)));
			return minInclusive;
		}

		// Uniform point in the disc of radius 1.
		public static Vector2 insideUnitCircle
		{
			get
			{
				float angle = Range(0f, 2f * Mathf.PI);
				float radius = (float)Math.Sqrt(Range(0f, 1f));
				return new Vector2(radius * (float)Math.Cos(angle), radius * (float)Math.Sin(angle));
			}
		}

		// Uniform point on the sphere of radius 1.
		public static Vector3 onUnitSphere
		{
			get
			{
				float z = Range(-1f, 1f);
				float angle = Range(0f, 2f * Mathf.PI);
				float r = (float)Math.Sqrt(1f - z * z);
				return new Vector3(r * (float)Math.Cos(angle), r * (float)Math.Sin(angle), z);
			}
		}

		// Rotation drawn uniformly from all rotations (Shoemake's method).
		public static Quaternion rotationUniform
		{
			get
			{
				double u1 = value, u2 = value * 2.0 * Math.PI, u3 = value * 2.0 * Math.PI;
				double a = Math.Sqrt(1.0 - u1), b = Math.Sqrt(u1);
				return Quaternion.Normalize(new Quaternion((float)(a * Math.Sin(u2)), (float)(a * Math.Cos(u2)), (float)(b * Math.Sin(u3)), (float)(b * Math.Cos(u3))));
			}
		}
	}
}
