/*
 * Runs an animal's feeding sequence. On entry it frames the feeding camera, hides the party HUD
 * and requests food. Each update turns the animal toward the player, then spawns food and moves it
 * to the animal, along an arc or in place, before starting the eating animation. The event
 * handlers at the end of the class drive the rest: the first FinishedEatingEvent respawns the food
 * and hands it over again, and the second calls EatFood and switches the animal to "Happy". Food
 * ownership follows foodGameObjectIsPrefab: prefab copies are destroyed, while a scene object is
 * reused and hidden.
 */
using UnityEngine;
using System;

public class PartyAnimalFeedingState : PartyAnimalState
{
    /// <summary>
    /// Chooses where food first appears in SetInitialFoodPosition and whether GiveAnimalFood builds
    /// a throw arc; only PlayerGive and PlayerThrowOnGround get one.
    /// </summary>
    public enum FoodType
    {
        SpawnOnGround,
        PlayerGive,
        PlayerThrowOnGround,
        SpawnOnTransform
    }

    /// <summary>
    /// Progress of the current hand-off, reused for every feed. GiveAnimalFood fills it and
    /// OnUpdateState advances it, with throwingFood gating movement and throwElapsedTime measured
    /// against throwTime.
    /// </summary>
    private class FoodThrowState
    {
        public Vector3 startPosition = Vector3.zero;
        public Quaternion startRotation = Quaternion.identity;
        public Vector3 targetPosition = Vector3.zero;
        public Quaternion targetRotation = Quaternion.identity;
        /// <summary>
        /// Set only for PlayerGive with a receive root. While non-null, the arc end is recomputed
        /// each frame and the food is parented to it on arrival.
        /// </summary>
        public Transform targetTransform = null;
        public BezierCurve throwCurve = null;
        public bool throwingFood = false;
        public float throwTime = 1.0f;
        public float throwElapsedTime = 0.0f;
    }

    //Varialbes
    public bool rotateToPlayer = true;
    public string eatingAnimationBool;

    /// <summary>
    /// When false, the looping eating sound starts on entry and runs until exit. When true, the
    /// particle event handlers start and stop it instead.
    /// </summary>
    public bool playEatingSoundEachEat = false;
    public AudioClip eatingSound;
    public AudioClip enterFeedingStateSound;
    public AudioClip exitFeedingStateSound;

    public GameObject foodGameObject;
    public FoodType foodSpawnType;
    public bool despawnFoodEachTime = true;
    /// <summary>
    /// True: foodGameObject is cloned on each spawn and the clones are destroyed. False: the same
    /// object is activated and deactivated.
    /// </summary>
    public bool foodGameObjectIsPrefab = true;

    public Transform spawnOnTransformRoot = null;
    public Vector3 spawnOnGroundRelativeOffset = Vector3.zero;
    /// <summary>
    /// Name looked up under the active character to find where food is held before a give or throw.
    /// With no match the food spawns at the animal's origin.
    /// </summary>
    public string playerGiveFoodRootTransform = string.Empty;
    public Transform animalReceiveFoodRootTransform = null;
    public Vector3 animalReceiveFoodLocalOffset = Vector3.zero;

    public bool animalReceiveFoodUseLocalRotation = false;
    public Vector3 animalReceiveFoodLocalRotation = Vector3.zero;

    FoodThrowState foodThrowing = new FoodThrowState();

    /// <summary>
    /// Counts FinishedEatingEvent calls since entry; the second call ends feeding.
    /// </summary>
    int feedCount;
    /// <summary>
    /// Raised on entry and consumed by the first update in which the animal faces its target, so
    /// food never appears mid-turn.
    /// </summary>
    bool spawnFood = false;
    GameObject spawnedFood = null;

    public override string StateName
    {
        get
        {
            return "Feeding";
        }
    }

