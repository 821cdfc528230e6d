using UnityEngine;

/// <summary>
/// A wrapper for making a track follower do a trigger thing
/// </summary>
public class TriggerFollowTrack : BaseTrigger
{
    /// <summary>
    /// The track follower to use
    /// </summary>
	public TrackFollower trackFollower;

    // If the track is actively moving
    private bool isActive;

    /// <summary>
    /// When none is assigned, falls back to the first TrackFollower in this object or its children.
    /// </summary>
    private void Start()
    {
        if (trackFollower == null)
        {
            Debug.LogWarning("No Track Follower defined for TriggerFollowTrack!");

            // Attempt to find on child
            trackFollower = GetComponentInChildren<TrackFollower>();
        }
    }

    private void Update()
    {
        // Done-ness is polled from the follower each frame, so IsTriggerDone turns true one frame
        // after ReachedEnd.
        if (isActive)
        {
            // If the track follower has ended, kill it
            if (trackFollower.ReachedEnd == true)
                isActive = false;
        }
    }

    // Called on trigger
    protected override void OnTriggered()
    {
        isActive = true;
        // Only enables the follower; resetting it to the track start is left to the follower.
        trackFollower.enabled = true;
    }

    // Gets whether this trigger is done
    public override bool IsTriggerDone()
    {
        return !isActive;
    }
}
