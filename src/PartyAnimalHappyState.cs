/*
 * Drives an animal's idle behaviour while content. A random active time is drawn on entry and
 * counts down only while the animal is neither animating nor looking around; when it runs out, the
 * animal is sent to nextStateID once. Between idles, OnStay randomly picks a configured animation,
 * a short look at the player or an interest point, or a half-second pause. When moveAround is set,
 * a walk to a random destination follows. Every update also checks hunger and switches to the
 * hungry state if the group has a feeding spot.
 */
using UnityEngine;
using System;

public class PartyAnimalHappyState : PartyAnimalState
{
    public enum AnimParamType
    {
        Trigger,
        Bool
    }

    [System.Serializable]
    public class Animation
    {
        public AnimParamType paramType;
        public string paramName;
        /// <summary>
        /// Seconds to wait after starting this animation before a bool parameter is cleared and the
        /// animal moves on.
        /// </summary>
        public float animTime;
    }

    //Varialbes
    public float minActiveTime = 15.0f;
    public float maxActiveTime = 60.0f;

    /// <summary>
    /// The chances in OnStay are cumulative. With 0.3 and 0.3, a roll up to 0.3 animates, up to 0.6
    /// looks around, and anything higher pauses.
    /// </summary>
    public float doAnimationChance = 0.3f;
    public float lookAroundChance = 0.3f;

    public bool moveAround = true;
    public float minWanderDistance = 5;
    public float maxWanderDistance = 12;
    public float interestRange = 10f;

    public string nextStateID = string.Empty;
    public string hungryStateID = "Hungry";

    public Animation[] animations; //for when staying still and before moving navigate animations

    bool isPerformingAnim = false;
    /// <summary>
    /// Remembers the bool animation set last so it can be switched off when its time ends or the
    /// state exits; trigger animations need no reset.
    /// </summary>
    Animation lastBoolAnim = null;
    float animPauseTimer = 0.0f;

    bool isLookingAround = false;
    float lookingAroundTimer = 0.0f;
    Transform lookTarget = null;

    bool hasTriggered = false; //has triggered feed
    float activeTimer = 0.0f;

    public override string StateName
    {
        get
        {
            return "Happy";
        }
    }

    public override void OnEnterState()
    {
        base.OnEnterState();
        this.hasTriggered = false;
        // With the defaults of 15 and 60, the animal idles for 15 to 60 seconds of non-animating
        // time before moving to nextStateID.
        activeTimer = UnityEngine.Random.Range(minActiveTime, maxActiveTime);
    }

    public override void OnExitState()
    {
        if (moveAround)
        {
            // Stops the path finder only if this state was driving it.
            this.animalPathFinder.SetAsInactive();
        }

        if (this.animalAnimator != null && lastBoolAnim != null)
        {
            this.animalAnimator.SetBool(lastBoolAnim.paramName, false);
        }
        this.lastBoolAnim = null;
        this.isPerformingAnim = false;
        this.isLookingAround = false;

        base.OnExitState();
    }

