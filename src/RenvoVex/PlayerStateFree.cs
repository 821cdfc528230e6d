/*
 * Default player state, in which the player moves by joystick or by tapping the ground. A tap
 * raycasts into the scene, gives the hit point to the NavMeshAgent, and shows a movement marker
 * turned to match the surface. Joystick input cancels any such path and moves the agent directly
 * along a direction relative to the camera, held to about walkSpeed. Update picks one of the two
 * modes each frame, turns the player toward where it is going, and switches between run and idle
 * by speed.
 */
using UnityEngine;
using UnityEngine.AI;

namespace RenvoVex
{
    public class PlayerStateFree : PlayerState
    {
        private const float MaxHoldAutoWalk = 0.25f;
        private const float AutoWalkTime = 1.0f;

        private Vector3 currentVelocity = Vector3.zero;
        private Vector3 inputMoveDirection;
        /// <summary>
        /// True while the player follows a tap path; set to false when that path ends or fails, or
        /// when the joystick takes over.
        /// </summary>
        private bool pathfindingMovement;
        private float touchTime;
        
        protected override void Begin()
        {
            if (player.animationController != null)
            {
                player.animationController.Idle();
            }

            if (player.navMeshAgent != null)
            {
                // The states before this one (AI, idle, rail, trail) leave the agent disabled.
                player.navMeshAgent.enabled = true;
                // The agent does not rotate the player; Update turns it through UpdateRotation
                // instead.
                player.navMeshAgent.updateRotation = false;
                player.navMeshAgent.updatePosition = true;
                int layer = (1 << NavMesh.GetAreaFromName("Walkable"));
                player.navMeshAgent.areaMask = layer;
            }
        }

        protected override void End()
        {
        }

        public override void OnPlayerTeleported()
        {
            inputMoveDirection = Vector3.zero;
        }

        public override void ProcessInput(RenvoVex.TouchInfo touch)
        {
            if (touch.down)
            {
                // While interacting, taps set no destination, though touchTime still counts up.
                if (!interacting)
                {
                    LayerMask movementMask = player.settings.MovementMask;
                    Ray ray = UnityEngine.Camera.main.ScreenPointToRay(touch.position);
                    RaycastHit hit;
                    if(UnityEngine.Physics.Raycast(ray, out hit, 100.0f, movementMask))
                    {
                        Vector3 destination = hit.point;
                    
                        player.navMeshAgent.SetDestination(destination);
                        pathfindingMovement = true;

                        if (player.MovementMarker != null)
                        {
                            player.MovementMarker.SetActive(true);
                            // The marker sits on the agent's destination, which the agent places
                            // on the navmesh and which can lie away from the raw hit point.
                            player.MovementMarker.transform.position = player.navMeshAgent.destination;
                            Vector3 normal = hit.normal;
                            // If that point is 0.3 units or more from the hit, a 2-unit ray cast
                            // down from 1 unit above the destination finds the surface normal
                            // there; otherwise the tapped surface's normal is used.
                            if (Vector3.Distance(hit.point, player.navMeshAgent.destination) >= 0.3f)
                            {
                                ray = new Ray(player.navMeshAgent.destination + Vector3.up, Vector3.down);
                                if (Physics.Raycast(ray, out hit, 2.0f, movementMask))
                                {
                                    normal = hit.normal;
                                }
                            }
                            player.MovementMarker.transform.up = normal;
                        }
                    }
                }
                touchTime += UnityEngine.Time.deltaTime;
            }
            else
            {
                touchTime = 0.0f;
            }
        }
        /// <summary>
        /// When the setting is on, a direction pointing mostly back toward the camera (dot with the
        /// flat camera forward below -0.4) is replaced by camera forward projected onto the plane
        /// at right angles to that direction, normalized. Example: a direction straight at the
        /// camera gives dot -1, a zero projection, and so no movement.
        /// </summary>
        private Vector3 LimitMovementDirectionByCamera(Vector3 movementDirection, UnityEngine.Camera camera)
        {
            if (!GameSettings.LimitPlayerMovement)
            {
                return movementDirection;
            }
            
            Vector3 camFwd = camera.transform.forward;
            camFwd.y = 0.0f;
            camFwd.Normalize();
            
            float projection = Vector3.Dot(movementDirection, camFwd);
            if (projection < -0.4f)
            {
                Vector3 right = Vector3.ProjectOnPlane(camFwd, movementDirection);
                right.Normalize();
                movementDirection = right;
            }
            
            
            return movementDirection;
        }

