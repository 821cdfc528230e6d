/*
 * Moves the player along a WalkTrail, an ordered array of entries that each pair a movement spline
 * with a camera spline, and stops at a point picked by a screen tap. The tap is raycast,
 * MoveTowards finds the nearest track, parameter and travel direction, and SetStopAt stores the
 * stop. Update then accelerates or brakes toward the stop, steps along the spline, crosses into
 * neighbouring tracks through MoveToNext and UpdateTracks, and sets hasStopped once the stop is
 * reached. While stopped, the player idles, faces a random nearby interest point or the camera
 * every six to ten seconds, and plays a weighted random emote. currentIndex may equal the track
 * count, which means the end of the last track.
 */
using System;
using UnityEngine;
using RenvoVex;

public class FarmPlayerWalkTrail : PlayerState
{
	public const float PlayerRotationSpeed = 280;

	private const float MinRotationTime = 6.0f;
	private const float MaxRotationTime = 10.0f;
	private const float InterestRange = 10.0f;
	private const float LookAtCameraChance = 0.15f;

	float stepSize = 0.01f;
	float playerMinSpeed = 0.2f;
	float playerAcceleration = 1.5f;
	float playerMovementSpeed = 1.5f;

	float currentPosition;
	float currentSpeed;
	WalkTrail walkTrail;
	Track currentPath;
	Track cameraPath;
	int currentIndex;

	/// <summary>
	/// -1 means no stop point is set. stopAtS is a spline parameter on track stopAtIndex, and
	/// stopAtPos is its world position, used for the braking distance.
	/// </summary>
	int stopAtIndex = -1;
	float stopAtS;
	Vector3 stopAtPos = Vector3.zero;

	Vector3 currentVelocity = Vector3.zero;
	Vector3 playerPosition = Vector3.zero;
	Vector3 lastPlayerPosition = Vector3.zero;

	bool forwardDirection = true;

	Transform rotateTowards;
	float rotationTimer;

	/// <summary>
	/// Starts true, so the player stands idle until a stop point is set.
	/// </summary>
	bool hasStopped = true;

	public FarmPlayerWalkTrail(WalkTrail walkTrail, int startIndex, float startS)
	{
		this.walkTrail = walkTrail;
		currentIndex = startIndex;
		forwardDirection = true;
		currentPosition = startS;
		hasStopped = true;

		UpdateTracks();
	}

	public bool IsPathDone
	{
		get
		{
			return currentPath == null || hasStopped || (forwardDirection ? (currentPosition >= currentPath.splinePathLength) : (currentPosition <= 0));
		}
	}

	public int CurrentIndex
	{
		get
		{
			return currentIndex;
		}
	}

	public float CurrentS
	{
		get
		{
			return currentPosition;
		}
	}

	public float CurrentT
	{
		get
		{
			// Normalised progress from 0 to 1 in the direction of travel: with a path length of 20
			// and S at 5, forward gives 0.25 and backward gives 0.75.
			return (forwardDirection) ?
				Mathf.Clamp01(currentPosition / currentPath.splinePathLength) :
				1f - Mathf.Clamp01(currentPosition / currentPath.splinePathLength);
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
			playerAcceleration = player.settings.acceleration;
			playerMovementSpeed = player.settings.walkSpeed;
		}

		if (walkTrail.useCameraTracks)
		{
			if (cameraPath != null)
			{
				GameSettings.CameraSetting = GameSettings.CameraMode.TRACK;

				FarmCamera camera = GlobalFarmManagers.instance.farmCamera;
				camera.currentTrack = cameraPath;
				camera.currentTrackPosition = currentPosition;
				camera.ResetSmoothingParameters();
			}
		}

		Vector3 startPos = currentPath.GetWorldPositionAtIndex(currentPosition);
		player.transform.position = startPos;
		playerPosition = startPos;

		SnapPlayerToGround(false);

		FarmGUIController.instance.PartyIslandHud.NavigationEnabled = true;
	}

