/*
 * Names the group's busy state; otherwise keeps the base state behaviour.
 */
using UnityEngine;

public class PartyGroupBusyState : PartyGroupState
{
	public override string StateName
	{
		get { return "Busy"; }
	}
}
