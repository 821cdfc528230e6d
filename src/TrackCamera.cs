using UnityEngine;

/// <summary>
/// Flies this object (the intro camera) along a Track from its start to its end over duration
/// seconds, easing in and out, and then sends OnFinishedCameraTrack(this) to its receivers. With
/// no receivers set, the message goes to the farm's menu event receiver, which then starts the
/// character selection.
/// </summary>
public class TrackCamera : MonoBehaviour
{
	public Track track;

	/// <summary>
	/// Seconds from the start of the track to its end.
	/// </summary>
	public float duration = 10f;

	public GameObject[] receivers;

	float elapsed;
	bool finished;

	void Start()
	{
		elapsed = 0f;
		finished = false;
		MoveTo(0f);
	}

	void Update()
	{
		if (finished || track == null)
		{
			return;
		}

		elapsed += Time.deltaTime;
		float t = duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f;
		MoveTo(t);

		if (t >= 1f)
		{
			finished = true;
			SendFinished();
		}
	}

	/// <summary>
	/// Places the camera at progress t (0..1) of the track, eased at both ends.
	/// </summary>
	void MoveTo(float t)
	{
		if (track == null)
		{
			return;
		}

		float eased = t * t * (3f - 2f * t);
		float index = eased * track.splinePathLength;
		transform.position = track.GetWorldPositionAtIndex(index);
		transform.rotation = track.GetWorldRotationAtIndex(index);
	}

	void SendFinished()
	{
		if (receivers != null && receivers.Length > 0)
		{
			foreach (GameObject receiver in receivers)
			{
				if (receiver != null)
				{
					receiver.SendMessage("OnFinishedCameraTrack", this, SendMessageOptions.DontRequireReceiver);
				}
			}
		}
		else if (GlobalFarmManagers.instance != null && GlobalFarmManagers.instance.menuEventReceiver != null)
		{
			GlobalFarmManagers.instance.menuEventReceiver.SendMessage("OnFinishedCameraTrack", this, SendMessageOptions.DontRequireReceiver);
		}
	}
}
