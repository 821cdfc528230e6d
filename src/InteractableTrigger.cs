/*
 * Fires every listed trigger only when none of them reports itself not done, then runs the base
 * handling. With collectTriggersInRuntime, Update refreshes the list from child components
 * whenever the child count changes; the starting value of -1 forces the first collection.
 */
using System;
using UnityEngine;

public class InteractableTrigger : InteractibleObject
{
	public bool collectTriggersInRuntime;

	public BaseTrigger[] triggers;

	private int lastChildCount = -1;

	protected void Update()
	{
		base.Update();
		if (collectTriggersInRuntime && base.transform.childCount != lastChildCount)
		{
			lastChildCount = base.transform.childCount;
			triggers = GetComponentsInChildren<BaseTrigger>();
		}
	}

	public override bool OnPlayerInteraction(GameObject playerObject, Vector3 interactPos)
	{
		bool allTriggersDone = true;
		for (int i = 0; i < triggers.Length; i++)
		{
			if (triggers[i] != null && !triggers[i].IsTriggerDone())
			{
				allTriggersDone = false;
				break;
			}
		}
		if (allTriggersDone)
		{
			// Null entries are skipped in both passes.
			for (int j = 0; j < triggers.Length; j++)
			{
				if (triggers[j] != null)
				{
					triggers[j].Trigger();
				}
			}
		}
		return base.OnPlayerInteraction(playerObject, interactPos);
	}
}
