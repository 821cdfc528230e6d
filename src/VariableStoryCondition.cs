/*
 * Delegates to an IntStoryVariable condition read live on each IsConditionMet call. A failed setup
 * check at initialization only logs a warning and still activates.
 */
using UnityEngine;

public class VariableStoryCondition : StoryCondition
{
	public override Color SchemeColor { get { return new Color(1f, 0.7f, 0.11f); } }
	public IntStoryVariable.Condition condition;

	public override void InitializeCondition()
	{
		base.InitializeCondition();
		if (!condition.VerifySetup())
		{
			Debug.LogWarning("The VariableStoryCondition is not correctly setup!", this);
		}
	}

	public override bool IsConditionMet()
	{
		return condition.IsTrue();
	}
}
