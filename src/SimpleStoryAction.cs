using UnityEngine;


/// <summary>
/// An abstract action that is done immediately by default.
/// </summary>
public abstract class SimpleStoryAction : StoryAction
{
    // State
    private bool hasExecuted;


    // Public methods
    public override void InitializeAction(bool repeated)
	{
		// Derived actions must call these base methods, because IsActionDone depends on the flag
		// they set.
		hasExecuted = false;
	}

	public override void ExecuteAction()
	{
        hasExecuted = true;
    }

	public override bool IsActionDone()
	{
		// True from the ExecuteAction call until DeinitializeAction.
		return hasExecuted;
	}

	public override void DeinitializeAction(bool reset = false)
	{
        hasExecuted = false;
        base.DeinitializeAction(reset);
	}
}