    public override void OnEnterState()
    {
        base.OnEnterState();
        // StartFeeding only raises spawnFood; the food itself is created later in OnUpdateState.
        StartFeeding();
        feedCount = 0;

        PlayerActionArea area = Map.CurrentArea;
        // The feeding camera is used only inside a PartyActionArea. FeedCameraPoint falls back to
        // the group's own transform when no point is assigned.
        if (area is PartyActionArea)
        {
            Transform feedBy = animal.AnimalGroup.FeedCameraPoint;
            PartyActionArea partyArea = area as PartyActionArea;
            partyArea.SetFeedingCamera(this.animal.transform, feedBy);
        }

        FarmGUIController.instance.PartyIslandHud.HideAll(false);

        //sound
        if (enterFeedingStateSound != null)
        {
            GlobalCustomSound.Play2DClip(enterFeedingStateSound, Vector3.zero, 1.0f, "global");
        }

        CurrentPlayer.animationController.Idle();

        //play eating sounds
        if (!playEatingSoundEachEat)
        {
            PlayEatingSound(true);
        }
        
    }

    /// <summary>
    /// Camera, trail and HUD are restored only when a player is present. The animation, sound and
    /// food cleanup further down runs in every case, so the next entry starts without leftover
    /// food.
    /// </summary>
    public override void OnExitState()
    {
        //stop player feed
        if (IsPlayerHere)
        {
            //sound
            if (exitFeedingStateSound)
            {
                GlobalCustomSound.Play2DClip(exitFeedingStateSound, Vector3.zero, 1.0f, "global");
            }
            
            //return to original path
            ReturnPlayerToWalkTrail();

            //set the focus back on the player
            GlobalFarmManagers.instance.farmCamera.SetCameraFocus(null, 3.0f);

            //set camera back the zoo cam
            PlayerActionArea area = Map.CurrentArea;
            if (area is PartyActionArea)
            {
                PartyActionArea partyArea = area as PartyActionArea;
                partyArea.SetZooCamera();
            }

            FarmGUIController.instance.PartyIslandHud.ShowSpawnBar();
        }

        //note: state can be exited even if the animal has no player observing the feeding, so player is null
        
        //stop playing animations
        PlayEatingAnimation(false);
        PlayEatingSound(false);
        DespawnFood();

        base.OnExitState();
    }

    public override void OnPlayerEnter(FarmPlayer player)
    {
        base.OnPlayerEnter(player);
        // A player who arrives mid-feed gets the camera focused on the animal. Arrivals during
        // other states leave the camera alone.
        if (StateIsActive)
        {
            //focus on the animal
            GlobalFarmManagers.instance.farmCamera.SetCameraFocus(this.animal.transform, 3.0f);
        }
    }

    public override void OnPlayerLeave()
    {
        if(StateIsActive)
        {
            GlobalFarmManagers.instance.farmCamera.SetCameraFocus(null, 3.0f);
        }
        
        base.OnPlayerLeave();
    }

   //Public Funcs
   
