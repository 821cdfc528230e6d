/*
 * Claims every down frame unless paused, blocking lower-priority handlers without sending any
 * messages.
 */
using UnityEngine;

public class TapLayer : TapHandler
{
	public float configuredTapPriority = -1000f;

	public override float tapPriority
	{
		get
		{
			return configuredTapPriority;
		}
	}

	public override bool CheckTaps(ref Collider focusedCollider)
	{
		if (!paused)
		{
			return touch.down;
		}
		return false;
	}
}
