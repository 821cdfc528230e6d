/*
 * Names the group's happy state, with base state behaviour unchanged.
 */
using UnityEngine;

public class PartyGroupHappyState : PartyGroupState
{
	public override string StateName
	{
		get { return "Happy"; }
	}
}
