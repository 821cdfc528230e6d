/*
 * Met in every frame in which keyCode is held, read live by IsConditionMet; each initialization
 * logs a warning.
 */
using UnityEngine;

public class DebugWaitKeyCondition : StoryCondition
{
	public KeyCode keyCode;

	public override void InitializeCondition()
	{
		Debug.LogWarning("DebugWaitKeyCondition is still being used, make sure it doesn't get into release build!", this);
		base.InitializeCondition();
	}

	public override bool IsConditionMet()
	{
		return Input.GetKey(keyCode);
	}
}
