using System;
using UnityEngine;


/// <summary>
/// Sets the other text string, from a selection, sets <see cref="DisplayTextStoryAction.OtherTextString"/> accordingly.
/// </summary>
public class SetOtherParamStoryAction : SimpleStoryAction
{
	/// <summary>
	/// Entries are localization keys that are translated when the action runs.
	/// </summary>
	public string[] strings;
	public IntStoryVariable indexVariable;


	public override void InitializeAction(bool repeated)
	{
		base.InitializeAction(repeated);

		if ( indexVariable == null ) {
			Debug.LogWarning("SetOtherParamStoryAction requires an index variable.", this);
		}
	}

	public override void ExecuteAction()
	{
		if ( indexVariable != null ) {
			int index = indexVariable.value;

			// An index out of range puts a visible placeholder into the shared text instead of
			// leaving the old value.
			if ( index>=0 && index < strings.Length ) {
				string locString = Localization.LT(strings[index]);
				DisplayTextStoryAction.OtherTextString = locString;
			}
			else {
				// This placeholder is not localized.
				DisplayTextStoryAction.OtherTextString = "NOT_FOUND";
				Debug.LogWarning("Index " + index + " was out of range of strings!", this);
			}
		}

		// Guarantees that IsActionDone returns true.
		base.ExecuteAction();
	}
}