	protected override void End()
	{
		player.animationController.animationScale = 1.0f;

		FarmGUIController.instance.PartyIslandHud.NavigationEnabled = false;
	}

	private void UpdateTracks()
	{
		// An index equal to the track count keeps the final track but pins S to its end and stops
		// there, which is how walking forward off the trail ends. A negative index, or one beyond
		// the count, leaves everything unchanged.
		if (currentIndex >= 0 && currentIndex < walkTrail.tracks.Length)
		{
			currentPath = walkTrail.tracks[currentIndex].moveTrack;
			cameraPath = walkTrail.tracks[currentIndex].cameraTrack;

			if (walkTrail.useCameraTracks)
			{
				FarmCamera farmCamera = GlobalFarmManagers.instance.farmCamera;
				farmCamera.currentTrack = cameraPath;
				farmCamera.currentTrackPosition = currentPosition;
			}
		}
		else if (currentIndex == walkTrail.tracks.Length)
		{
			currentPath = walkTrail.tracks[currentIndex - 1].moveTrack;
			cameraPath = walkTrail.tracks[currentIndex - 1].cameraTrack;
			currentPosition = currentPath.splinePathLength;
			hasStopped = true;

			if (walkTrail.useCameraTracks)
			{
				FarmCamera farmCamera = GlobalFarmManagers.instance.farmCamera;
				farmCamera.currentTrack = cameraPath;
				farmCamera.currentTrackPosition = currentPosition;
			}
		}
	}

	private void UpdateRotationTarget()
	{
		rotateTowards = null;
		// With probability 0.85 an interest point is tried. In the remaining 15 percent of cases,
		// or when filtering leaves no PartyInterest object within 10 units, the player faces the
		// camera instead.
		if (UnityEngine.Random.value >= LookAtCameraChance)
		{
			Camera camera = GlobalFarmManagers.instance.farmCamera.camera;
			GameObject[] interestPoints = GameObject.FindGameObjectsWithTag("PartyInterest");
			interestPoints = interestPoints.GetWithinRangeAndView(camera, player.transform.position, InterestRange);
			if (interestPoints.Length > 0)
			{
				GameObject chosenPoint = Utility.Random<GameObject>(interestPoints);
				if (chosenPoint != null)
				{
					rotateTowards = chosenPoint.transform;
				}
			}
		}

		if (rotateTowards == null)
		{
			rotateTowards = GlobalFarmManagers.instance.farmCamera.transform;
		}

		PlayRandomIdleEmote();
	}

	private void PlayRandomIdleEmote()
	{
		if (walkTrail.idleEmotes.Length > 0)
		{
			// Weighted pick: each chance is divided by the total, and the running sum is compared
			// with a uniform roll. For example, chances 1 and 3 give thresholds 0.25 and 1.0, so a
			// roll of 0.4 picks the second. If no threshold is met, as when all chances are zero
			// or rounding leaves the last sum just under the roll, SayingHi is used.
			float totalEmoteWeights = 0f;
			for (int i = 0; i < walkTrail.idleEmotes.Length; i++)
			{
				totalEmoteWeights += walkTrail.idleEmotes[i].emoteChance;
			}
			float randVal = UnityEngine.Random.value;
			float currentWeight = 0f;
			EmoteIDs chosenID = EmoteIDs.Undefined;
			for (int i = 0; i < walkTrail.idleEmotes.Length; i++)
			{
				currentWeight += walkTrail.idleEmotes[i].emoteChance / totalEmoteWeights;
				if (randVal <= currentWeight)
				{
					chosenID = walkTrail.idleEmotes[i].emoteID;
					break;
				}
			}

			if (chosenID == EmoteIDs.Undefined)
				chosenID = EmoteIDs.SayingHi;

			player.animationController.PerformEmote(chosenID);
		}
	}

