/*
 * Moves an actor to one of several hide locations and copies its pose. The index comes either from
 * an int variable or from a random pick that is written back to that variable. It also disables
 * the actor's track following so the actor stays put. The action is done as soon as it executes.
 */
using UnityEngine;

public class HideGameStoryAction : StoryAction {
	public bool hideObjectIsPlayer;
	public Transform hideObject;
	public bool useHideVariable;
	public IntStoryVariable hideIndexVariable;
	public Transform[] hideLocations;
	
	private bool isHiding;

	public override void InitializeAction (bool repeated) {
		isHiding=false;

		if (hideObjectIsPlayer) {
			PlayerManager.SpawnedCharacterInfo currentSpawnedCharacter = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
			// The active character replaces the inspector actor here.
			hideObject = currentSpawnedCharacter.characterObject.transform;
		}

		if (hideObject == null) {
			Debug.LogError("HideGameStoryAction doesn't have an actor to hide.", this);
		}
		
		if (hideIndexVariable == null) {
			Debug.LogWarning("HideGameStoryAction doesn't have a hide index variable set.", this);
		}
		
		if (hideLocations.Length == 0) {
			Debug.LogError("HideGameStoryAction does not have any hide locations set!", this);
		}
		else {
			for (int i=0; i<hideLocations.Length; i++) {
				if (hideLocations[i] == null) {
					Debug.LogError("HideGameStoryAction has hide location that is null at index "+i+"!", this);
				}
			}
		}
	}
	
	public override void ExecuteAction () {
		isHiding=true;
		
		// The variable mode reads the index the variable holds. The random mode stores its pick so
		// that later actions can read which spot was chosen.
		int hideIndex=0;
		if (useHideVariable) {
			if (hideIndexVariable != null) {
				hideIndex=hideIndexVariable.value;
			}
		}
		else {
			// The upper bound is exclusive, so three locations give 0, 1 or 2.
			hideIndex=Random.Range(0, hideLocations.Length);
			if (hideIndexVariable != null) {
				hideIndexVariable.value=hideIndex;
			}
		}
		
		if (hideObject != null) {
			TrackFollower track = hideObject.GetComponent<TrackFollower>();
			if (track != null) {
				// The track follower is turned off so it no longer drives the actor's position
				// after the move.
				track.enabled=false;
			}
			
			Transform hideLoc = hideLocations[hideIndex];
			if (hideLoc != null) {
				hideObject.position=hideLoc.position;
				hideObject.rotation=hideLoc.rotation;
			}
		}
		
	}
	
	public override bool IsActionDone () {
		return isHiding;
	}
	
	public override void DeinitializeAction (bool reset=false) {
		isHiding=false;
		
		base.DeinitializeAction (reset);
	}
}
