/*
 * Walks the player to a point with the Unity NavMeshAgent, then hands control to a given next
 * state, or else to an idle state that does not turn, and runs an optional callback. Begin enables
 * and configures the agent from the player settings and sets the destination. Update polls the
 * agent each frame to decide when the walk is over and drives the walk or run animation from the
 * agent's velocity. End disables the agent again.
 */
using System;
using UnityEngine;
using UnityEngine.AI;
using RenvoVex;

public class FarmPlayerPathFind : PlayerState
{
	Vector3 destination = Vector3.zero;

	bool onlyRunning;
	PlayerState nextState;
	Action callback;

	NavMeshAgent playerNavAgent;

	public FarmPlayerPathFind(Vector3 destination, bool onlyRunning)
	{
		this.destination = destination;
		this.onlyRunning = onlyRunning;
		this.nextState = null;
		callback = null;
	}

	public FarmPlayerPathFind(Vector3 destination, PlayerState nextState, bool onlyRunning)
	{
		this.destination = destination;
		this.onlyRunning = onlyRunning;
		this.nextState = nextState;
		callback = null;
	}

	public FarmPlayerPathFind(Vector3 destination, Action callback, bool onlyRunning)
	{
		this.destination = destination;
		this.onlyRunning = onlyRunning;
		nextState = null;
		this.callback = callback;
	}

	protected override void Begin()
	{
		playerNavAgent = player.GetComponent<NavMeshAgent>();
		playerNavAgent.enabled = true;
		playerNavAgent.autoBraking = true;
		playerNavAgent.autoRepath = true;

		PlayerSettings playerSettings = player.settings;
		if (playerSettings != null)
		{
			playerNavAgent.speed = playerSettings.walkSpeed;
			playerNavAgent.angularSpeed = playerSettings.rotationSpeed;
			playerNavAgent.stoppingDistance = playerSettings.pathFindingStopDistance;
		}

		player.animationController.Idle();
		playerNavAgent.updateRotation = true;
		playerNavAgent.updatePosition = true;

		// Use the spawn room nav mesh layer, since it's guranteed to be connected to the whole navmesh
		int areaMask = (1 << NavMesh.GetAreaFromName("SpawnRoomLayer")) | (1 << NavMesh.GetAreaFromName("Walkable"));
		player.navMeshAgent.areaMask = areaMask;

		playerNavAgent.SetDestination(destination);

		SnapPlayerToGround(false);
	}

	protected override void End()
	{
		playerNavAgent.updatePosition = false;
		playerNavAgent.updateRotation = false;
		playerNavAgent.enabled = false;

		SnapPlayerToGround(false);
	}

	public override void Update(float dt)
	{
		bool reachedDest = (playerNavAgent.remainingDistance <= playerNavAgent.stoppingDistance) && playerNavAgent.hasPath;
		bool pathInvalid = playerNavAgent.pathStatus == NavMeshPathStatus.PathInvalid;
		// The walk counts as finished when the path is invalid, reached, absent or stale, but
		// never while a path is still pending. hasPath is false during that wait, so without the
		// pending check the state would end on its first frame.
		bool finished = (pathInvalid || reachedDest || (!playerNavAgent.hasPath) || playerNavAgent.isPathStale) && (!playerNavAgent.pathPending);
		if (finished)
		{
			if (nextState != null)
				player.Transition<FarmPlayerPathFind>(nextState);
			else
				player.Transition<FarmPlayerPathFind>(new FarmPlayerIdle((Transform)null));
			if (callback != null)
				callback();
		}

		Vector3 velocity = playerNavAgent.velocity;
		float speed = velocity.magnitude;
		if (onlyRunning)
		{
			player.animationController.Run();
			player.animationController.UpdateAnimScaleBySpeed(speed);
		}
		else
		{
			player.animationController.Moving(speed, dt);
		}

		if (!stopped)
			SnapPlayerToGround(true);
	}
}
