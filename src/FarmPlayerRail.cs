/*
 * Moves the player along a Track spline at the player's walk speed, starting from either end,
 * optionally in a sliding pose and optionally driving the camera along a paired camera track. Each
 * Update advances the spline parameter in small steps until the world-space step covers speed
 * times dt, then places the player there. It then either syncs the camera's track position or
 * overrides the camera to look along the movement. The state never leaves on its own; IsPathDone
 * reports when the far end in the current direction has been reached.
 */
using System;
using UnityEngine;
using RenvoVex;

public class FarmPlayerRail : PlayerState
{
	public enum CharacterAnimationMode
	{
		WALKING,
		SLIDING
	}

	float stepSize = 0.01f;
	float playerMovementSpeed = 1.5f;

	float currentPosition;
	Track currentPath;
	Track cameraPath;

	CharacterAnimationMode animationMode = CharacterAnimationMode.WALKING;

	Vector3 currentVelocity = Vector3.zero;
	Vector3 playerPosition = Vector3.zero;
	Vector3 lastPlayerPosition = Vector3.zero;

	bool forwardDirection = true;

	public FarmPlayerRail(Track movementPath, bool moveForward, CharacterAnimationMode animationMode = CharacterAnimationMode.WALKING, Track cameraPath = null)
	{
		currentPath = movementPath;
		this.cameraPath = cameraPath;

		forwardDirection = moveForward;
		if (moveForward)
			currentPosition = 0f;
		else
			currentPosition = currentPath.splinePathLength;

		this.animationMode = animationMode;
	}

	public bool IsPathDone
	{
		get
		{
			if (forwardDirection)
				return (currentPosition >= currentPath.splinePathLength);
			else
				return (currentPosition <= 0);
		}
	}

	public float CurrentS
	{
		get
		{
			return currentPosition;
		}
	}

	public bool MoveForward
	{
		get
		{
			return forwardDirection;
		}
		set
		{
			forwardDirection = value;
		}
	}

	protected override void Begin()
	{
		player.navMeshAgent.enabled = false;
		player.navMeshAgent.updateRotation = false;
		player.navMeshAgent.updatePosition = false;

		if (currentPath != null)
		{
			playerMovementSpeed = player.settings.walkSpeed;
		}

		if (cameraPath != null)
		{
			GameSettings.CameraSetting = GameSettings.CameraMode.TRACK;

			FarmCamera camera = GlobalFarmManagers.instance.farmCamera;
			camera.currentTrack = cameraPath;
			camera.currentTrackPosition = currentPosition;
			camera.ResetSmoothingParameters();
		}

		if (animationMode == CharacterAnimationMode.SLIDING)
		{
			player.animationController.Slide(true);
		}

		Vector3 startPos = currentPath.GetWorldPositionAtIndex(currentPosition);
		player.transform.position = startPos;
		playerPosition = startPos;

		SnapPlayerToGround(false);
	}

	protected override void End()
	{
		if (animationMode == CharacterAnimationMode.SLIDING)
		{
			player.animationController.StopSlide();

			FarmPlayer farmPlayer = player as FarmPlayer;
			if (farmPlayer != null)
			{
				if (farmPlayer.SlidingParticles != null)
					farmPlayer.SlidingParticles.Stop(true);

				if (farmPlayer.avatar.current.GetComponent<AudioSource>() != null &&
					farmPlayer.avatar.current.GetComponent<AudioSource>().clip == farmPlayer.SlidingSound)
					farmPlayer.avatar.current.GetComponent<AudioSource>().Stop();
			}
		}
	}

	public override void Update(float dt)
	{
		Vector3 movementVector = Vector3.zero;

		// Move the player...
		int loopCount = 0;
		int loopLimit = 500;
		// The parameter moves by 0.01*dt per step until the straight-line distance from the last
		// position reaches playerMovementSpeed*dt, for example 0.03 units at 1.5 units/s and dt
		// 0.02. The 500-step cap ends the loop where stepping fails to add distance.
		while (movementVector.magnitude < playerMovementSpeed * dt)
		{
			currentPosition += stepSize * (forwardDirection ? dt : -dt);
			currentPosition = currentPath.WrapS(currentPosition);

			Vector3 currentPos = currentPath.GetWorldPositionAtIndex(currentPosition);
			movementVector = currentPos - playerPosition;

			loopCount++;
			if (loopCount >= loopLimit)
				break;
		}
		// movementVector is measured from the previous playerPosition, so adding it lands exactly
		// on the last sampled spline point.
		playerPosition += movementVector;
		player.transform.position = playerPosition;

		// Update the movement and camera tracks
		FarmCamera farmCamera = GlobalFarmManagers.instance.farmCamera;
		if (farmCamera != null)
		{
			if (cameraPath != null)
			{
				farmCamera.currentTrackPosition = currentPosition;
			}
			else
			{
				// Move the camera based on the player's moement
				Vector3 firstPersonCamForward = movementVector.normalized;
				Vector3 flatCamForward = firstPersonCamForward;
				flatCamForward.y = 0.0f;
				flatCamForward.Normalize();
				Vector3 firstPersonCamRight = Vector3.Cross(flatCamForward, Vector3.up);
				farmCamera.SetOverride(playerPosition, -firstPersonCamRight, flatCamForward, true);
			}
		}

		SnapPlayerToGround(false);

		// Calculate the player's current velocity
		Vector3 lastMovementVector = player.transform.position - lastPlayerPosition;
		if (lastMovementVector.magnitude > 0)
			UpdateRotation(Quaternion.LookRotation(lastMovementVector.normalized));
		lastPlayerPosition = player.transform.position;

		// Update the animation based on the player's current position
		currentVelocity = movementVector / dt;
		UpdateAnimation();
	}

	private void UpdateAnimation()
	{
		if (player.animationController == null)
			return;

		// Sliding mode leaves the slide animation started in Begin untouched. Walking mode
		// switches between idle and run at a horizontal speed of 0.01.
		if (animationMode == CharacterAnimationMode.WALKING)
		{
			Vector3 localCurrentVelocity = currentVelocity;
			localCurrentVelocity.y = 0.0f;
			if (localCurrentVelocity.magnitude <= 0.01)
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
