/*
 * Manages a walkable trail of consecutive move tracks, each paired with a camera track, that the
 * player steps along to the left or right. Track i joins trail point i to point i+1, so N tracks
 * give points 0 to N. InitializePlayer places the player at enterIndex. MakePlayerWalk then either
 * retargets the player's FarmPlayerWalkTrail state or uses GetTrack to choose a track and start a
 * new path. The closest-point queries check every move track and keep the nearest result by
 * squared distance.
 */
using UnityEngine;

public class WalkTrail : MonoBehaviour
{
    [System.Serializable]
    public class TrackEntry
    {
        public Track moveTrack;
        public Track cameraTrack;
    }

    [System.Serializable]
    public class IdleEmote
    {
        public EmoteIDs emoteID;
        public float emoteChance;
    }

    public int enterIndex = 0;
    public TrackEntry[] tracks;
    public IdleEmote[] idleEmotes;

    public bool useCameraTracks = true;

    public Toys.ToyType moveLeftScan = Toys.ToyType.MoveTrackLeft;
    public Toys.ToyType moveRightScan = Toys.ToyType.MoveTrackRight;

    private FarmPlayer currentPlayer;
    
    public bool GetTrack(int currentIndex, bool right, out int destIndex, out Track track, out Track camTrack, out bool reverse)
    {
        // Walking right from point i uses track i forwards, and walking left uses track i−1 in
        // reverse. For example, with 3 tracks, going left from point 3 gives destination 2 on
        // track 2, reversed.
        destIndex = currentIndex + (right ? 1 : -1);
        // Only the destination is checked, so currentIndex must itself be a point between 0 and
        // tracks.Length for the array reads below.
        if(destIndex >= 0 && destIndex <= tracks.Length)
        {
            if(right)
            {
                reverse = false;
                track = tracks[currentIndex].moveTrack;
                camTrack = tracks[currentIndex].cameraTrack;
            }
            else
            {
                reverse = true;
                track = tracks[currentIndex - 1].moveTrack;
                camTrack = tracks[currentIndex - 1].cameraTrack;
            }

            return true;
        }

        destIndex = -1;
        track = null;
        camTrack = null;
        reverse = false;
        return false;
    }

    public void GetClosest(Vector3 point, out int resultIndex, out float resultS, out Vector3 resultPoint)
    {
        // Uses five subdivisions per track by default.
        GetClosest(point, 5, out resultIndex, out resultS, out resultPoint);
    }

    public void GetClosest(Vector3 point, int subdivides, out int resultIndex, out float resultS, out Vector3 resultPoint)
    {
        float resultDistanceSqr = float.MaxValue;
        resultIndex = -1;
        resultS = 0.0f;
        resultPoint = point;

        for (int i = 0; i < tracks.Length; ++i)
		{
            float s;
            Vector3 temp;
            bool lastTrack = i == tracks.Length - 1;
            // resultS is the parameter reported by the winning track. With no tracks, resultIndex
            // stays −1 and resultPoint stays equal to the query point.
            tracks[i].moveTrack.GetClosest(point, subdivides, out s, out temp, lastTrack);
            float dist = (temp - point).sqrMagnitude;
            if (dist < resultDistanceSqr)
            {
                resultDistanceSqr = dist;
                resultPoint = temp;
                resultS = s;
                resultIndex = i;
            }
        }
    }

    public Vector3 GetClosestPoint(Vector3 point)
    {
        return GetClosestPoint(point, 5);
    }

    public Vector3 GetClosestPoint(Vector3 point, int subdivides)
    {
	    // With no tracks, the query point itself is returned.
	    float lowestDist = float.MaxValue;
	    Vector3 closestPoint = point;
        for (int i = 0; i < tracks.Length; ++i)
        {
            bool lastTrack = i == tracks.Length - 1;
            Vector3 temp = tracks[i].moveTrack.GetClosestPoint(point, subdivides, lastTrack);
		    float dist = (temp - point).sqrMagnitude;
		    if (dist < lowestDist)
		    {
			    lowestDist = dist;
			    closestPoint = temp;
		    }
        }

	    return closestPoint;
    }

    public void InitializePlayer(FarmPlayer player)
    {
        currentPlayer = player;
        // The player starts at enterIndex, and DeinitializePlayer resets the index to −1.
        currentPlayer.WalkTrailIndex = enterIndex;
    }

    public void DeinitializePlayer(FarmPlayer player)
    {
        player.WalkTrailIndex = -1;
        currentPlayer = null;
    }

    public bool MakePlayerWalk(bool right)
    {
        // Walks the currently active character. It returns false when there is none or the
        // character has no FarmPlayer.
        var playerManager = GlobalFarmManagers.instance.playerManager;
        var activeCharInfo = playerManager.GetCurrentActiveCharacter();
        if(activeCharInfo != null)
        {
            var activeChar = activeCharInfo.characterObject.GetComponent<FarmPlayer>();
            if(activeChar != null)
            {
                return MakePlayerWalk(activeChar, right);
            }
        }

        return false;
    }

    public bool MakePlayerWalk(FarmPlayer player, bool right)
    {
        if(!player.InState<FarmPlayerWalkTrail>())
        {
            return false;
        }

        FarmPlayerWalkTrail state = player.stateMachine.state as FarmPlayerWalkTrail;

        //If the player is already walking the trail, and within the random illusion time period, then we want to add on to their walk differently
        //This can lead to the character walking while making a u turn beyond the two points, as well as needing to snap to a different track than what they started on.
        if( state != null )
        {
            // Counts as standing at a point only if the path is done and its parameter is within
            // 0.01 of either end. Going right always adds 1. Going left subtracts 1 only in that
            // at-end case and otherwise keeps CurrentIndex. The result is clamped to the range 0
            // to tracks.Length.
            bool wasAtEnd = state.IsPathDone && (Mathf.Abs(state.CurrentT) < 0.01f || Mathf.Abs(1.0f - state.CurrentT) < 0.01f);
            int destIndex = state.CurrentIndex + (right ? 1 : (wasAtEnd ? -1 : 0));
            destIndex = Mathf.Clamp(destIndex, 0, tracks.Length);

            state.MoveForward = right;
            state.SetStopAt(destIndex, 0.0f);
            return true;
        }
        else
        {
            int destIndex;
            Track track;
            Track camTrack;
            bool reverse;
            if(GetTrack(player.WalkTrailIndex, right, out destIndex, out track, out camTrack, out reverse))
            {
                // The trail index moves to the destination before the path starts, and SetPath
                // receives the opposite of reverse as its direction flag.
                player.WalkTrailIndex = destIndex;
                player.SetPath(track, !reverse, camTrack, false);

                return true;
            }
        }

        return false;
    }
}
