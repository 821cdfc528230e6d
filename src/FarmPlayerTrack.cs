/*
 * A player state that moves the player along a Track by driving a TrackFollower component on the
 * player object, then turns and animates the player from how far that object moved each frame.
 * Begin finds or adds the follower, configures it from the constructor values and resets it.
 * Update measures the movement since the last frame until the follower reports the end. At the end
 * it idles the player, sends TrackCompleted to the receiver once and sets the follower's speed to
 * zero. End disables the follower and restores the animation scale.
 */
using RenvoVex;
using UnityEngine;

public class FarmPlayerTrack : PlayerState
{
    private Track followTrack;
    private TrackFollower playerTrackFollower;
    private Vector3 lastPosition = Vector3.zero;
    private bool reachedEnd = false;
    public GameObject completedTrackEventReciever = null;
    private float movementSpeed = 1.0f;
    private bool movementControlledAnimations = true;
    private bool movementControlledRotation = true;
    private bool snapToGround = true;
    private float snapToGroundDistance = 3.0f;
    private bool startRunning = false;
    private bool constantSpeed = false;
    
    /// <summary>
    /// Only stores the settings; they reach the follower when Begin runs.
    /// </summary>
    public FarmPlayerTrack(Track followTrack, GameObject completedTrackEventRecv, float movementSpeed, bool movementControlledAnimations, bool movementControlledRotations, bool constantSpeed, bool snapToGround, float snappingDistance, bool startRunning)
    {
        this.movementSpeed = movementSpeed;
        this.followTrack = followTrack;
        this.completedTrackEventReciever = completedTrackEventRecv;
        this.movementControlledAnimations = movementControlledAnimations;
        this.movementControlledRotation = movementControlledRotations;
        this.constantSpeed = constantSpeed;
        this.snapToGround = snapToGround;
        this.snapToGroundDistance = snappingDistance;
        this.startRunning = startRunning;
    }
    
    protected override void Begin()
    {
        // Reuses a TrackFollower already on the player, so entering this state again does not
        // stack components.
        TrackFollower follower = this.player.gameObject.GetComponent<TrackFollower>();
        if(follower == null)
        {
            follower = this.player.gameObject.AddComponent<TrackFollower>();
        }
        
        this.playerTrackFollower = follower;
        this.playerTrackFollower.enabled = true;
        this.playerTrackFollower.track = this.followTrack;
        this.playerTrackFollower.speed = this.movementSpeed;
        this.playerTrackFollower.SetS(0.0f);
        this.playerTrackFollower.snapToGround = this.snapToGround;
        this.playerTrackFollower.snappingDistance = this.snapToGroundDistance;
        // Ground snapping uses the player's movement mask rather than a separate one.
        this.playerTrackFollower.snappingMask = this.player.settings.MovementMask;
        this.playerTrackFollower.constantSpeed = this.constantSpeed;
        
        // Seeds lastPosition with the current spot so the first Update measures only that frame's
        // movement, not a jump from the zero vector.
        this.lastPosition = this.playerTrackFollower.gameObject.transform.position;
        this.player.animationController.SetMoveIsRunning(this.startRunning);
    }

    protected override void End()
    {
        // Disabling rather than removing leaves the follower on the player for the next Begin to
        // reuse.
        this.playerTrackFollower.enabled = false;
        this.player.animationController.animationScale = 1.0f;
    }

    public override void Update(float dt)
    {
        if(!this.reachedEnd)
        {
            if(this.movementControlledAnimations || this.movementControlledRotation)
            {
                Vector3 newPos = this.playerTrackFollower.gameObject.transform.position;
                Vector3 diff = newPos - this.lastPosition;
                // Speed is distance over frame time, e.g. 0.05 units moved in a 0.02 s frame gives
                // 2.5 units per second.
                float speed = diff.magnitude / dt;
                this.lastPosition = newPos;

                // LookRotation needs a non-zero direction, so a frame without movement keeps the
                // current rotation.
                if(this.movementControlledRotation && diff.magnitude > 0.0f)
                {
                    Quaternion goalRotation = Quaternion.LookRotation(diff.normalized);
                    // RotateTowards turns at most rotationSpeed times dt degrees, e.g. 180 degrees
                    // per second over a 0.02 s frame turns 3.6 degrees.
                    this.player.transform.rotation = Quaternion.RotateTowards(this.player.transform.rotation, goalRotation, this.player.settings.rotationSpeed * dt);
                }
                    
                if(this.movementControlledAnimations)
                {
                    this.player.animationController.Moving(speed, dt);
                }
            }

            // The reachedEnd flag lets this block run once, so the completion message is sent a
            // single time.
            if(this.playerTrackFollower.ReachedEnd)
            {
                this.player.animationController.animationScale = 1.0f;
                this.player.animationController.Idle();
                this.reachedEnd = true;
                // The receiver must be non-null here; it gets TrackCompleted with the player as
                // its argument.
                this.completedTrackEventReciever.SendMessage("TrackCompleted", this.player);
                // The follower stays enabled at zero speed until End disables it.
                this.playerTrackFollower.speed = 0.0f;
            }
        }
        
        // The base update runs every frame, including after the end is reached.
        base.Update(dt);
    }
    
    public override void ProcessInput(TouchInfo touch)
    {
        base.ProcessInput(touch);
    }
}
