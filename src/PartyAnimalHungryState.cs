/*
 * Walks a hungry animal to a free feeding point of its group, turns it to that point's rotation,
 * then reports ready through IsReady and asks the group to re-evaluate. The sad bool stays on for
 * the whole state, and the claimed point goes back to the group on exit. InitiateInteraction moves
 * on to nextStateID.
 */
using UnityEngine;

public class PartyAnimalHungryState : PartyAnimalState
{
    //public variables
    public string nextStateID = "Prompt";
    public string sadAnimationBoolParameter = "sad";
    /// <summary>
    /// Seconds spent blending to the feeding point's rotation after arrival.
    /// </summary>
    public float rotationTime = 0.5f;

    Quaternion startRotation = Quaternion.identity;

    private bool isWalkingToSpot = false;
    private bool isRotating = false;
    private float rotationTimer = 0.0f;
    private Transform targetSpot = null;

    public override string StateName
    {
        get
        {
            return "Hungry";
        }
    }

    public bool IsReady
    {
        get
        {
            return !isWalkingToSpot && !isRotating;
        }
    }

    public override void OnEnterState()
    {
        base.OnEnterState();

        Debug.Log("Hungry " + gameObject);
        this.animal.PlayHappyParticles(false);
        this.animalAnimator.SetBool(this.sadAnimationBoolParameter, true);

        //find spot and move to
        isWalkingToSpot = true;
        isRotating = false;
        if (this.animal.AnimalGroup != null)
        {
            this.targetSpot = this.animal.AnimalGroup.GetFreeFeedingPoint();
            // There are three outcomes. A claimed point is walked to. A group with no points
            // configured leaves the animal ready on the spot. If all points are taken, the animal
            // goes back to happy.
            if (this.targetSpot != null)
            {
                this.animalPathFinder.SetDestination(targetSpot.position);
            }
            else if (animal.AnimalGroup.HasAvailableFeedingSpots)
            {
                targetSpot = null;
                isWalkingToSpot = false;
                isRotating = false;
            }
            else
            {
                //apparently we're hungry but theres no spots to feed at the moment, just continue
                this.animal.SetHappy();
            }
        }
        else
        {
            this.targetSpot = null;
            isWalkingToSpot = false;
            isRotating = false;
        }
    }

    public override void OnExitState()
    {
        this.animalAnimator.SetBool(this.sadAnimationBoolParameter, false);
        // Clearing targetSpot after returning it keeps the point from being returned twice.
        if (this.targetSpot != null)
        {
            if (this.animal.AnimalGroup != null)
            {
                this.animal.AnimalGroup.ReturnFeedingPoint(this.targetSpot);
            }
            this.targetSpot = null;
        }
        base.OnExitState();
    }

    public override void OnUpdateState(float dt)
    {
        if (isWalkingToSpot)
        {
            // Arrival is read from ShouldFindNewPath, and the current rotation is captured so the
            // turn starts from it.
            if (this.animalPathFinder.ShouldFindNewPath)
            {
                this.animalPathFinder.SetAsInactive();
                isWalkingToSpot = false;
                isRotating = true;
                rotationTimer = 0.0f;
                startRotation = this.animal.transform.rotation;
            }
        }
        else if (isRotating)
        {
            rotationTimer += dt;
            if (rotationTimer < rotationTime)
            {
                // Example: with rotationTime 0.5, at 0.25 s t is 0.5, halfway between the start
                // rotation and the point's rotation.
                float t = rotationTimer / rotationTime;
                this.animal.transform.rotation = Quaternion.Lerp(startRotation, targetSpot.rotation, t);
            }
            else
            {
                isRotating = false;
                this.animal.transform.rotation = targetSpot.rotation;
                if(animal.AnimalGroup != null)
                {
                    // Once the animal is ready, the group rebuilds its hungry list and may switch
                    // to Hungry.
                    animal.AnimalGroup.UpdateGroupState();
                }
            }
        }
    }

    public void InitiateInteraction()
    {
        this.animal.SetState(this.nextStateID);
    }
}
