/*
 * Base for states of a whole animal group. It stores the group, tracks entry and exit, and
 * remembers the present player. Unlike PartyAnimalState, its OnPlayerInteract receives the animal
 * the player touched, and by default it returns false.
 */
using UnityEngine;

public class PartyGroupState : MonoBehaviour
{
	public virtual string StateName
	{
		get { return "Empty"; }
	}
	
	protected FarmPlayer CurrentPlayer { get; private set; }
	protected bool IsPlayerHere
	{
		get { return CurrentPlayer != null; }
	}
	
	protected bool StateIsActive { get; private set; }
	
	[HideInInspector]
	public PartyAnimalGroup group;
	
	public virtual void InitializeState (PartyAnimalGroup group)
	{
		this.group = group;
	}
	
	public virtual void OnEnterState()
	{
		StateIsActive = true;
	}
	
	public virtual void OnExitState()
	{
		StateIsActive = false;
	}
	
	public virtual void OnPlayerEnter (FarmPlayer player)
	{
		CurrentPlayer = player;
	}
	
	public virtual void OnPlayerLeave ()
	{
		CurrentPlayer = null;
	}
	
	public virtual bool OnPlayerInteract(PartyIslandAnimal animal)
	{
		return false;
	}
	
	public virtual void OnUpdateState (float dt) {}
}
