using UnityEngine;

/// <summary>
/// A Catmull-Rom curve through a list of points. It keeps the array it is given, so points
/// written into the array later are used by the next GetPosition.
/// </summary>
public class Spline
{
	private Vector3[] points;
	private bool loop;

	/// <summary>
	/// A looping spline also runs from the last point back to the first.
	/// </summary>
	public Spline(Vector3[] points, bool loop)
	{
		this.points = points;
		this.loop = loop;
	}

	/// <summary>
	/// The points the curve passes through.
	/// </summary>
	public Vector3[] Path
	{
		get { return points; }
	}

	/// <summary>
	/// Position at t, where t = i is point i and the fraction runs between neighbours. Without a
	/// loop t is clamped to 0..points.Length-1; with a loop it wraps at points.Length.
	/// </summary>
	public Vector3 GetPosition(float t)
	{
		int count = points.Length;
		if (count == 0)
		{
			return Vector3.zero;
		}
		if (count == 1)
		{
			return points[0];
		}

		int segments = loop ? count : count - 1;
		if (loop)
		{
			t = t % segments;
			if (t < 0f)
			{
				t += segments;
			}
		}
		else
		{
			t = Mathf.Clamp(t, 0f, segments);
		}

		int i = Mathf.FloorToInt(t);
		if (i >= segments)
		{
			i = segments - 1;
		}
		float u = t - i;

		Vector3 p0 = GetPoint(i - 1);
		Vector3 p1 = GetPoint(i);
		Vector3 p2 = GetPoint(i + 1);
		Vector3 p3 = GetPoint(i + 2);

		float u2 = u * u;
		float u3 = u2 * u;
		return 0.5f * ((2f * p1) +
			(p2 - p0) * u +
			(2f * p0 - 5f * p1 + 4f * p2 - p3) * u2 +
			(3f * p1 - p0 - 3f * p2 + p3) * u3);
	}

	/// <summary>
	/// Neighbours past the ends wrap on a loop and repeat the end point otherwise.
	/// </summary>
	private Vector3 GetPoint(int index)
	{
		int count = points.Length;
		if (loop)
		{
			index %= count;
			if (index < 0)
			{
				index += count;
			}
		}
		else
		{
			index = Mathf.Clamp(index, 0, count - 1);
		}
		return points[index];
	}
}
