/*
 * Coordinates a group of party animals. It holds the PartyGroupState components found beneath it
 * by name, its members, a rebuilt list of hungry-and-ready members and a pool of free feeding
 * points. State changes take two steps: SetState records and initializes a pending state, and the
 * next Update exits the current state and enters the pending one. UpdateGroupState chooses Hungry
 * or Happy from the members, and player enter, leave and interact calls are passed on to members
 * and states.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(AnimalBounds))]
public class PartyAnimalGroup : MonoBehaviour
{
    [SerializeField]
    private Transform spawnPointsRoot;

    [SerializeField]
    private Transform feedingCameraPoint;

    [SerializeField]
    private Transform[] feedingPoints;

    [SerializeField]
    private Sprite icon;

    public string happyStateID = "Happy";
    public string hungryStateID = "Hungry";

    private Dictionary<string, PartyGroupState> partyGroupStates = new Dictionary<string, PartyGroupState>();
    private List<PartyIslandAnimal> animalMembers = new List<PartyIslandAnimal>();
    /// <summary>
    /// Rebuilt from scratch by UpdateGroupState. GetFirstHungry and GetRandomHungry read the last
    /// rebuild, not the live member status.
    /// </summary>
    private List<PartyIslandAnimal> hungryAnimals = new List<PartyIslandAnimal>();

    //animal group data:
    private List<Transform> availableFeedingPoints = new List<Transform>();

    //states
    private PartyGroupState currentState;
    /// <summary>
    /// A requested state waiting for the next Update. While it is set, OnPlayerInteract is refused,
    /// and a later SetState in the same frame overwrites it.
    /// </summary>
    private PartyGroupState nextState;

    //world path
    private AnimalBounds bounds;

    public Transform SpawnPoints
    {
        get
        {
            return this.spawnPointsRoot;
        }
    }

    public PartyGroupState CurrentState
    {
        get
        {
            return this.currentState;
        }
    }

    public PartyGroupState NextState
    {
        get
        {
            return this.nextState;
        }
    }

    public AnimalBounds Bounds
    {
        get
        {
            return this.bounds;
        }
    }

    public Transform FeedCameraPoint
    {
        get
        {
            return this.feedingCameraPoint != null ? this.feedingCameraPoint : this.transform;
        }
    }

    public bool HasAvailableFeedingSpots
    {
        get
        {
            // True while any point is free, or always when none are configured. With three points
            // all claimed it is false; with zero points it stays true.
            return availableFeedingPoints.Count > 0 || feedingPoints.Length == 0;
        }
    }

    public Sprite Icon
    {
        get
        {
            return this.icon;
        }
    }

    void Awake()
    {
        //load states
        PartyGroupState[] states = this.GetComponentsInChildren<PartyGroupState>();
        for (int i = 0; i < states.Length; i++)
        {
            // States are keyed by StateName. For a duplicate name the first state found is kept
            // and a warning is logged.
            if (!partyGroupStates.ContainsKey(states[i].StateName))
            {
                partyGroupStates.Add(states[i].StateName, states[i]);
            }
            else
            {
                Debug.LogWarning("Multiple states of same type on group", this);
            }
        }

        //load world position
        this.bounds = this.GetComponent<AnimalBounds>();

        //setup feeding points
        this.availableFeedingPoints.AddRange(feedingPoints);
    }

    void Start()
    {
        // Sets an initial group state once Awake has loaded the states and feeding points.
        UpdateGroupState();
    }

    public void AddGroupMember(PartyIslandAnimal member)
    {
        // The member gets a back-reference, which its states use to reach feeding points and
        // bounds.
        member.AnimalGroup = this;
        animalMembers.Add(member);
    }

    public void UpdateGroupState()
    {
        hungryAnimals.Clear();
        for(int i = 0; i < animalMembers.Count; i++)
        {
            if(animalMembers[i].IsHungryAndReady)
            {
                hungryAnimals.Add(animalMembers[i]);
            }
        }

        if (hungryAnimals.Count > 0)
        {
            // Hungry is requested only when a state is already current and is not named "Busy".
            // Happy is requested whenever nobody is hungry and ready.
            if (currentState != null && currentState.StateName != "Busy")
            {
                SetState(hungryStateID);
            }
        }
        else
        {
            SetState(happyStateID);
        }
    }

    public PartyIslandAnimal GetFirstHungry()
    {
        return hungryAnimals.Count > 0 ? hungryAnimals[0] : null;
    }

    public PartyIslandAnimal GetRandomHungry()
    {
        return Utility.Random(hungryAnimals);
    }

    public Transform GetFreeFeedingPoint()
    {
        if (availableFeedingPoints.Count > 0)
        {
            // Claims a random free point and removes it from the pool until ReturnFeedingPoint
            // adds it back. Returns null when none are free.
            Transform point = Utility.Random(availableFeedingPoints);
            availableFeedingPoints.Remove(point);
            return point;
        }
        return null;
    }

    public void ReturnFeedingPoint(Transform feedingPoint)
    {
        // There is no duplicate check, so each claimed point must be returned exactly once.
        availableFeedingPoints.Add(feedingPoint);
    }

    public void SetState(string stateID)
    {
        //if the state is wanting to set to what already state, dont set it
        if (currentState != null && currentState.StateName == stateID)
        {
            // Only the current state is compared, so re-requesting a pending state initializes it
            // again.
            return;
        }

        //check to see that the state exists
        PartyGroupState state = null;
        if (partyGroupStates.TryGetValue(stateID, out state))
        {
            if (state != null)
            {
                // InitializeState runs now, while OnEnterState waits for Update. A state can be
                // initialized and then replaced before it is ever entered.
                nextState = state;
                nextState.InitializeState(this);
            }
        }
        else
        {
            Debug.LogWarning("Unable to find animal state with ID: " + stateID, this);
        }
    }

    public bool IsHungryState()
    {
        return currentState != null && currentState.StateName == "Hungry";
    }

    public void OnPlayerEnter(FarmPlayer player)
    {
        //tell all members
        for (int i = 0; i < animalMembers.Count; i++)
        {
            animalMembers[i].OnPlayerEnter(player);
        }

        //tell all states
        foreach (KeyValuePair<string, PartyGroupState> StatePair in partyGroupStates)
        {
            StatePair.Value.OnPlayerEnter(player);
        }
    }

    public void OnPlayerLeave()
    {
        //tell all members
        for (int i = 0; i < animalMembers.Count; i++)
        {
            animalMembers[i].OnPlayerLeave();
        }

        //tell all states
        foreach (KeyValuePair<string, PartyGroupState> statePair in partyGroupStates)
        {
            statePair.Value.OnPlayerLeave();
        }
    }

    public bool OnPlayerInteract(PartyIslandAnimal animal)
    {
        // Interactions are ignored during a pending transition, so the outgoing state never
        // handles them.
        if (currentState != null && nextState == null)
        {
            return currentState.OnPlayerInteract(animal);
        }

        return false;
    }

    public void SetHappy()
    {
        for(int i = 0; i < animalMembers.Count; i++)
        {
            animalMembers[i].SetHappy();
        }
    }

    void Update()
    {
        //if change state -> exit current -> enter new
        if (nextState != null)
        {
            // Exit, swap and enter all happen in one frame, and the new state also gets its first
            // update in that same frame.
            if (currentState != null)
            {
                currentState.OnExitState();
            }

            currentState = nextState;
            nextState = null;
            currentState.OnEnterState();
        }

        //update current state
        if (currentState != null)
        {
            currentState.OnUpdateState(Time.deltaTime);
        }
    }
}
