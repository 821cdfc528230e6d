/*
 * Drives a jet through one visit that collects a group of Nemie objects, using a state machine
 * that Update advances. Initialize starts the visit from Idle on the enter track. At the end of
 * that track the jet hovers with its hatch open and sends each Nemie jumping to the seat. After
 * pickUpTime seconds it flies off along the exit track, and when that track ends ResetJet destroys
 * the collected Nemies and deactivates the jet. The trackFollower and jetController must be
 * assigned, because the movement helpers use them without checks.
 */
using UnityEngine;

public class NemieDespawnJet : MonoBehaviour
{
    public enum State
    {
        Idle,
        Entering,
        PickUp,
        Exiting
    }

    public float pickUpTime = 5.0f;
    public Track enterTrack;
    public Track exitTrack;
    public JetController jetController;
    public TrackFollower trackFollower;

    /// <summary>
    /// Only Idle accepts a new Initialize call, and the jet returns to Idle only through ResetJet.
    /// </summary>
    private State currentState = State.Idle;
    private float pickUpTimer = 0;

    private Nemie[] targetNemies;

    public State CurrentState
    {
        get
        {
            return currentState;
        }
    }

    /// <summary>
    /// Returns false and changes nothing when a visit is already running or the array is null. An
    /// empty array is accepted and gives a visit with nothing to pick up.
    /// </summary>
    public bool Initialize(Nemie[] targetNemies)
    {
        if (currentState != State.Idle
            || targetNemies == null)
        {
            return false;
        }

        this.targetNemies = targetNemies;

        currentState = State.Entering;
        trackFollower.track = enterTrack;
        trackFollower.TeleportToBeginning();

        gameObject.SetActive(true);

        MovingForward();

        return true;
    }

	// Update is called once per frame
	void Update ()
    {
        // Idle has no case, so an idle jet does nothing each frame.
        switch (currentState)
        {
            case State.Entering:
                UpdateEntering();
                break;
            case State.PickUp:
                UpdatePickUp();
                break;
            case State.Exiting:
                UpdateExiting();
                break;
        }
	}

    void UpdateEntering()
    {
        if (trackFollower.ReachedEnd)
        {
            trackFollower.track = null;
            Hover();
            pickUpTimer = 0;
            currentState = State.PickUp;
            // Nemies are moved only once, on the frame the enter track is finished, after the
            // pickup timer has been reset.
            PutNemiesInJet();
        }
    }

    void UpdatePickUp()
    {
        pickUpTimer += Time.deltaTime;

        // Example: with pickUpTime 5 at 60 frames per second, the jet leaves after about 300
        // frames of hovering.
        if (pickUpTimer >= pickUpTime)
        {
            MovingForward();

            trackFollower.track = exitTrack;
            trackFollower.SetToBeginning();
            currentState = State.Exiting;
        }
    }

    void UpdateExiting()
    {
        if (trackFollower.ReachedEnd)
        {
            ResetJet();
        }
    }

    void DestroyNemies()
    {
        if (targetNemies != null)
        {
            for (int i = 0; i < targetNemies.Length; i++)
            {
                if (targetNemies[i] != null)
                {
                    Destroy(targetNemies[i].gameObject);
                }
            }
            targetNemies = null;
        }
    }

    void PutNemiesInJet()
    {
        if (targetNemies == null)
        {
            return;
        }

        // Without a jetController or seat, the Nemies are unparented and jump toward the world
        // origin instead.
        Vector3 jumpTarget = Vector3.zero;
        Transform parent = null;
        if (jetController != null && jetController.seat != null)
        {
            parent = jetController.seat.transform;
            jumpTarget = jetController.seat.transform.position;
            // Lifts the landing point 0.7 units above the seat.
            jumpTarget.y += 0.7f;
        }

        for (int i = 0; i < targetNemies.Length; i++)
        {
            if (targetNemies[i] == null)
            {
                continue;
            }

            // Parenting to the seat makes each Nemie follow the seat's transform. Random movement
            // and physics are switched off before the jump starts.
            targetNemies[i].transform.parent = parent;
            targetNemies[i].randomMovement = false;
            targetNemies[i].PhysicsActive = false;

            JumpBehaviour jBehaviour = targetNemies[i].GetComponentInChildren<JumpBehaviour>();
            if (jBehaviour != null)
            {
                jBehaviour.SetJump(targetNemies[i].transform.position, jumpTarget);
            }

            NemieOffset offset = targetNemies[i].GetComponent<NemieOffset>();
            if (offset != null)
            {
                offset.SetState(NemieState.Flying);
            }

            Animator _anim = targetNemies[i].GetComponentInChildren<Animator>();
            if (_anim != null)
            {
                _anim.SetBool("WalkOnGround", false);
                _anim.SetBool("CustomBool", false);
            }
        }
    }

    public void ResetJet()
    {
        // Destroys the collected Nemies, so calling ResetJet during a visit also removes any
        // Nemies passed to Initialize.
        DestroyNemies();
        targetNemies = null;
        trackFollower.track = null;
        trackFollower.SetToBeginning();
        currentState = State.Idle;
        // Hover(false) leaves the hatch closed while the jet is parked inactive.
        Hover(false);
        gameObject.SetActive(false);
    }

    void MovingForward()
    {
        jetController.SetHatchOpenState(false);
        jetController.SetForwardEnginesState(true);
        jetController.SetHoverEnginesState(false);
    }

    void Hover(bool hatchOpen = true)
    {
        jetController.SetHatchOpenState(hatchOpen);
        jetController.SetForwardEnginesState(false);
        jetController.SetHoverEnginesState(true);
    }
}