	public void MoveTowards(Vector3 position)
	{
		int index;
		float t;
		Vector3 hitPosition;
		walkTrail.GetClosest(position, out index, out t, out hitPosition);
		// The player walks forward if the target is on a later track, or on the same track at a
		// larger parameter than the current S.
		this.forwardDirection = (index > currentIndex || (index == currentIndex && t > currentPosition));

		SetStopAt(index, t);
	}

	public void SetStopAt(int index, float trackS)
	{
		stopAtIndex = index;
		stopAtS = trackS;
		hasStopped = false;
		rotateTowards = null;

		// A player parked at the one-past-end index is moved back onto the last track at its end,
		// so stepping has a real spline to work on.
		if (currentIndex >= walkTrail.tracks.Length)
		{
			currentIndex = walkTrail.tracks.Length - 1;
			UpdateTracks();
			currentPosition = currentPath.splinePathLength;
		}

		UpdateStopAtPos();
	}

	public void RemoveStopAt()
	{
		stopAtIndex = -1;
		stopAtS = 0;
		hasStopped = false;
		rotateTowards = null;
	}

	private void UpdateStopAtPos()
	{
		// With no stop point set, the braking target is the trail's far end in the current
		// direction.
		if (stopAtIndex != -1 && stopAtIndex < walkTrail.tracks.Length)
		{
			WalkTrail.TrackEntry track = walkTrail.tracks[stopAtIndex];
			stopAtPos = track.moveTrack.GetWorldPositionAtIndex(stopAtS);
		}
		else
		{
			int trackIndex = forwardDirection ? (walkTrail.tracks.Length - 1) : 0;
			WalkTrail.TrackEntry track = walkTrail.tracks[trackIndex];
			float trackS = forwardDirection ? track.moveTrack.splinePathLength : 0;
			stopAtPos = track.moveTrack.GetWorldPositionAtIndex(trackS);
		}
	}

	void MoveToNext()
	{
		// Forward movement may raise currentIndex to the track count, which UpdateTracks treats as
		// the end of the trail. Backward movement stops at track 0 and starts the new track from
		// its end.
		if (forwardDirection)
		{
			if (currentIndex < walkTrail.tracks.Length)
			{
				currentIndex++;
				currentPosition = 0;
				UpdateTracks();
			}
		}
		else
		{
			if (currentIndex > 0)
			{
				currentIndex--;
				UpdateTracks();
				if (currentPath != null)
					currentPosition = currentPath.splinePathLength;
				else
					currentPosition = 0;
			}
		}
	}