    public override void OnUpdateState(float dt)
    {
        base.OnUpdateState(dt);

        // With no player to face, targetRot stays at this component's own transform rotation, and
        // the check below compares against that.
        Quaternion targetRot = this.transform.rotation;
        if (rotateToPlayer && IsPlayerHere)
        {
            Vector3 currentPlayerPos = CurrentPlayer.transform.position;
            Vector3 playerVec = currentPlayerPos - this.animal.transform.position;
            playerVec.y = 0.0f;
            playerVec.Normalize();
            targetRot = Quaternion.LookRotation(playerVec);
            // Turns at most 180 degrees per second, so a 90 degree turn takes about half a second.
            // RotateTowards lands exactly on targetRot, which lets the equality check pass.
            this.animal.transform.rotation = Quaternion.RotateTowards(this.animal.transform.rotation, targetRot, 180.0f * Time.deltaTime);
        }
        
        //if target rot matches -> spawn food -> play eating
        if (this.animal.transform.rotation == targetRot || !rotateToPlayer)
        {
            // This is reached only while the animal faces the player (Unity's quaternion equality
            // tolerates tiny differences) or when rotateToPlayer is off. The throw therefore also
            // pauses while the animal is turning after a moving player.
            if(spawnFood)
            {
                // Spawn must come first: GiveAnimalFood reads the spawned food's position as the
                // arc start.
                SpawnFood();
                GiveAnimalFood();
                spawnFood = false;
            }

            if (foodThrowing != null)
            {
                if (foodThrowing.throwingFood)
                {
                    Quaternion targetRotation = Quaternion.identity;
                    if (foodThrowing.targetTransform != null)
                    {
                        targetRotation = foodThrowing.targetTransform.rotation;
                    }
                    else
                    {
                        targetRotation = foodThrowing.targetRotation;
                    }

                    // Elapsed time is exactly zero only on the first frame of each throw, so the
                    // emote fires once per hand-off.
                    if (foodThrowing.throwElapsedTime == 0.0f && IsPlayerHere)
                    {
                        CurrentPlayer.animationController.PerformEmote(EmoteIDs.FeelingGreat1);
                    }

                    // Example: with throwTime 1.5 and 0.75 s elapsed, t is 0.5; clamping caps the
                    // final frame's overshoot at 1.
                    float t = foodThrowing.throwElapsedTime / foodThrowing.throwTime;
                    t = Mathf.Clamp01(t);
                    
                    if (foodThrowing.throwCurve != null)
                    {
                        if (foodThrowing.targetTransform != null)
                        {
                            //food is attached to a transform - update the position because they may have moved after thrown food
                            UpdateFoodThrowCurve();
                        }

                        BezierCurve bezierCurve = foodThrowing.throwCurve;
                        Vector3 arcPoint = bezierCurve.MakeCurve(t);

                        // Rotation holds the start rotation until t reaches 0.8, then blends over
                        // the last fifth. At t 0.9 the factor is (0.9 - 0.8) / 0.2 = 0.5.
                        Quaternion throwRotation = Quaternion.Lerp(foodThrowing.startRotation, targetRotation, Mathf.Max(t - 0.8f, 0f) / 0.2f);
                        this.spawnedFood.transform.position = arcPoint;
                        this.spawnedFood.transform.rotation = throwRotation;
                    }

                    // Clearing throwingFood makes this run once per hand-off, even when no curve
                    // moved the food.
                    if (t >= 1.0f)
                    {
                        foodThrowing.throwingFood = false;
                        
                        if (foodThrowing.targetTransform != null)
                        {
                            // PlayerGive food is parented at the receive offset so it follows that
                            // transform while being eaten; other types are placed at the ground
                            // offset in world space.
                            if (foodSpawnType == FoodType.PlayerGive)
                            {
                                //lock to the transform
                                spawnedFood.transform.parent = foodThrowing.targetTransform;
                                spawnedFood.transform.localPosition = animalReceiveFoodLocalOffset;
                            }
                            else
                            {
                                //position exactly on target ground point
                                this.spawnedFood.transform.position = this.animal.transform.TransformPoint(spawnOnGroundRelativeOffset);
                            }
                        }

                        //this will start the eat anim
                        PlayEatingAnimation(true);
                    }

                    // Incremented after use, so the first frame evaluates t at 0 and the emote
                    // check sees exactly zero.
                    foodThrowing.throwElapsedTime += dt;
                }
            }
        }
    }

    //Private Functions
    void StartFeeding()
    {
        spawnFood = true;
    }

    void PlayEatingSound(bool value)
    {
        if (animalAudioSource == null)
        {
            return;
        }

        // Clip and loop are set on every call, so both starting and stopping act on the looping
        // eating sound.
        animalAudioSource.clip = eatingSound;
        animalAudioSource.loop = true;
        if (value)
        {
            animalAudioSource.Play();
        }
        else
        {
            animalAudioSource.Stop();
        }
    }

    void PlayEatingAnimation(bool value)
    {
        animalAnimator.SetBool(eatingAnimationBool, value);
    }

    void PlayEatingParticles(bool value)
    {
        if (this.spawnedFood != null)
        {
            // Uses the first ParticleSystem found on the food or its children; food without one
            // shows no particles.
            ParticleSystem eatParticleSystem = spawnedFood.GetComponentInChildren<ParticleSystem>();
            if(eatParticleSystem != null)
            {
                if(value)
                {
                    eatParticleSystem.Play(true);
                }
                else
                {
                    eatParticleSystem.Stop(true);
                }
            }
        }
    }

