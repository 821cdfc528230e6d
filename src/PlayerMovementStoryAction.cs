using UnityEngine;


/// <summary>
/// Moves the current player along a track by putting the player's state machine into a
/// track-following state built from the fields below.
/// </summary>
public class PlayerMovementStoryAction : StoryAction
{
	// Private fields
	
	private FarmPlayer playerCharacter;


	// Public fields

    /// <summary>
    /// The distance over which the player should snap to ground.
    /// </summary>
	public float snappingDistance = 3f;

    /// <summary>
    /// Whether the player should be snapped to the ground while traveling.
    /// </summary>
    public bool snapToGround = true;

    /// <summary>
    /// The speed at which the player moves from one track node to the next.
    /// </summary>
    public float movementSpeed = 1f;
	/// <summary>
	/// The track that the player will follow. It must have at least two nodes, the first node
	/// indicating the destination of the move. Players will start where they currently are,
	/// so the start node is ignored.
	/// </summary>
	public Track followTrack;
    /// <summary>
    /// Whether the player should be trying to travel at a constant speed. This means that the
    /// player will not slow down when turning but could cause jerky movements if the track
    /// is sharp.
    /// </summary>
    public bool constantSpeed;
    /// <summary>
    /// Whether the animations of the player should be updated to match the movement.
    /// For example, if the player is moving fast, they will be running.
    /// </summary>
    public bool movementControlledAnimations = true;
    /// <summary>
    /// Whether the player should automatically turn towards their direction of travel.
    /// </summary>
    public bool movementControlledRotation = true;
    /// <summary>
    /// Whether the player should start the actions seeming like they're already running.
    /// This is the same as if they walked up to the movement speed and then transitioned.
    /// </summary>
    public bool startWithRunning;


	// State

	private bool trackCompleted;


	// Public methods

	public override void InitializeAction(bool repeated)
	{
		// The player is looked up again on every initialize, because the active character can
		// change between runs.
		PlayerManager.SpawnedCharacterInfo characterInfo = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
		if (characterInfo != null && characterInfo.characterObject != null)
		{
			playerCharacter = characterInfo.characterObject.GetComponentInChildren<FarmPlayer>();
		}
		// An assigned track takes priority. Otherwise the first Track found on this object or its
		// children is used.
		if (followTrack == null)
		{
			//Default required track
			followTrack = gameObject.GetComponentInChildren<Track>();
			if (followTrack == null)
			{
				Debug.LogError("PlayerMovementStoryAction require track to follow.", this);
			}
		}
		// This is cleared here and again in ExecuteAction, so a repeated run never starts out
		// already done.
		trackCompleted = false;
	}

	public override void ExecuteAction()
	{
		trackCompleted = false;
		// The track state is handed this game object, and every movement option is passed through
		// unchanged.
		playerCharacter.stateMachine.SetNewState(new FarmPlayerTrack(followTrack, gameObject, movementSpeed, movementControlledAnimations, movementControlledRotation,
            constantSpeed, snapToGround, snappingDistance, startWithRunning));
	}


	public override bool IsActionDone()
	{
		return trackCompleted;
	}

	private void TrackCompleted(FarmPlayer player)
	{
		// Only the first completion from the player this action drives counts. Completions from
		// other players are ignored.
		if (playerCharacter == player && trackCompleted == false ) {
			trackCompleted = true;
		}
	}

	public override void DeinitializeAction(bool reset = false)
	{
		base.DeinitializeAction(reset);
	}


}
