/*
 * Drives a player character by swapping states on the inherited state machine: rail following,
 * walk trails, free and AI control, spawning, and path-finding toward a point. Each frame, if the
 * player manager reports this object as the active character, it registers itself and the main
 * camera with the scene manager again. It also plays a random idle emote after a stretch with no
 * touch or mouse input. The playerControlledMovement and aiEnabled flags make the enable and
 * disable calls idempotent, so a second Enable does nothing until the matching Disable runs.
 * OnInteraction decides whether the child interaction runs, then fires one-shot story conditions
 * and sends a PlayerPressedEvent message.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using RenvoVex;

public class FarmPlayer : PlayerOwner {
	/// <summary>
	/// One idle emote choice; the sound is optional and plays only when set.
	/// </summary>
	[Serializable]
	public class PlayerInactiveEmote {
		public AudioClip sound = null;
		public EmoteIDs emote;
	}

    public AudioClip SlidingSound;
    public ParticleSystem SlidingParticles;

	/// <summary>
	/// Guards EnableAI and DisableAI so that each acts only when the flag is in the opposite state.
	/// </summary>
	private bool aiEnabled = false;
	/// <summary>
	/// True while EnablePlayerControlledMovement has installed a walk-trail or PlayerStateAI state;
	/// the MoveToDestination methods clear it without a transition.
	/// </summary>
	private bool playerControlledMovement = false;

	public WalkTrail LastWalkTrail { get; private set; }
	public int WalkTrailIndex {get; set;}

	public PlayerInactiveEmote [] inactiveEmotes;
	/// <summary>
	/// Bounds in seconds for the random wait between idle emotes; the first wait is the fixed
	/// inactiveTime of 15 s, and later waits are drawn from this range after each emote.
	/// </summary>
	public float inactiveTimeMin = 15f;
	public float inactiveTimeMax = 20f;

	private float inactiveTime = 15f;
	private float inactiveTimer;

	private RuntimeSceneManager sceneManager;

	/// <summary>
	/// Fired on each interaction; a condition leaves the list once Activate(false) returns true, so
	/// each one succeeds at most once.
	/// </summary>
	public List<BoolStoryCondition> interactionActivates = new List<BoolStoryCondition>();

	#region MonoBehaviour function
	protected void Start () {
		base.Start();

		sceneManager = FindObjectOfType<RuntimeSceneManager>();
		if (sceneManager != null) {
			sceneManager.SetPlayer(gameObject);
			sceneManager.SetCamera(Camera.main);
		}

		WalkTrailIndex = -1;
		// An idle state with no facing target is installed only if no state was set during
		// start-up.
		if (stateMachine.state == null) {
			stateMachine.SetNewState (new FarmPlayerIdle ((Transform)null));
		}
	}

	protected void Update() {
		// Only the active character does the per-frame work below; base.Update still runs for
		// every character.
		var current = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
		if (current != null && current.characterObject == gameObject) {
			// Registration repeats every frame so the scene manager points back at this character
			// while it is active, even after another object was registered.
			if (sceneManager != null) {
				sceneManager.SetPlayer(gameObject);
				sceneManager.SetCamera(Camera.main);
			}

			if (inactiveEmotes != null && inactiveEmotes.Length > 0) {
				// Check if user is pressing screen or mouse button
				if (Input.touchCount > 0 || Input.GetMouseButton(0)) {
					inactiveTimer = 0f;
				} else {
					inactiveTimer += Time.deltaTime;
					// Example: with inactiveTime 15 at 60 fps the emote fires about 900 frames
					// after the last input; the timer then resets and a new wait, such as 17.3 s,
					// is drawn.
					if (inactiveTimer > inactiveTime) {
						// Random.Range with int bounds excludes the upper bound, so any index from
						// 0 to Length-1 can be picked.
						var inactiveEmote = inactiveEmotes[UnityEngine.Random.Range(0, inactiveEmotes.Length)];

						// Without an animation controller neither the emote nor its sound plays,
						// but the timer still resets below.
						if (animationController != null) {
							animationController.PerformEmote(inactiveEmote.emote);
							if (inactiveEmote.sound != null) {
								// The AudioSource is looked up when the sound plays, so the object
								// needs one whenever an emote has a sound.
								GetComponent<AudioSource>().PlayOneShot(inactiveEmote.sound);
							}
						}

						inactiveTimer = 0f;
						inactiveTime = UnityEngine.Random.Range(inactiveTimeMin, inactiveTimeMax);
					}
				}
			}
		}

		base.Update();
	}
	#endregion

	#region Custom methods
	public bool CurrentPathDone() {
		// Returns false when the current state is not a rail state, including when no state is
		// set.
		FarmPlayerRail railState = stateMachine.state as FarmPlayerRail;
		if (railState != null) {
			return railState.IsPathDone;
		} else {
			return false;
		}
	}

	public void SetPath(Track path, bool moveForward, Track cameraPath = null, bool sliding = false) {
		FarmPlayerRail.CharacterAnimationMode mode = sliding ? FarmPlayerRail.CharacterAnimationMode.SLIDING : FarmPlayerRail.CharacterAnimationMode.WALKING;
		stateMachine.SetNewState(new FarmPlayerRail(path, moveForward, mode, cameraPath));
	}

	public void PlayerSpawned(Vector3 destination) {
		stateMachine.SetNewState (new PlayerStateSpawning (destination));
	}

    /// <summary>
    /// Default interaction is allowed when there is no current area; otherwise the area flag must
    /// be true, and for a story area the current stage's flag must be true as well.
    /// </summary>
    public virtual void OnInteraction(GameObject byObject)
    {
        bool defaultInteraction = true;
    
        var actionArea = Map.CurrentArea;
        if (actionArea != null) {
            defaultInteraction = actionArea.defaultInteraction;

            var storyActionArea = actionArea as StoryActionArea;
            if (storyActionArea != null) {
                var stage = storyActionArea.CurrentStage;
                defaultInteraction = defaultInteraction && stage.defaultPlayerInteraction;
            }
        }
    
        if (defaultInteraction) {
            // Only the first UnitInteraction found on this object or its children is triggered.
            var children = GetComponentInChildren<UnitInteraction>();
            if (children != null) {
                children.OnInteraction();
            }
        }

		// Iterates over a copy because conditions that succeed are removed from the live list
		// inside the loop.
		var currProps = interactionActivates.ToArray();
		foreach (var prop in currProps) {
			if (prop.Activate(false)) {
				interactionActivates.Remove(prop);
			}
		}
        
        // Sent after the conditions to every component on this object; no receiver is required.
        gameObject.SendMessage("PlayerPressedEvent", byObject, SendMessageOptions.DontRequireReceiver);
    }

	public void EnablePlayerControlledMovement()  {
		if (playerControlledMovement) {
			return;
		}

		// Free movement has no trail, so the last trail is cleared.
		LastWalkTrail = null;
		stateMachine.SetNewState (new PlayerStateAI ());
		playerControlledMovement = true;
	}

	public void EnablePlayerControlledMovement(WalkTrail walkTrail) {
		EnablePlayerControlledMovement(walkTrail, false, Vector3.zero);
	}

	/// <summary>
	/// Starts trail walking from where the player already is: if a walk-trail state is running, its
	/// index and s are reused; otherwise the nearest point on the new trail is looked up. The
	/// destination is passed on only when hasDestination is set and a state was created.
	/// </summary>
	public void EnablePlayerControlledMovement(WalkTrail walkTrail, bool hasDestination, Vector3 walkDestination)  {
		if (playerControlledMovement) {
			return;
		}

		int index;
		float s;
		Vector3 pos;
		if (stateMachine.state is FarmPlayerWalkTrail) {
			var walkState = stateMachine.state as FarmPlayerWalkTrail;
			index = walkState.CurrentIndex;
			s = walkState.CurrentS;
			pos = transform.position;
		} else {
			walkTrail.GetClosest(transform.position, out index, out s, out pos);
		}

		FarmPlayerWalkTrail state = EnablePlayerControlledMovement(walkTrail, index, s);
		if (hasDestination && state != null) {
			state.MoveTowards(walkDestination);
		}
	}

	/// <summary>
	/// Installs the trail state at the given segment index and parameter s and records the trail;
	/// returns null if movement is already player-controlled.
	/// </summary>
	private FarmPlayerWalkTrail EnablePlayerControlledMovement(WalkTrail walkTrail, int startIndex, float startS)  {
		if (playerControlledMovement) {
			return null;
		}

		var state = new FarmPlayerWalkTrail(walkTrail, startIndex, startS);
		stateMachine.SetNewState (state);
		playerControlledMovement = true;

		LastWalkTrail = walkTrail;

		return state;
	}

	public void DisablePlayerControlledMovement()  {
		if (!playerControlledMovement) {
			return;
		}

		// The walk-trail transition is tried only when the transition out of the AI state reports
		// false.
		if (!stateMachine.Transition<PlayerStateAI>(new PlayerStateFree())) {
			stateMachine.Transition<FarmPlayerWalkTrail>(new PlayerStateFree());
		}
		// The flag clears even when neither transition succeeded.
		playerControlledMovement = false;
	}

	public void EnableAI() {
		if (aiEnabled) {
			return;
		}

		// Pauses the TapLayer on this object, which must be present, before moving from the free
		// state to the AI state.
		gameObject.GetComponent<TapLayer>().paused = true;
		stateMachine.Transition<PlayerStateFree>(new PlayerStateAI ());
		// The active-player reference is cleared only when it points at this character.
		if (currentActivePlayer == this) {
			currentActivePlayer = null;
		}
		aiEnabled = true;
	}

	public void DisableAI() {
		if (!aiEnabled) {
			return;
		}

		gameObject.GetComponent<TapLayer>().paused = false;
		stateMachine.Transition<PlayerStateAI> (new PlayerStateFree());
		// Unlike EnableAI, this sets the active player to this character unconditionally.
		currentActivePlayer = this;
		aiEnabled = false;
	}

	public void MoveToDestination(Vector3 destination) {
		MoveToDestinationWithState(destination, null);
	}

	public void MoveToDestination(Vector3 destination, Transform rotateTowards) {
		MoveToDestinationWithState(destination, new FarmPlayerIdle(rotateTowards));
	}

	public void MoveToDestination(Vector3 destination, Quaternion destinationRotation) {
		MoveToDestinationWithState(destination, new FarmPlayerIdle(destinationRotation));
	}

	/// <summary>
	/// Path-finding replaces any player-controlled state, so the flag is cleared; nextState, which
	/// may be null, is handed to the path-find state.
	/// </summary>
	public void MoveToDestinationWithState(Vector3 destination, PlayerState nextState) {
		playerControlledMovement = false;
		stateMachine.SetNewState(new FarmPlayerPathFind(destination, nextState, false));
	}

	/// <summary>
	/// Same as above, but the path-find state is given a callback instead of a follow-up state.
	/// </summary>
	public void MoveToDestinationWithCallback(Vector3 destination, Action callback) {
		playerControlledMovement = false;
		stateMachine.SetNewState(new FarmPlayerPathFind(destination, callback, false));
	}
	#endregion
}