    void GiveAnimalFood()
    {
        // Resets the shared throw state for a new hand-off: a 1.5 s duration, elapsed time zero,
        // and a start pose taken from the food's current world pose.
        FoodThrowState foodThrow = this.foodThrowing;
        foodThrow.throwingFood = true;
        foodThrow.targetPosition = this.animal.transform.TransformPoint(animalReceiveFoodLocalOffset);
        foodThrow.throwElapsedTime = 0.0f;
        foodThrow.throwTime = 1.5f;

        if (animalReceiveFoodRootTransform != null && foodSpawnType == FoodType.PlayerGive)
        {
            foodThrow.targetTransform = animalReceiveFoodRootTransform;
        }
        
        foodThrow.startPosition = spawnedFood.transform.position;
        foodThrow.startRotation = spawnedFood.transform.rotation;
        foodThrow.targetPosition = this.animal.transform.TransformPoint(spawnOnGroundRelativeOffset);
        // The final rotation is foodGameObject's own rotation, whether it is a prefab or a scene
        // object.
        foodThrow.targetRotation = this.foodGameObject.transform.rotation;

        // For the other food types no curve is built here. The food stays put while the timer
        // still runs to start the eating animation.
        if (foodSpawnType == FoodType.PlayerGive || foodSpawnType == FoodType.PlayerThrowOnGround)
        {
            Vector3 finalTargetPoint = foodThrow.targetPosition;

            // With a receive root, the arc ends at the root's offset point instead of the ground
            // offset.
            if (animalReceiveFoodRootTransform && foodSpawnType == FoodType.PlayerGive)
            {
                finalTargetPoint = animalReceiveFoodRootTransform.TransformPoint(animalReceiveFoodLocalOffset);
            }
            
            //construct food throw arc
            Vector3 arcPoint1 = Vector3.Lerp(foodThrow.startPosition, finalTargetPoint, 0.33f);
            // The inner control points sit a third and two thirds of the way along the straight
            // line, lifted 1.3 units. For example, start (0,0,0) and end (3,0,0) give (0.99,1.3,0)
            // and (1.98,1.3,0).
            Vector3 arcpoint2 = Vector3.Lerp(foodThrow.startPosition, finalTargetPoint, 0.66f);
            arcPoint1.y += 1.3f;
            arcpoint2.y += 1.3f;
            foodThrow.throwCurve = new BezierCurve(foodThrow.startPosition, arcPoint1, arcpoint2, finalTargetPoint);
        }

        // Detaches the food from the player's hand. Assigning parent keeps the world position,
        // which is where the arc begins.
        this.spawnedFood.transform.parent = null;
    }

    void UpdateFoodThrowCurve()
    {
        // Only a PlayerGive target with a receive root can move. The first control point keeps the
        // original start, so the arc still leaves from the throw point.
        if (foodSpawnType == FoodType.PlayerGive)
        {
            if (animalReceiveFoodRootTransform != null)
            {
                Vector3 finalTargetPoint = animalReceiveFoodRootTransform.TransformPoint(animalReceiveFoodLocalOffset);

                //construct food throw arc
                Vector3 arcPoint1 = Vector3.Lerp(foodThrowing.startPosition, finalTargetPoint, 0.33f);
                Vector3 arcpoint2 = Vector3.Lerp(foodThrowing.startPosition, finalTargetPoint, 0.66f);
                arcPoint1.y += 1.3f;
                arcpoint2.y += 1.3f;
                foodThrowing.throwCurve.ControlPoint2 = arcPoint1;
                foodThrowing.throwCurve.ControlPoint3 = arcpoint2;
                foodThrowing.throwCurve.ControlPoint4 = finalTargetPoint;
            }
        }
    }

    void SpawnFood()
    {
        // Any previous food is removed first, so at most one spawned food exists.
        if(spawnedFood != null)
        {
            DespawnFood();
        }

        if(foodGameObject != null && foodGameObjectIsPrefab)
        {
            this.spawnedFood = GameObject.Instantiate(foodGameObject) as GameObject;
        }
        else if(foodGameObject != null && !foodGameObjectIsPrefab)
        {
            this.spawnedFood = foodGameObject;
            spawnedFood.SetActive(true);
        }

        //set position and rotate
        SetInitialFoodPosition();
    }

    void DespawnFood()
    {
        // Prefab clones are destroyed; the non-prefab object is only deactivated so SpawnFood can
        // reuse it. Either way the reference is cleared, so a repeated call does nothing.
        if(this.spawnedFood != null && this.foodGameObjectIsPrefab)
        {
            GameObject.Destroy(spawnedFood);
            this.spawnedFood = null;
        }
        else if(this.spawnedFood != null && !this.foodGameObjectIsPrefab)
        {
            this.spawnedFood.gameObject.SetActive(false);
            this.spawnedFood = null;
        }
    }

