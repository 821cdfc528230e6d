/*
 * Player state in which the character moves on the navmesh by itself. Begin turns on and sets up
 * the NavMeshAgent, and End turns it off. Each Update, when the agent has no usable path and the
 * special-behaviour timer has run out, it plays a happy emote, stays busy for two seconds, and
 * then waits another 20 seconds before it can do so again. A teleport sends the agent to a random
 * point 2 to 15 units away, and a tap sends it to the tapped ground.
 */
using UnityEngine;
using UnityEngine.AI;
using RenvoVex;

public class PlayerStateAI : PlayerState
{
        NavMeshAgent playerNavAgent;
        private float specialBehaviourTimer;
        /// <summary>
        /// Seconds added to the timer after each special behaviour; the timer starts at zero, so
        /// the first one can happen at once.
        /// </summary>
        private float specialBehaviourDelay = 20f;
        private float busyTimer;
        private bool busy;
    
        protected override void Begin()
        {
            playerNavAgent = player.GetComponent<NavMeshAgent>();
            playerNavAgent.enabled = true;
            playerNavAgent.autoBraking = true;
            playerNavAgent.autoRepath = true;
            playerNavAgent.updatePosition = true;
            RenvoVex.PlayerSettings playerSettings = player.settings;
            if (playerSettings != null) {
                playerNavAgent.speed = playerSettings.walkSpeed;
                playerNavAgent.angularSpeed = playerSettings.rotationSpeed;
                playerNavAgent.stoppingDistance = playerSettings.pathFindingStopDistance;
            }

            player.animationController.Idle();

            player.navMeshAgent.updateRotation = true;
            
            // GetAreaFromName returns an area index, so 1 << index is that area's single bit; only
            // Walkable areas are allowed.
            int layer = (1 << NavMesh.GetAreaFromName("Walkable"));
            player.navMeshAgent.areaMask = layer;
        }

        protected override void End()
        {
            playerNavAgent = player.GetComponent<NavMeshAgent>();
            playerNavAgent.enabled = false;
            playerNavAgent.updatePosition = false;
        }

        public override void OnPlayerTeleported()
        {
            DecideNewPath();
        }

        public override void Update(float dt)
        {
            // Arrival counts only while a path exists. needsNewPath also covers an invalid, stale
            // or missing path, but never while a path is still being computed.
            bool hasPathEnded = (playerNavAgent.remainingDistance <= playerNavAgent.stoppingDistance && playerNavAgent.hasPath);
            bool pathFailed = (playerNavAgent.pathStatus == NavMeshPathStatus.PathInvalid);
            bool needsNewPath = (pathFailed || hasPathEnded || !playerNavAgent.hasPath || playerNavAgent.isPathStale) && !playerNavAgent.pathPending;
            
            if (busy)
            {
                busyTimer -= dt;
                if (busyTimer <= 0)
                {
                    busy = false;
                    busyTimer = 0;
                }
            }
            
            if (!busy)
            {
                bool timerElapsed = false;
                // The timer counts down only while not busy, so the two-second emote does not use
                // up the delay. Example: 0.01 - 0.016 = -0.006, then +20 gives 19.994.
                if (specialBehaviourTimer > 0)
                    specialBehaviourTimer -= dt;
                if (specialBehaviourTimer <= 0)
                    timerElapsed = true;
            
                if (needsNewPath && timerElapsed)
                {
                    SpecialBehaviour();
                    specialBehaviourTimer += specialBehaviourDelay;
                }
                
                float currentSpeed = playerNavAgent.velocity.magnitude;
                // Speeds above 0.2 play the run animation; anything slower plays idle.
                if (currentSpeed > 0.2f)
                {
                    player.animationController.Run();
                }
                else
                {
                    player.animationController.Idle();
                }
            }
            
            // Runs every frame, even while busy with an emote.
            SnapPlayerToGround(true);
        }

        private void SpecialBehaviour()
        {
            Debug.Log("Did special behaviour");

            player.animationController.PerformEmote(EmoteIDs.Happy);
            busy = true;
            busyTimer = 2f;
        }

        private void DecideNewPath()
        {
            Vector3 newDestination = Vector3.zero;
            newDestination = GetRandomDestination();
            playerNavAgent.SetDestination(newDestination);
        }

        private Vector3 GetRandomDestination()
        {
            Vector3 playerCurrentPosition = player.transform.position;
            Vector2 directionVector = Random.insideUnitCircle;
            // Normalizing turns a point inside the unit circle into a unit direction; x and y are
            // then used as the ground-plane x and z.
            directionVector = directionVector.normalized;
            float randomDistance = Random.Range(2f, 15f);
            Vector3 destination = playerCurrentPosition + new Vector3(directionVector.x, 0, directionVector.y) * randomDistance;
            return destination;
        }

        public override void ProcessInput(RenvoVex.TouchInfo touch)
        {
            if (touch.down)
            {
                Vector3 touchPosition = touch.position;
                var farmCamera = GlobalFarmManagers.instance.farmCamera;
                // Raycasts up to 100 units through the tapped pixel against the movement mask; a
                // miss leaves the current destination unchanged.
                Ray ray = farmCamera.camera.ScreenPointToRay(touchPosition);
                LayerMask movementMask = player.settings.MovementMask;
                RaycastHit hit;
                if (Physics.Raycast(ray, out hit, 100.0f, movementMask))
                {
                    playerNavAgent.SetDestination(hit.point);
                }
            }
            // The base handling runs for every touch, whether or not it set a destination.
            base.ProcessInput(touch);
        }
}
