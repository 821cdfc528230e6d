using UnityEngine;


/// <summary>
/// Destroys a named object under the current character's hierarchy once per activation.
/// </summary>
public class RemoveItemStoryAction : StoryAction
{
	// Public fields
	/// <summary>
	/// Name of the gameObject to be removed. This is case sensitive, and will search through children.
	/// </summary>
	public string removeName;

	// State
	/// <summary>
	/// Whether the action has been executed.
	/// </summary>
	private bool isActionDone;


	// Public methods
	public override void InitializeAction(bool repeated)
	{
	}

	/// <summary>
	/// Destroys the named child object of the current character, if found.
	/// Also sets isActionDone to true.
	/// </summary>
	public override void ExecuteAction()
	{
		// The guard makes repeated calls to ExecuteAction harmless until DeinitializeAction clears
		// the flag.
		if ( isActionDone == false )
		{
			// Get char
			var characterInfo = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
			// This assumes an active character with an object exists. Unlike other actions, there
			// is no null check here.
			GameObject char_ = characterInfo.characterObject;

			Transform removeObject = char_.transform.Search(removeName);

			// A name that isn't found is not an error, and the action still completes.
			if (removeObject != null){
				Destroy(removeObject.gameObject);
			}

			isActionDone = true;
		}
	}

	/// <summary>
	/// Returns whether the removal has been carried out.
	/// </summary>
	public override bool IsActionDone()
	{
		return isActionDone;
	}

	public override void DeinitializeAction(bool reset = false)
	{
		base.DeinitializeAction (reset);
		isActionDone = false;
	}
}
