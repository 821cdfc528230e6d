/*
 * Player state for walking in after spawning. Begin sets up the NavMeshAgent, lets it use both the
 * SpawnRoomLayer and Walkable areas, and sends it to the destination given to the constructor.
 * Once the agent has arrived, or has no path, or an invalid or stale one, and no path is being
 * computed, Update asks the player to switch from this state type to FarmPlayerFree.
 */
using UnityEngine;
using UnityEngine.AI;
using RenvoVex;

public class PlayerStateSpawning : PlayerState
{
        NavMeshAgent playerNavAgent;
        private Vector3 destination = Vector3.zero;

        public PlayerStateSpawning(Vector3 destination)
        {
            this.destination = destination;
        }

        protected override void Begin()
        {
            playerNavAgent = player.GetComponent<NavMeshAgent>();
            playerNavAgent.enabled = true;
            playerNavAgent.autoBraking = true;
            playerNavAgent.autoRepath = true;
            RenvoVex.PlayerSettings playerSettings = player.settings;
            if (playerSettings != null) {
                playerNavAgent.speed = playerSettings.walkSpeed;
                playerNavAgent.angularSpeed = playerSettings.rotationSpeed;
                playerNavAgent.stoppingDistance = playerSettings.pathFindingStopDistance;
            }
        
            player.animationController.Idle();
        
            playerNavAgent.updateRotation = true;
            playerNavAgent.updatePosition = true;

            // One bit per navmesh area index, joined with OR. Example: indices 3 and 0 give 8 | 1
            // = 9.
            int spawnArea = (1 << NavMesh.GetAreaFromName("SpawnRoomLayer") | 1 << NavMesh.GetAreaFromName("Walkable"));
            player.navMeshAgent.areaMask = spawnArea;
            
            playerNavAgent.SetDestination(destination);
        }

        protected override void End()
        {
        }

        public override void Update(float dt)
        {
            bool hasPathEnded = (playerNavAgent.remainingDistance <= playerNavAgent.stoppingDistance && playerNavAgent.hasPath);
            bool pathFailed = (playerNavAgent.pathStatus == NavMeshPathStatus.PathInvalid);
            bool needsNewPath = (pathFailed || hasPathEnded || !playerNavAgent.hasPath || playerNavAgent.isPathStale) && !playerNavAgent.pathPending;

            // The pathPending check stops this from firing while the path to the spawn destination
            // is still being computed.
            if (needsNewPath)
            {
                player.Transition<PlayerStateSpawning>(new FarmPlayerFree());
            }

            // The animation is still set in the frame that asks for the transition; idle below 0.2
            // speed, run above it.
            float currentSpeed = playerNavAgent.velocity.magnitude;
            if (currentSpeed > 0.2f)
            {
                player.animationController.Run();
            }
            else
            {
                player.animationController.Idle();
            }
        }
}
