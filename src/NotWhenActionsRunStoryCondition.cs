/*
 * Met unless some listed action is active and not yet done, so it blocks only while one of them
 * runs. Null entries are logged at initialization and reported by EvaluateErrors.
 */
using UnityEngine;

public class NotWhenActionsRunStoryCondition : StoryCondition
{
	public StoryAction[] actions;

	public override void InitializeCondition()
	{
		base.InitializeCondition();
		for (int i = 0; i < actions.Length; ++i)
		{
			if (actions[i] == null)
				Debug.LogWarning("NotWhenActionsRunStoryCondition has action at index " + i + " set to null!", this);
		}
	}

	public override bool IsConditionMet()
	{
		for (int i = 0; i < actions.Length; ++i)
		{
			// Inactive actions, and active ones already done, do not block.
			if (actions[i].ActionActive && !actions[i].IsActionDone())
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
