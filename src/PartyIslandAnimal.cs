/*
 * Drives one party-island animal. It collects the PartyAnimalState components under it by
 * StateName, grows a hunger value each frame, and runs a deferred state machine. SetState only
 * schedules a state; the next Update exits the current one, enters the scheduled one, lets the
 * group refresh its state, and then updates the new state in that same frame. Player presence is
 * broadcast to every state, and interactions go to the current state and the owning group.
 */
using UnityEngine;
using System.Collections.Generic;

public class PartyIslandAnimal : MonoBehaviour
{
	public string happyStateID = "Happy";
	public string hungryStateID = "Hungry";
	
	PartyAnimalState currentState;
	PartyAnimalState nextState;
	
	public ParticleSystem happyParticles;
	
	float hunger;
	float startHungerMin = 0;
	float startHungerMax = 10.0f;
	/// <summary>
	/// Per second, scaled each frame by a random factor from 0.6 to 1.0. Starting from 0, hunger
	/// reaches 10 after roughly 125 to 208 seconds.
	/// </summary>
	float hungerRate = 0.08f;
	float maxHunger = 10.0f;
	float randomHungerRateModMin = 0.6f;
	float randomHungerRateModMax = 1.0f;
	
	PartyAnimalGroup animalGroup;
	
	Dictionary<string, PartyAnimalState> partyAnimalStates = new Dictionary<string, PartyAnimalState>();
	
	public bool IsHungry
	{
		get
		{
			return hunger >= maxHunger;
		}
	}
	
	public bool IsHungryAndReady
	{
		get
		{
			PartyAnimalHungryState hungryState = currentState as PartyAnimalHungryState;
			return hungryState != null ? hungryState.IsReady : false;
		}
	}
	
	public PartyAnimalState CurrentState
	{
		get { return currentState; }
	}
	
	public PartyAnimalState NextState
	{
		get { return nextState; }
	}
	
	void Awake()
	{
		PartyAnimalState[] states = GetComponentsInChildren<PartyAnimalState>();
		for (int i = 0; i < states.Length; ++i)
		{
			// Only the first state with a given name is kept; later duplicates are skipped with a
			// warning.
			if (!partyAnimalStates.ContainsKey (states[i].StateName))
			{
				partyAnimalStates.Add (states[i].StateName, states[i]);
			}
			else
			{
				Debug.LogWarning ("Multiple states of same type on animal", this);
			}
		}
		
		// The float range includes the maximum, so Start only picks the hungry state when the roll
		// lands exactly on it.
		hunger = UnityEngine.Random.Range (startHungerMin, startHungerMax);
	}
	
	void Start()
	{
		if (IsHungry)
		{
			SetState (hungryStateID);
		}
		else
		{
			SetState (happyStateID);
		}
	}
	
	public PartyAnimalGroup AnimalGroup
	{
		get { return animalGroup; }
		set { animalGroup = value; }
	}
	
	public void SetState (string stateID, bool forced = false)
	{
		// Compares only with the current state, so a pending transition does not block
		// rescheduling. Passing forced re-enters the current state.
		if (!forced && currentState != null && currentState.StateName == stateID)
			return;
		
		PartyAnimalState state;
		if (partyAnimalStates.TryGetValue (stateID, out state))
		{
			if (state != null)
			{
				nextState = state;
				nextState.InitializeState (this);
			}
		}
		else
		{
			Debug.LogWarning ("Unable to find animal state with ID: " + stateID, this);
		}
	}
	
	public void OnPlayerEnter (FarmPlayer player)
	{
		foreach (KeyValuePair<string, PartyAnimalState> kvp in partyAnimalStates)
		{
			kvp.Value.OnPlayerEnter (player);
		}
	}
	
	public void OnPlayerLeave ()
	{
		foreach (KeyValuePair<string, PartyAnimalState> kvp in partyAnimalStates)
		{
			kvp.Value.OnPlayerLeave();
		}
	}
	
	public bool OnPlayerInteract()
	{
		bool result = false;
		if (currentState != null && nextState == null)
		{
			// The current state is asked only when no transition is pending. The group is asked
			// regardless, and the non-short-circuit OR runs both.
			result |= currentState.OnPlayerInteract();
		}
		if (animalGroup != null)
		{
			result |= animalGroup.OnPlayerInteract(this);
		}
		
		return result;
	}
	
	void Update()
	{
		if (hunger < maxHunger)
		{
			hunger += hungerRate * UnityEngine.Random.Range (randomHungerRateModMin, randomHungerRateModMax) * Time.deltaTime;
			// Clamping caps hunger at maxHunger, after which growth stops.
			hunger = Mathf.Clamp (hunger, 0, maxHunger);
		}
		
		if (nextState != null)
		{
			if (currentState != null)
			{
				currentState.OnExitState ();
			}
			
			currentState = nextState;
			nextState = null;
			
			// The new state is entered before OnUpdateState runs below, in the same frame.
			currentState.OnEnterState ();
			
			if (animalGroup != null)
				animalGroup.UpdateGroupState();
		}
		
		if (currentState != null)
		{
			currentState.OnUpdateState (Time.deltaTime);
		}
	}
	
	public void EatFood()
	{
		hunger = 0;
		if (animalGroup != null)
		{
			animalGroup.SetHappy();
		}
	}
	
	public void SetHappy()
	{
		hunger = 0;
		// Schedules the happy state only if the animal is not already in one; hunger is reset
		// either way.
		if (currentState == null || !(currentState is PartyAnimalHappyState))
		{
			SetState (happyStateID);
		}
	}
	
	void OnWalkStep()
	{
	}
	
	public void PlayHappyParticles(bool value)
	{
		if (happyParticles != null)
		{
			if (value)
				happyParticles.Play (true);
			else
				happyParticles.Stop (true);
		}
	}
}
