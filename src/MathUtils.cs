using UnityEngine;

/// <summary>
/// Geometry helpers.
/// </summary>
public static class MathUtils
{
	/// <summary>
	/// Intersects the line through a1 and a2 with the line through b1 and b2, both seen from above
	/// (on the XZ plane; y is ignored). The hit holds the world x in x and the world z in y. False
	/// when the lines are parallel.
	/// </summary>
	public static bool LineIntersection(Vector3 a1, Vector3 a2, Vector3 b1, Vector3 b2, out Vector2 hit)
	{
		float ax = a2.x - a1.x;
		float az = a2.z - a1.z;
		float bx = b2.x - b1.x;
		float bz = b2.z - b1.z;

		float denominator = ax * bz - az * bx;
		if (Mathf.Abs(denominator) < 1e-6f)
		{
			hit = Vector2.zero;
			return false;
		}

		// Fraction along a1..a2 where the lines cross.
		float t = ((b1.x - a1.x) * bz - (b1.z - a1.z) * bx) / denominator;
		hit = new Vector2(a1.x + ax * t, a1.z + az * t);
		return true;
	}
}
