/*
 * Shows or hides an emote icon on a character, optionally switching it off again after a delay.
 * Execute sets the icon and starts the delay. Update counts the delay and marks the emote done.
 * Deinitialize destroys the icon and clears all state. Done requires the delay to have finished,
 * so with disableAfterTime off the action never reports done.
 */
using UnityEngine;

public class EmoteStoryAction : StoryAction {
	public MCEmoteIDs emoteID;

	public bool playerIsParent;
	public GameObject parent;

	public bool disableAfterTime;
	public float disableTime;
	
	private float disableTimer;
	private bool doneDisplaying;
	
	private bool executedEmote;
	
	public override void InitializeAction (bool repeated) {
		doneDisplaying = false;
		
		executedEmote = false;

		// When playerIsParent is set and a character is active, the active character replaces any
		// parent set in the inspector.
		if (playerIsParent) {
			PlayerManager.SpawnedCharacterInfo currentSpawnedCharacter = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter ();
			if (currentSpawnedCharacter != null) {
				parent=currentSpawnedCharacter.characterObject;
			}
		}
	}
		
	public override void ExecuteAction () {
		if (parent != null) {
			CharacterEmote characterEmote = parent.GetComponentInChildren<CharacterEmote>();
			if (characterEmote != null) {
				// Undefined means hide the icon instead of showing an emote.
				if (emoteID != MCEmoteIDs.Undefined) {
					characterEmote.ActivateEmoteIcon();
					characterEmote.SetEmote(emoteID);
				}
				else {
					characterEmote.DeactivateEmoteIcon();
				}
			}
		}

		doneDisplaying = false;
		disableTimer = 0f;
		executedEmote = true;
	}

	private void Update () {
		// doneDisplaying is set only here, so completion depends on disableAfterTime being on.
		if (executedEmote && disableAfterTime && !doneDisplaying) {
			disableTimer += Time.deltaTime;
			
			if (disableTimer >= disableTime) {
                if (parent != null) {
				    CharacterEmote characterEmote = parent.GetComponentInChildren<CharacterEmote>();
				    if (characterEmote != null) {
					    characterEmote.DeactivateEmoteIcon();
                    }
                }
				doneDisplaying = true;
			}
		}
	}

	public override void DeinitializeAction (bool reset=false) {
		if (parent != null) {
			// Passing true also searches inactive children, so an icon that was deactivated
			// earlier is still found and destroyed.
			CharacterEmote characterEmote = parent.GetComponentInChildren<CharacterEmote>(true);
			if (characterEmote!=null) {
				characterEmote.DestroyEmoteIcon();
			}
		}

		doneDisplaying = false;
		executedEmote = false;
		disableTimer = 0f;
		
		base.DeinitializeAction (reset);
	}

	public override bool IsActionDone () {
		return executedEmote && doneDisplaying;
	}

	/// <summary>
	/// On reset the icon is only deactivated, not destroyed.
	/// </summary>
	public override void ResetExecute () {
		if (parent != null) {
			CharacterEmote characterEmote = parent.GetComponentInChildren<CharacterEmote>(true);
			if (characterEmote !=null) {
				characterEmote.DeactivateEmoteIcon();
			}
		}
		base.ResetExecute ();
	}
}
