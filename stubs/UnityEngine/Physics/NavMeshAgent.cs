// Stand-in for Unity's NavMeshAgent, NavMesh and NavMeshPathStatus (UnityEngine.AI). There is no
// baked navmesh: a path is the straight line to the destination, found at once (never pending,
// always complete). Each frame the agent speeds up (acceleration, braking near the end when
// autoBraking) towards the destination at most at `speed`, stops once within stoppingDistance,
// drops the path when it reaches the destination point itself, and turns its transform towards
// the movement at angularSpeed when updateRotation. With updatePosition off it moves only its
// own simulated position; turning it back on (while enabled) moves the transform there.
using System;

namespace UnityEngine.AI
{
	public enum NavMeshPathStatus
	{
		PathComplete = 0,
		PathPartial = 1,
		PathInvalid = 2
	}

	public static class NavMesh
	{
		// Unity's three built-in areas, then the custom areas the game names.
		private static readonly string[] areaNames = { "Walkable", "Not Walkable", "Jump", "SpawnRoomLayer" };

		public static int GetAreaFromName(string areaName)
		{
			return Array.IndexOf(areaNames, areaName);
		}
	}

	public class NavMeshAgent : Behaviour
	{
		private const float ArriveEpsilon = 1e-4f;

		private Vector3 simulatedPosition;
		private Vector3 currentVelocity;
		private Vector3 targetPosition;
		private bool destinationSet;
		private bool pathActive;
		private bool updatePositionFlag = true;

		public float speed { get; set; } = 3.5f;

		public float angularSpeed { get; set; } = 120f;

		public float acceleration { get; set; } = 8f;

		public float stoppingDistance { get; set; }

		public bool autoBraking { get; set; } = true;

		public bool autoRepath { get; set; } = true;

		public bool updateRotation { get; set; } = true;

		public int areaMask { get; set; } = -1;

		public bool updatePosition
		{
			get { return updatePositionFlag; }
			set
			{
				if (value && !updatePositionFlag && isActiveAndEnabled)
					transform.position = simulatedPosition;
				updatePositionFlag = value;
			}
		}

		public Vector3 destination
		{
			get { return destinationSet ? targetPosition : Position; }
		}

		public Vector3 velocity { get { return currentVelocity; } }

		public bool hasPath { get { return pathActive; } }

		public bool pathPending { get { return false; } }

		public bool isPathStale { get { return false; } }

		public NavMeshPathStatus pathStatus { get { return NavMeshPathStatus.PathComplete; } }

		// Straight-line distance to the destination; 0 without a path.
		public float remainingDistance
		{
			get { return pathActive ? Vector3.Distance(Position, targetPosition) : 0f; }
		}

		// While the transform follows the agent, moving the transform moves the agent too.
		private Vector3 Position
		{
			get { return updatePositionFlag ? transform.position : simulatedPosition; }
		}

		public bool SetDestination(Vector3 target)
		{
			if (!isActiveAndEnabled)
			{
				Debug.LogError("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh.");
				return false;
			}
			targetPosition = target;
			destinationSet = true;
			pathActive = true;
			return true;
		}

		public void ResetPath()
		{
			if (!isActiveAndEnabled)
			{
				Debug.LogError("\"ResetPath\" can only be called on an active agent that has been placed on a NavMesh.");
				return;
			}
			pathActive = false;
		}

		// Moves the agent by the offset at once (no speed limit), leaving the path as it is.
		public void Move(Vector3 offset)
		{
			if (!isActiveAndEnabled)
			{
				Debug.LogError("\"Move\" can only be called on an active agent that has been placed on a NavMesh.");
				return;
			}
			SetPosition(Position + offset);
		}

		private void SetPosition(Vector3 position)
		{
			simulatedPosition = position;
			if (updatePositionFlag)
				transform.position = position;
		}

		internal override void EngineOnEnable()
		{
			simulatedPosition = transform.position;
			currentVelocity = Vector3.zero;
			pathActive = false;
			destinationSet = false;
		}

		internal override void EngineOnDisable()
		{
			currentVelocity = Vector3.zero;
			pathActive = false;
			destinationSet = false;
		}

		internal override void EngineUpdate(float dt)
		{
			Vector3 position = Position;
			simulatedPosition = position;
			if (!pathActive)
			{
				currentVelocity = Vector3.zero;
				return;
			}
			if (dt <= 0f)
				return;

			Vector3 toTarget = targetPosition - position;
			float distance = toTarget.magnitude;
			if (distance <= ArriveEpsilon)
			{
				pathActive = false;
				currentVelocity = Vector3.zero;
				return;
			}
			if (distance <= stoppingDistance)
			{
				currentVelocity = Vector3.zero;
				return;
			}

			float desiredSpeed = speed;
			if (autoBraking)
				desiredSpeed = Math.Min(desiredSpeed, (float)Math.Sqrt(2f * acceleration * distance));
			Vector3 desired = toTarget / distance * desiredSpeed;
			Vector3 v = Vector3.MoveTowards(currentVelocity, desired, acceleration * dt);
			Vector3 step = v * dt;
			// A step that would reach or pass the destination ends on it.
			if (Vector3.Dot(step, toTarget) >= distance * distance)
			{
				SetPosition(targetPosition);
				pathActive = false;
				currentVelocity = Vector3.zero;
				return;
			}
			SetPosition(position + step);
			currentVelocity = v;

			if (updateRotation)
			{
				Vector3 flat = new Vector3(v.x, 0f, v.z);
				if (flat.sqrMagnitude > 1e-8f)
					transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(flat), angularSpeed * dt);
			}
		}
	}
}