    void SetInitialFoodPosition()
    {
        Transform parentPoint = null;
        Vector3 position = Vector3.zero;
        // Player types parent the food to a named point on the active character, SpawnOnGround
        // uses a local offset from the animal, and SpawnOnTransform parents the food to
        // spawnOnTransformRoot.
        switch (this.foodSpawnType)
        {
            case FoodType.PlayerGive:
            case FoodType.PlayerThrowOnGround:
                if (GlobalFarmManagers.instance != null && GlobalFarmManagers.instance.playerManager != null)
                {
                    //get player
                    PlayerManager.SpawnedCharacterInfo player = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
                    GameObject playerGO = player.characterObject;
                    parentPoint = Utility.FindChildRecursive(playerGO.transform, playerGiveFoodRootTransform);
                }
                break;
            case FoodType.SpawnOnGround:
                position = spawnOnGroundRelativeOffset;
                break;
            case FoodType.SpawnOnTransform:
                parentPoint = spawnOnTransformRoot;
                break;
            default:
                break;
        }

        // Parented food sits exactly on its point with identity local rotation. Otherwise the
        // position is converted from animal space; when no parent was found it stays zero, which
        // is the animal's origin.
        if (parentPoint != null)
        {
            spawnedFood.transform.parent = parentPoint;
            spawnedFood.transform.localPosition = Vector3.zero;
            spawnedFood.transform.localRotation = Quaternion.identity;
        }
        else
        {
            Vector3 spawnWorldPosition = this.animal.transform.TransformPoint(position);
            spawnedFood.transform.position = spawnWorldPosition;
        }
    }

    void FinishedEatingEvent()
    {
        // feedCount is reset on entry. The first call makes it 1 and starts a second feed; the
        // second makes it 2 and ends feeding.
        feedCount++;
        if (feedCount > 1)
        {
            PlayEatingAnimation(false);
            if (playEatingSoundEachEat)
            {
                PlayEatingSound(false);
            }
        
            this.animal.EatFood();
            this.animal.SetState("Happy");
        }
        else
        {
            PlayEatingAnimation(false);
            PlayEatingParticles(false);
            // The food may already be gone if DespawnFoodEvent ran, so it is respawned for the
            // second hand-off.
            if (spawnedFood == null)
            {
                SpawnFood();
            }
            GiveAnimalFood();
        }

        if (playEatingSoundEachEat)
        {
            PlayEatingSound(false);
        }
    }

    void DespawnFoodEvent()
    {
        if(playEatingSoundEachEat)
        {
            PlayEatingSound(false);
        }
        PlayEatingParticles(false);
        
        // During the second eat feedCount is 1, so that portion is always removed. The first
        // portion is removed only when despawnFoodEachTime is set.
        if(despawnFoodEachTime || feedCount == 1)
        {
            DespawnFood();
        }
    }

    void StartEatParticlesEvent()
    {
        if (playEatingSoundEachEat)
        {
            PlayEatingSound(true);
        }
        PlayEatingParticles(true);
    }

    void StopEatParticlesEvent()
    {
        if (playEatingSoundEachEat)
        {
            PlayEatingSound(false);
        }
        PlayEatingParticles(false);
    }

    void AttachFoodEvent()
    {
        // Parents the food at the receive offset. Local rotation is applied only when
        // animalReceiveFoodUseLocalRotation is set; otherwise the food keeps its world rotation.
        if (this.animalReceiveFoodRootTransform != null && this.spawnedFood != null)
        {
            this.spawnedFood.transform.parent = this.animalReceiveFoodRootTransform;
            this.spawnedFood.transform.localPosition = this.animalReceiveFoodLocalOffset;
            if (this.animalReceiveFoodUseLocalRotation)
            {
                this.spawnedFood.transform.localRotation = Quaternion.Euler(animalReceiveFoodLocalRotation);
            }
        }
    }

    void BeginEatingEvent()
    {
        this.animal.PlayHappyParticles(true);
    }
}
