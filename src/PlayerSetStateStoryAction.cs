using UnityEngine;


/// <summary>
/// Forces the current player into one of the listed states in a single step.
/// </summary>
public class PlayerSetStateStoryAction : StoryAction
{
	// Public typedefs
	public enum States {
		Empty,
		Idle,
	}

	// State

	private bool isTriggered;
	/// <summary>
	/// This stays null when no active character or character object exists. ExecuteAction then
	/// changes nothing but still reports done.
	/// </summary>
	private FarmPlayer playerCharacter; //playercharacter that we will affect in on triggered

	public States playerState = States.Idle;


	// Public methods

	public override void InitializeAction(bool repeated)
	{
		PlayerManager.SpawnedCharacterInfo characterInfo = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
		if (characterInfo != null && characterInfo.characterObject != null)
		{
			playerCharacter = characterInfo.characterObject.GetComponentInChildren<FarmPlayer>();
		}
        isTriggered = false;
    }


    public override void ExecuteAction()
    {
		if(playerCharacter!=null){
			// A States value with no case here leaves the player's state unchanged.
			switch (playerState) {
				case States.Empty:
					playerCharacter.stateMachine.SetNewState(new FarmPlayerEmpty());
				break;
				case States.Idle:
					playerCharacter.stateMachine.SetNewState(new FarmPlayerIdle((Transform)null));
				break;
			}
		}

		// This is set even when there is no player, so the story never waits on a missing
		// character.
		isTriggered = true;
	}

	public override bool IsActionDone()
	{
		//We should be done in the same frame that we have been executed
		return isTriggered;
	}

    public override void DeinitializeAction(bool reset = false)
    {
        isTriggered = false;
        base.DeinitializeAction(reset);
    }
}
