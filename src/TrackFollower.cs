using UnityEngine;

/// <summary>
/// Moves this object along a track each frame while enabled. After SetS or SetToBeginning it
/// starts from where it stands and blends onto the track over the first node step, so it does not
/// jump to the track; TeleportToBeginning puts it on the track start at once.
/// </summary>
public class TrackFollower : MonoBehaviour
{
	/// <summary>
	/// Largest S step used to measure distance along the track when the speed is constant.
	/// </summary>
	private const float DistanceStep = 0.05f;
	private const int MaxDistanceSteps = 1000;

	/// <summary>
	/// May be null; the object then stays where it is.
	/// </summary>
	public Track track;

	/// <summary>
	/// Units per second when constantSpeed is set, else track nodes (S) per second.
	/// </summary>
	public float speed = 1f;

	public bool constantSpeed;

	public bool snapToGround;

	/// <summary>
	/// The ground is looked for this far above and below the track position.
	/// </summary>
	public float snappingDistance = 3f;

	public LayerMask snappingMask = -1;

	private float s;
	private bool reachedEnd;

	private bool startOffsetPending;
	private Vector3 startOffset = Vector3.zero;
	private float startOffsetS;

	/// <summary>
	/// True once S reached the end of a track that does not loop.
	/// </summary>
	public bool ReachedEnd
	{
		get { return reachedEnd; }
	}

	public void SetS(float s)
	{
		this.s = s;
		reachedEnd = false;
		startOffsetPending = true;
	}

	public void SetToBeginning()
	{
		SetS(0f);
	}

	public void TeleportToBeginning()
	{
		s = 0f;
		reachedEnd = false;
		startOffsetPending = false;
		startOffset = Vector3.zero;

		if (track != null)
		{
			transform.position = track.GetWorldPositionAtIndex(0f);
			SnapToGround();
		}
	}

	private void Update()
	{
		if (track == null)
		{
			return;
		}

		if (startOffsetPending)
		{
			startOffset = transform.position - track.GetWorldPositionAtIndex(s);
			startOffsetS = s;
			startOffsetPending = false;
		}

		if (!reachedEnd)
		{
			Advance(Time.deltaTime);
		}

		float blend = Mathf.Clamp01(1f - Mathf.Abs(s - startOffsetS));
		transform.position = track.GetWorldPositionAtIndex(s) + startOffset * blend;
		SnapToGround();
	}

	private void Advance(float dt)
	{
		float length = track.splinePathLength;
		if (constantSpeed)
		{
			// Walks the track in small S steps, measuring chord lengths, until the distance of
			// this frame is used up.
			float remaining = speed * dt;
			Vector3 previous = track.GetWorldPositionAtIndex(s);
			for (int i = 0; i < MaxDistanceSteps && remaining > 0f; ++i)
			{
				float next = s + DistanceStep;
				if (!track.loopable && next > length)
				{
					next = length;
				}
				if (next <= s)
				{
					break;
				}

				Vector3 nextPosition = track.GetWorldPositionAtIndex(next);
				float chord = (nextPosition - previous).magnitude;
				if (chord >= remaining)
				{
					s += (next - s) * (remaining / chord);
					remaining = 0f;
				}
				else
				{
					remaining -= chord;
					s = next;
					previous = nextPosition;
				}
			}
		}
		else
		{
			s += speed * dt;
		}

		if (track.loopable)
		{
			// The start blend is measured in unwrapped S, so it is dropped once a loop wraps.
			if (s >= length)
			{
				startOffset = Vector3.zero;
			}
			s = track.WrapS(s);
		}
		else if (s >= length)
		{
			s = length;
			reachedEnd = true;
		}
	}

	private void SnapToGround()
	{
		if (!snapToGround)
		{
			return;
		}

		Vector3 position = transform.position;
		RaycastHit hit;
		if (transform.RaycastGround(position + Vector3.up * snappingDistance, snappingDistance * 2f, snappingMask, out hit))
		{
			transform.position = new Vector3(position.x, hit.point.y, position.z);
		}
	}
}
