/*
 * Stays met only while none of the listed actions reports done. Null entries are logged at
 * initialization and reported by EvaluateErrors.
 */
using UnityEngine;

public class BeforeActionsStoryCondition : StoryCondition
{
	public StoryAction[] actions;

	public override void InitializeCondition()
	{
		base.InitializeCondition();
		for (int i = 0; i < actions.Length; ++i)
		{
			if (actions[i] == null)
				Debug.LogWarning("BeforeActionsStoryCondition has action at index " + i + " set to null!", this);
		}
	}

	public override bool IsConditionMet()
	{
		// An empty array makes the condition met.
		for (int i = 0; i < actions.Length; ++i)
		{
			if (actions[i].IsActionDone())
				return false;
		}
		return true;
	}

	public override bool EvaluateErrors()
	{
		for (int i = 0; i < actions.Length; ++i)
		{
			if (actions[i] == null)
				return true;
		}
		return base.EvaluateErrors();
	}
}