    public override void OnUpdateState(float dt)
    {
        //if get hungry -> change to hungry state
        if (this.animal.IsHungry)
        {
            // Without a group there is no spot limit. If every point of the group is claimed, the
            // animal stays in this state.
            if (animal.AnimalGroup == null || animal.AnimalGroup.HasAvailableFeedingSpots)
            {
                this.animal.SetState(hungryStateID);
            }
            else
            {
                //we're hungry but we cant get entered the hungry state because there's
                //no feeding spots available right now. just keep going
                this.animal.SetHappy();
            }
        }

        //if not triggered
        if (!hasTriggered)
        {
            //if not moving
            if (!this.isPerformingAnim && !this.isLookingAround)
            {
                //if not at end of timer, do wander logic
                activeTimer -= dt;
                // The timer drops only on idle frames, so time spent animating or looking around
                // extends the state.
                if (activeTimer > 0.0f)
                {
                    if (moveAround)
                    {
                        // A new idle choice is made when the path finder wants a new path, or
                        // after the animal has stood still for more than a second.
                        if (this.animalPathFinder.ShouldFindNewPath)
                        {
                            //set as not active
                            this.animalPathFinder.SetAsInactive();

                            //Randomisieren
                            OnStay();
                        }
                        else if (this.animalPathFinder.IsStill && this.animalPathFinder.StillTime > 1.0f)
                        {
                            //set as not active
                            this.animalPathFinder.SetAsInactive();

                            //Randomisieren
                            OnStay();
                        }
                    }
                    else
                    {
                        //do random animation
                        OnStay();
                    }
                }
                else//at end of timer, do interaction animation
                {
                    // Set before the change, so the countdown and idle choices stop even if this
                    // state stays active after the call.
                    hasTriggered = true;
                    animal.SetState(nextStateID, true);
                }
            }
            else if (this.isPerformingAnim)
            {
                // Counts down the current animation or pause. An empty animation pick leaves the
                // timer at zero, so it ends on the next frame.
                this.animPauseTimer -= dt;
                if (this.animPauseTimer <= 0.0f)
                {
                    this.isPerformingAnim = false;
                    if (this.animalAnimator != null && lastBoolAnim != null)
                    {
                        this.animalAnimator.SetBool(lastBoolAnim.paramName, false);
                    }
                    this.lastBoolAnim = null;

                    if(moveAround)
                    {
                        Vector3 dest = GetRandomDestination();
                        this.animalPathFinder.SetDestination(dest);
                    }
                }
            }
            else if(isLookingAround)
            {
                if(lookTarget != null)
                {
                    // The direction is flattened so the animal turns only about the vertical axis;
                    // RotationSpeed is applied as degrees per second.
                    Vector3 dir = (lookTarget.position - this.transform.position).normalized;
                    dir.y = 0.0f;

                    Quaternion targetRot = Quaternion.LookRotation(dir);
                    transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRot, animalPathFinder.RotationSpeed * dt);
                }

                lookingAroundTimer -= dt;
                // A missing target ends the look at once, which happens when no interest point was
                // in range and in view.
                if (lookingAroundTimer <= 0.0f || lookTarget == null)
                {
                    this.isLookingAround = false;
                    if (moveAround)
                    {
                        Vector3 dest = GetRandomDestination();
                        this.animalPathFinder.SetDestination(dest);
                    }
                }
            }
        }
    }

    void OnStay()
    {
        //determine whether to play an animation or not
        float rand = UnityEngine.Random.value;
        if (moveAround)
        {
            // Random.value includes both 0 and 1, so a doAnimationChance of 1 always animates.
            if (rand <= doAnimationChance)
            {
                PerformRandomAnimation();
            }
            else if (rand <= doAnimationChance + lookAroundChance && this.animalPathFinder != null)
            {
                PerformLookAround();
            }
            else
            {
                // A plain pause reuses the animation timer. After 0.5 s a new destination is
                // chosen, or, without moveAround, another OnStay follows.
                isPerformingAnim = true;
                animPauseTimer = 0.5f;
            }
        }
        else
        {
            // Without moveAround there is no look-around option, so any roll above
            // doAnimationChance pauses.
            if (rand <= doAnimationChance)
            {
                PerformRandomAnimation();
            }
            else
            {
                isPerformingAnim = true;
                animPauseTimer = 0.5f;
            }
        }
    }

    void PerformRandomAnimation()
    {
        isPerformingAnim = true;
        Animation anim = Utility.Random(animations);
        if (anim != null)
        {
            this.animPauseTimer = anim.animTime;
            if (this.animalAnimator != null)
            {
                if (anim.paramType == AnimParamType.Trigger)
                {
                    this.animalAnimator.SetTrigger(anim.paramName);
                }
                else
                {
                    lastBoolAnim = anim;
                    this.animalAnimator.SetBool(anim.paramName, true);
                }
            }
        }
        else
        {
            this.animPauseTimer = 0.0f;
        }
    }

    void PerformLookAround()
    {
        this.isLookingAround = true;
        lookingAroundTimer = 1f;
        lookTarget = null;

        float rand = UnityEngine.Random.value;

        // One roll in five looks at the active player character. Otherwise the target is a random
        // PartyInterest-tagged object within interestRange and in the farm camera's view,
        // excluding this object.
        if (rand < 0.2f)
        {
            //player
            PlayerManager.SpawnedCharacterInfo character = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
            lookTarget = character.characterObject.transform;
        }
        else
        {
            Camera cam = GlobalFarmManagers.instance.farmCamera.camera;

            //get interest points
            GameObject[] interestGOs = GameObject.FindGameObjectsWithTag("PartyInterest");
            interestGOs = interestGOs.GetWithinRangeAndView(cam, this.transform.position, interestRange);
            interestGOs = interestGOs.GetAllExcept(this.gameObject);

            //random interest point
            if (interestGOs.Length > 0)
            {
                GameObject go = Utility.Random(interestGOs);
                if (go != null)
                {
                    this.lookTarget = go.transform;
                }
            }
        }
    }

    Vector3 GetRandomDestination()
    {
        // Uses the group's bounds once they are initialized; otherwise picks a point on a flat
        // circle around the animal.
        if (animal.AnimalGroup != null)
        {
            AnimalBounds animalBounds = animal.AnimalGroup.Bounds;
            if (animalBounds != null && animalBounds.Initialized)
            {
                return animalBounds.GetRandomPosition();
            }
        }

        // pick random direction
        float randomAngle = UnityEngine.Random.Range(-Mathf.PI, Mathf.PI);
        // Example: an angle of 0 and a distance of 8 give a point 8 units along +x. With the
        // defaults the distance stays between 5 and 12.
        Vector3 dir = new Vector3(Mathf.Cos(randomAngle), 0, Mathf.Sin(randomAngle));

        // random distance
        float randomDistance = UnityEngine.Random.Range(minWanderDistance, maxWanderDistance);

        return this.transform.position + dir * randomDistance;
    }
}