        public override void Update(float dt)
        {
            Vector3 moveVelocity = Vector3.zero;
            PlayerOwner player = this.player as PlayerOwner;

            if (player.JoystickActive)
            {
                interacting = false;

                var camForward = UnityEngine.Camera.main.transform.forward;
                var fwdFlat = new Vector3(camForward.x, 0.0f, camForward.z).normalized;

                var camRight = UnityEngine.Camera.main.transform.right;
                var rightFlat =  new Vector3(camRight.x, 0.0f, camRight.z).normalized;

                // Both joystick axes are negated before they scale the flat camera right and
                // forward axes.
                rightFlat = rightFlat * -player.JoystickInput.x;
                fwdFlat = fwdFlat * -player.JoystickInput.z;
                
                Vector3 movementDirection = fwdFlat + rightFlat;
                
                movementDirection = movementDirection.normalized;
                movementDirection = LimitMovementDirectionByCamera(movementDirection, UnityEngine.Camera.main);
                
                inputMoveDirection = movementDirection;
                // Clearing the path stops the agent steering on its own while the joystick moves
                // it directly.
                player.navMeshAgent.ResetPath();
                pathfindingMovement = false;
            }
            else
            {
                inputMoveDirection = Vector3.zero;
            }

            Vector3 outputDir = Vector3.zero;
            currentVelocity = Vector3.zero;
            if (pathfindingMovement)
            {
                // Unlike the AI state, this does not check hasPath, so a missing path counts as
                // having ended.
                bool hasPathEnded = (player.navMeshAgent.remainingDistance <= player.navMeshAgent.stoppingDistance);
                bool pathFailed = (player.navMeshAgent.pathStatus == NavMeshPathStatus.PathInvalid);

                bool needsNewPath = (pathFailed || hasPathEnded || !player.navMeshAgent.hasPath || player.navMeshAgent.isPathStale) && !player.navMeshAgent.pathPending;
                if(needsNewPath)
                {
                    // An ended or failed path stops tap movement; a stale or lost path is asked
                    // for again with the same destination.
                    if (pathFailed || hasPathEnded)
                    {
                        pathfindingMovement = false;
                    }
                    else 
                    {
                        player.navMeshAgent.SetDestination(player.navMeshAgent.destination);
                    }
                }
                outputDir = player.navMeshAgent.velocity.normalized;
                currentVelocity = player.navMeshAgent.velocity;
            }
            else if(inputMoveDirection != Vector3.zero)
            {
                if(!interacting)
                {
                    moveVelocity += (inputMoveDirection * player.settings.walkSpeed);
                    // The agent's own velocity is added so that the speed check covers any
                    // leftover motion from the agent.
                    Vector3 testVelocity = moveVelocity + player.navMeshAgent.velocity;

                    float curMagnitude = testVelocity.magnitude;

                    float clampAllowance = 0.02f;
                    
                    // If the combined speed goes over walkSpeed by more than 0.02, it is scaled
                    // down to walkSpeed minus that excess. Example: walkSpeed 4 and combined 4.5
                    // give an excess of 0.5, so a length of 3.5.
                    if((curMagnitude - player.settings.walkSpeed) > clampAllowance)
                    {
                        float amount = curMagnitude - player.settings.walkSpeed;
                        testVelocity = testVelocity.normalized * (player.settings.walkSpeed - amount);
                        moveVelocity = testVelocity;
                    }

                    // Move shifts the agent by this frame's distance and keeps it on the navmesh.
                    player.navMeshAgent.Move(moveVelocity * dt);

                    outputDir = moveVelocity.normalized;
                }

                currentVelocity = moveVelocity;
            }
            
            // LookRotation needs a non-zero direction, so the player keeps its facing when
            // standing still.
            if (outputDir.sqrMagnitude > 0)
            {
                var lookRotation = Quaternion.LookRotation(outputDir);
                UpdateRotation(lookRotation);
            }
            
            if(player.MovementMarker != null)
            {
                // The marker stays visible only while a tap path is being followed.
                player.MovementMarker.SetActive(pathfindingMovement);
            }
            
            UpdateAnimation();
        }
        
        private void UpdateAnimation()
        {
            if (player.animationController == null)
            {
                return;
            }

            Vector3 flatVelocity = currentVelocity;
            flatVelocity.y = 0;
            // Idle below 10% of walkSpeed, measured on the ground plane only; with walkSpeed 4,
            // anything under 0.4 counts as idle.
            if (flatVelocity.magnitude <= player.settings.walkSpeed * 0.1f)
            {
                player.animationController.Idle();
            }
            else
            {
                player.animationController.Run();
            }
        }
    }
}
