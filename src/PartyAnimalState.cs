/*
 * Base for per-animal states driven by PartyIslandAnimal. It caches the animal and its child
 * components in InitializeState, tracks whether the state is entered through OnEnterState and
 * OnExitState, and records the player passed to OnPlayerEnter until OnPlayerLeave. Subclasses
 * override the virtual hooks; by default these do only that bookkeeping, and OnPlayerInteract
 * returns false.
 */
using UnityEngine;

public class PartyAnimalState : MonoBehaviour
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
	public PartyIslandAnimal animal;
	
	[HideInInspector]
	public Animator animalAnimator;
	
	[HideInInspector]
	public AudioSource animalAudioSource;
	
	[HideInInspector]
	public UnityEngine.AI.NavMeshAgent animalNavMeshAgent;
	
	[HideInInspector]
	public PathFinder animalPathFinder;
	
	/// <summary>
	/// Called each time the animal schedules this state, so the cached components are fetched again
	/// on every transition. Any of them may be null if the animal lacks that component.
	/// </summary>
	public virtual void InitializeState (PartyIslandAnimal animal)
	{
		this.animal = animal;
		animalAnimator = animal.GetComponentInChildren<Animator>();
		animalAudioSource = animal.GetComponentInChildren<AudioSource>();
		animalNavMeshAgent = animal.GetComponentInChildren<UnityEngine.AI.NavMeshAgent>();
		animalPathFinder = animal.GetComponentInChildren<PathFinder>();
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
	
	public virtual bool OnPlayerInteract()
	{
		return false;
	}
	
	public virtual void OnUpdateState (float dt) {}

	// Back to the original walk trail, as the feeding and prompt states end.
	protected void ReturnPlayerToWalkTrail()
	{
		// Requires CurrentPlayer to be set. With a remembered trail, the player walks to its
		// closest point first and regains control on that trail only when the move callback fires.
		// Otherwise control returns at once.
		if (CurrentPlayer.LastWalkTrail != null)
		{
			WalkTrail lastTrail = CurrentPlayer.LastWalkTrail;
			Vector3 closestTrailPoint = lastTrail.GetClosestPoint(CurrentPlayer.transform.position);
			CurrentPlayer.MoveToDestinationWithCallback(closestTrailPoint, delegate
			{
				CurrentPlayer.EnablePlayerControlledMovement(lastTrail);
			});
		}
		else
		{
			CurrentPlayer.EnablePlayerControlledMovement();
		}
	}
}
