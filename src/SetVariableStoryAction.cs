using UnityEngine;


/// <summary>
/// Sets an int story variable to the provided value.
/// </summary>
public class SetVariableStoryAction : SimpleStoryAction
{
	/// <summary>
	/// The variable to be assigned and the value to assign to it.
	/// </summary>
	public IntStoryVariable.Assignment varAssignment;

	// Properties
    /// <summary>
    /// The color that gives the action its color in story graph.
    /// </summary>
    public override Color SchemeColor { get { return new Color(0.7f, 0.11f, 1f); } }


	/// <summary>
	/// Setup problems with the assignment are checked here, when initializing, not when the value
	/// is written.
	/// </summary>
	public override void InitializeAction(bool repeated)
	{
		base.InitializeAction(repeated);

		// Verify that delegate has been correctly assigned.
		varAssignment.VerifySetup(this);
	}

	/// <summary>
	/// Sets the variable.
	/// </summary>
	public override void ExecuteAction()
	{
		base.ExecuteAction();

		// The assignment happens after base.ExecuteAction, but the action completes in the same
		// call either way.
		varAssignment.Assign();
	}
}