	public override void Update(float dt)
	{
		// When stopped or without a track, the player stands and picks a new thing to face every 6
		// to 10 seconds. A target more than 10 units away still gets this frame's turn but is then
		// dropped, so the next frame picks another.
		if (currentPath == null || hasStopped)
		{
			currentVelocity = Vector3.zero;
			UpdateAnimation();

			rotationTimer -= dt;
			if (rotateTowards == null || rotationTimer <= 0f)
			{
				UpdateRotationTarget();
				rotationTimer = UnityEngine.Random.Range(MinRotationTime, MaxRotationTime);
			}

			if (rotateTowards != null)
			{
				Vector3 dir = rotateTowards.position - player.transform.position;
				if (dir.sqrMagnitude > (InterestRange * InterestRange))
				    rotateTowards = null;

				dir.y = 0.0f;
				UpdateRotation(Quaternion.LookRotation(dir));
			}

			return;
		}

		Vector3 movementVector = Vector3.zero;

		// Adjust the player's movement speed
		if (!IsPathDone)
		{
			// Braking rule: compare the time to reach the stop at current speed with the time to
			// brake to zero. For example, 3 units away at 1.5 u/s takes 2 s while braking needs 1
			// s, so the player keeps accelerating. From speed 0, any remaining distance gives an
			// infinite reach time, so movement starts. Speed never drops below 0.2, so the stop is
			// still reached.
			float distance = (playerPosition - stopAtPos).magnitude;
			float expectedBrakeTime = distance / currentSpeed;
			float brakeTimeNeeded = currentSpeed / playerAcceleration;
			if (expectedBrakeTime > brakeTimeNeeded)
			{
				currentSpeed += playerAcceleration * dt;
				if (currentSpeed > playerMovementSpeed)
					currentSpeed = playerMovementSpeed;
			}
			else
			{
				currentSpeed -= playerAcceleration * dt;
				if (currentSpeed < playerMinSpeed)
					currentSpeed = playerMinSpeed;
			}
		}
		else
		{
			currentSpeed = 0.0f;
		}

		// Move the player...
		Vector3 startPlayerPosition = playerPosition;
		float projectedDist = currentSpeed * dt;

		// Square it to avoid using the slow sqrMagnitude call
		projectedDist *= projectedDist;

		int loopCount = 0;
		int loopLimit = 500;
		// The parameter moves by 0.01*dt per step until this frame's squared displacement reaches
		// the squared speed*dt, at most 500 times. After each step the stop point is checked;
		// reaching or passing stopAtS on the stop's track, or already being on a track beyond it
		// in the travel direction, sets hasStopped and ends the loop.
		while (movementVector.sqrMagnitude < projectedDist && loopCount < loopLimit)
		{
			currentPosition += stepSize * (forwardDirection ? dt : -dt);
			currentPosition = currentPath.WrapS(currentPosition);

			Vector3 currentPos = currentPath.GetWorldPositionAtIndex(currentPosition);
			movementVector = currentPos - startPlayerPosition;

			loopCount++;

			if (stopAtIndex != -1)
			{
				if (forwardDirection)
				{
					if (stopAtIndex < currentIndex || (stopAtIndex == currentIndex && currentPosition >= stopAtS))
					{
						hasStopped = true;
						break;
					}
				}
				else
				{
					if (stopAtIndex > currentIndex || (stopAtIndex == currentIndex && currentPosition <= stopAtS))
					{
						hasStopped = true;
						break;
					}
				}
			}
		}
		playerPosition += movementVector;
		player.transform.position = playerPosition;

		// Update the movement and camera tracks
		if (walkTrail.useCameraTracks)
		{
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
		}

		// If it hasn't reached the end of the stopAt, then update the path position
		if (!hasStopped)
		{
			if (forwardDirection)
			{
				if (currentPosition >= currentPath.splinePathLength)
					MoveToNext();
			}
			else
			{
				if (currentPosition <= 0.0f)
					MoveToNext();
			}
		}

		SnapPlayerToGround(false);

		// Calculate the player's current velocity
		Vector3 lastMovementVector = player.transform.position - lastPlayerPosition;
		// The player faces the actual movement since last frame using the walking turn rate, and
		// does not turn when motionless.
		if (lastMovementVector.magnitude > 0)
			UpdateRotation(Quaternion.LookRotation(lastMovementVector.normalized), PlayerRotationSpeed);
		lastPlayerPosition = player.transform.position;

		// Update the animation based on the player's current position
		currentVelocity = movementVector / dt;
		UpdateAnimation();
	}

	public override void ProcessInput(TouchInfo touch)
	{
		base.ProcessInput(touch);

		// A tap that hits the movement layers within 100 units sets a new stop point on the trail,
		// even while the player is already walking.
		if (touch.down)
		{
			FarmCamera farmCamera = GlobalFarmManagers.instance.farmCamera;
			Ray ray = farmCamera.camera.ScreenPointToRay(touch.position);
			RaycastHit hit;
			if (Physics.Raycast(ray, out hit, 100, player.settings.MovementMask))
			{
				MoveTowards(hit.point);
			}
		}
	}

	private void UpdateAnimation()
	{
		if (player.animationController == null)
			return;

		Vector3 localCurrentVelocity = currentVelocity;
		localCurrentVelocity.y = 0.0f;
		float playerSpeed = localCurrentVelocity.magnitude;
		// Animation speed uses horizontal speed only; in the stopped branch the velocity is zero.
		player.animationController.Moving(playerSpeed, Time.deltaTime);
	}
}
