/*
 * Met once at least waitForCount of the listed actions report done; null entries are logged at
 * initialization and reported by EvaluateErrors.
 */
using UnityEngine;

public class WaitActionsStoryCondition : StoryCondition
{
	public StoryAction[] actions;
	public int waitForCount = 1;

	public override Color SchemeColor { get { return new Color(0.7f, 1f, 0.11f); } }

	public override void InitializeCondition()
	{
		// Clamped before activation, so with three actions 5 becomes 3 and -1 becomes 0, a count
		// EvaluateErrors reports as an error.
		waitForCount = Mathf.Clamp(waitForCount, 0, actions.Length);

		base.InitializeCondition();
		for (int i = 0; i < actions.Length; ++i)
		{
			if (actions[i] == null)
				Debug.LogWarning("WaitActionsStoryCondition has action at index " + i + " set to null!", this);
		}
	}

	public override bool IsConditionMet()
	{
		int doneCount = 0;
		for (int i = 0; i < actions.Length; ++i)
		{
			if (actions[i].IsActionDone())
			{
				doneCount += 1;
				// With waitForCount 2 and done states true, false, true, the count reaches 2 at
				// the third entry and returns true without reading further.
				if (doneCount >= waitForCount)
					return true;
			}
		}
		return false;
	}

	public override bool EvaluateErrors()
	{
		if (this.waitForCount <= 0)
			return true;
		for (int i = 0; i < actions.Length; ++i)
		{
			if (actions[i] == null)
				return true;
		}
		return base.EvaluateErrors();
	}
}
