/*
 * A flag condition set from outside through Activate, and cleared on initialize, deinitialize and
 * reset.
 */
using UnityEngine;

public class BoolStoryCondition : StoryCondition
{
	public override Color SchemeColor { get { return new Color(1f, 0.38f, 0.11f); } }

	private bool conditionIsMet = false;

	public override void InitializeCondition()
	{
		conditionIsMet = false;
		base.InitializeCondition();
	}

	public override bool IsConditionMet()
	{
		return conditionIsMet;
	}

	public override void DeinitializeCondition()
	{
		conditionIsMet = false;
		base.DeinitializeCondition();
	}

	public override void ResetCondition()
	{
		conditionIsMet = false;
	}

	public bool Activate(bool forced = false)
	{
		if (IsActive)
		{
			// The flag is set only while active and either forced or awaited by at least one
			// action; the return value tells the caller whether it took effect.
			if (forced || WaitingForCount > 0)
			{
				conditionIsMet = true;
				return true;
			}
		}

		return false;
	}
}
