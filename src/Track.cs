using UnityEngine;

/// <summary>
/// A smooth path through the path node transforms. Positions along it are given as an index S:
/// S = i is node i, and the fraction runs between node i and the next one.
/// </summary>
public class Track : MonoBehaviour
{
	public Transform[] path;

	/// <summary>
	/// A loopable track also runs from the last node back to the first, and S wraps around.
	/// </summary>
	public bool loopable;

	/// <summary>
	/// The curve is built from the nodes' local positions and placed in the world through the
	/// nodes' parent, so it moves with that parent.
	/// </summary>
	public bool useLocals;

	private Vector3[] points = new Vector3[0];
	private Spline curve;
	private bool curveLoops;

	/// <summary>
	/// The curve through the nodes, in local space when useLocals is set, else in world space.
	/// </summary>
	public Spline spline
	{
		get
		{
			UpdatePoints();
			return curve;
		}
	}

	/// <summary>
	/// The largest S: the node count minus one, or the node count on a loopable track.
	/// </summary>
	public float splinePathLength
	{
		get
		{
			int count = (path != null) ? path.Length : 0;
			if (count < 2)
			{
				return 0f;
			}
			return loopable ? count : count - 1;
		}
	}

	/// <summary>
	/// Wraps S around a loopable track, else clamps it to 0..splinePathLength.
	/// </summary>
	public float WrapS(float s)
	{
		float length = splinePathLength;
		if (loopable)
		{
			if (length <= 0f)
			{
				return 0f;
			}
			s = s % length;
			if (s < 0f)
			{
				s += length;
			}
			return s;
		}
		return Mathf.Clamp(s, 0f, length);
	}

	/// <summary>
	/// The world position at S. S past the ends is clamped, or wrapped on a loopable track, so
	/// S = path.Length is accepted.
	/// </summary>
	public Vector3 GetWorldPositionAtIndex(float s)
	{
		UpdatePoints();
		return PositionAt(s);
	}

	/// <summary>
	/// The world rotation at S, blended between the rotations of the two nodes around it.
	/// </summary>
	public Quaternion GetWorldRotationAtIndex(float s)
	{
		int count = (path != null) ? path.Length : 0;
		if (count == 0)
		{
			return transform.rotation;
		}

		s = WrapS(s);
		int i = Mathf.FloorToInt(s);
		float fraction = s - i;
		int j = i + 1;
		if (loopable)
		{
			i %= count;
			j %= count;
		}
		else
		{
			i = Mathf.Clamp(i, 0, count - 1);
			j = Mathf.Clamp(j, 0, count - 1);
		}

		return Quaternion.Slerp(path[i].rotation, path[j].rotation, fraction);
	}

	/// <summary>
	/// Finds the point of the track closest to p. The track is sampled subdivides times per node
	/// step and the best sample is refined between its neighbours. Without includeEnd the end of
	/// the track is left out, so where two tracks join the point belongs to the next one.
	/// </summary>
	public void GetClosest(Vector3 p, int subdivides, out float s, out Vector3 point, bool includeEnd)
	{
		UpdatePoints();

		float length = splinePathLength;
		int steps = Mathf.Max(1, subdivides) * Mathf.RoundToInt(length);
		float stepSize = (steps > 0) ? length / steps : 0f;
		int lastStep = includeEnd ? steps : steps - 1;

		int bestStep = 0;
		float bestDistanceSqr = (PositionAt(0f) - p).sqrMagnitude;
		for (int k = 1; k <= lastStep; ++k)
		{
			float distanceSqr = (PositionAt(k * stepSize) - p).sqrMagnitude;
			if (distanceSqr < bestDistanceSqr)
			{
				bestDistanceSqr = distanceSqr;
				bestStep = k;
			}
		}

		s = bestStep * stepSize;
		point = PositionAt(s);

		// Refine: project p onto the chords to the neighbouring samples.
		for (int side = -1; side <= 1; side += 2)
		{
			int neighbour = bestStep + side;
			if (neighbour < 0 || neighbour > steps)
			{
				continue;
			}

			float neighbourS = neighbour * stepSize;
			Vector3 neighbourPoint = PositionAt(neighbourS);
			Vector3 chord = neighbourPoint - point;
			float chordLengthSqr = chord.sqrMagnitude;
			if (chordLengthSqr <= 0f)
			{
				continue;
			}

			float fraction = Mathf.Clamp01(Vector3.Dot(p - point, chord) / chordLengthSqr);
			float candidateS = s + (neighbourS - s) * fraction;
			if (!includeEnd && candidateS >= length)
			{
				continue;
			}

			Vector3 candidatePoint = PositionAt(candidateS);
			float distanceSqr = (candidatePoint - p).sqrMagnitude;
			if (distanceSqr < bestDistanceSqr)
			{
				bestDistanceSqr = distanceSqr;
				s = candidateS;
				point = candidatePoint;
			}
		}
	}

	public Vector3 GetClosestPoint(Vector3 p, int subdivides, bool includeEnd)
	{
		float s;
		Vector3 point;
		GetClosest(p, subdivides, out s, out point, includeEnd);
		return point;
	}

	private Vector3 PositionAt(float s)
	{
		if (points.Length == 0)
		{
			return transform.position;
		}

		Vector3 position = curve.GetPosition(s);
		if (useLocals)
		{
			Transform space = path[0].parent;
			if (space != null)
			{
				position = space.TransformPoint(position);
			}
		}
		return position;
	}

	/// <summary>
	/// Reads the nodes into the curve's points, so nodes moved since the last call are followed.
	/// </summary>
	private void UpdatePoints()
	{
		int count = (path != null) ? path.Length : 0;
		if (curve == null || points.Length != count || curveLoops != loopable)
		{
			points = new Vector3[count];
			curve = new Spline(points, loopable);
			curveLoops = loopable;
		}

		for (int i = 0; i < count; ++i)
		{
			points[i] = useLocals ? path[i].localPosition : path[i].position;
		}
	}
}
