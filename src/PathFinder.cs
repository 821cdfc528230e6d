/*
 * Wraps a NavMeshAgent to walk a character to a destination and keeps its animator and height in
 * step with the agent. While the agent moves the object, Update picks the first animation entry
 * whose minSpeed the current speed reaches and toggles that entry's animator bools. It also scales
 * animator speed to match, counts time spent nearly still and snaps the object to the ground
 * below. SetDestination hands position and rotation to the agent; SetAsInactive takes them back,
 * clears the path and resets the animation.
 */
using UnityEngine;
using UnityEngine.AI;

[RequireComponent(typeof(NavMeshAgent))]
public class PathFinder : MonoBehaviour {

	private const float HeightInterpolationTime = 0.2f;
	/// <summary>
	/// -1 sets every bit, so by default the ground ray hits all layers.
	/// </summary>
	public LayerMask groundLayers = -1;

	[System.Serializable]
	public class Animation {
		public string paramBoolName;
		public string additionalParamBoolName;
		public float minSpeed;
		public float baseAnimationVelocity; // Velocity which base animation is modelled from
	}

	/// <summary>
	/// Searched in array order and the first entry whose minSpeed is reached wins; for example,
	/// entries with minSpeed 3 then 0.1 map a speed of 2 to the second.
	/// </summary>
	public Animation [] animations;

	private NavMeshAgent navAgent;
	private Animator animator;

	private Animation lastAnimation;

	/// <summary>
	/// Smoothed ground height: drops follow SmoothDamp over about 0.2 s, while rises apply at once.
	/// </summary>
	private float currentPlayerY;
	private float heightVelocity;

	private float stillTime = 0f;

	public float Speed { 
		get { return navAgent.speed; }
		set { navAgent.speed = value; }
	}

	public float RotationSpeed {
		get { return navAgent.angularSpeed; }
		set { navAgent.angularSpeed = value; }
	}

	public float StoppingDistance {
		get { return navAgent.stoppingDistance; }
		set { navAgent.stoppingDistance = value; }
	}

	public int WalkableMask {
		get { return navAgent.areaMask; }
		set { navAgent.areaMask = value; }
	}

	public bool ReachedTarget {
		// False while a path is still being computed or when there is no path.
		get { return !navAgent.pathPending && navAgent.hasPath && (navAgent.remainingDistance <= navAgent.stoppingDistance); }
	}

	public bool IsPathInvalid {
		get { return navAgent.pathStatus == NavMeshPathStatus.PathInvalid; }
	}

	public bool HasPath {
		get { return navAgent.hasPath && !navAgent.isPathStale; }
	}

	public bool HasPathPending {
		get { return navAgent.pathPending; }
	}

	/// <summary>
	/// True when a new destination is needed: the path is invalid, reached, missing or stale, and
	/// no request is in flight.
	/// </summary>
	public bool ShouldFindNewPath {
		get { return (IsPathInvalid || ReachedTarget || !HasPath) && !HasPathPending; }
	}

	public bool IsStill {
		// A squared-speed threshold of 0.3, which is about 0.55 units per second.
		get { return navAgent.velocity.sqrMagnitude <= 0.3f; }
	}

	public float StillTime {
		get { return stillTime; }
	}

	#region MonoBehaviour functions
	void Start() {
		navAgent = GetComponent<NavMeshAgent>();
		animator = GetComponentInChildren<Animator>();

		currentPlayerY = transform.position.y;

		// The agent does not move the object until SetDestination is called.
		SetAsInactive();
	}

	void Update() {
		// Runs only while the agent drives the position; otherwise animation and height are left
		// to other code.
		if (navAgent.enabled && navAgent.updatePosition) {
			var vel = navAgent.velocity;
			var spd = vel.magnitude;

			var newAnim = GetAnimationBySpeed(spd);
			// Animator bools change only when the chosen entry changes, clearing the old entry's
			// bools before setting the new one's.
			if (newAnim != lastAnimation) {
				if (animator != null) {
					if (lastAnimation != null) {
						animator.SetBool(lastAnimation.paramBoolName, false);
						if (!string.IsNullOrEmpty(lastAnimation.additionalParamBoolName)) {
							animator.SetBool(lastAnimation.additionalParamBoolName, false);
						}
					}

					if (newAnim != null) {
						animator.SetBool(newAnim.paramBoolName, true);
						if (!string.IsNullOrEmpty(newAnim.additionalParamBoolName)) {
							animator.SetBool(newAnim.additionalParamBoolName, true);
						}
					}
				}

				lastAnimation = newAnim;
			}

			if (animator != null) {
				if (newAnim != null) {
					// Example: at speed 3 with baseAnimationVelocity 1.5, the animator plays at
					// 2x.
					animator.speed = spd / newAnim.baseAnimationVelocity;
				} else {
					animator.speed = 1f;
				}
			}

			if (IsStill) {
				// Unscaled time keeps the still counter running even when the game's time scale is
				// slowed or zero.
				stillTime = stillTime + Time.unscaledDeltaTime;
			} else {
				stillTime = 0f;
			}

			SnapToGround(true);
		}
	}
	#endregion

	Animation GetAnimationBySpeed(float speed) {
		if (animations != null) {
			for (int i = 0; i < animations.Length; ++i) {
				if (speed >= animations[i].minSpeed) {
					return animations[i];
				}
			}
		}
		return null;
	}

	void SnapToGround(bool interpolate = false) {
		// The ray starts 3 units above the object and reaches 6 units down, so ground within 3
		// units above or below is found; with no hit the height is left as it is.
		float height = 6f;
		Vector3 heightTestStart = transform.position + Vector3.up*(height*0.5f);

		RaycastHit info;
		if (Physics.Raycast(new Ray(heightTestStart, Vector3.down), out info, height, (int)groundLayers)) {
			float y = info.point.y;
			if (interpolate) {
				// Only downward steps are smoothed: dropping from y 2 to 1 eases over about 0.2 s,
				// while stepping up to 3 applies immediately.
				if (currentPlayerY > y) {
					currentPlayerY = Mathf.SmoothDamp(currentPlayerY, y, ref heightVelocity, HeightInterpolationTime);
				}
				else {
					currentPlayerY = y;
				}

				transform.position = new Vector3(transform.position.x, currentPlayerY, transform.position.z);
			} else {
				transform.position = new Vector3(transform.position.x, y, transform.position.z);
				currentPlayerY = y;
			}
		}
	}

	public bool SetDestination(Vector3 position) {
		// If the agent was not driving the object, the smoothed height restarts from the current
		// position so the first snap does not ease from a stale value.
		if (!navAgent.enabled || !navAgent.updatePosition) {
			currentPlayerY = transform.position.y;
		}

		navAgent.autoBraking = true;
		navAgent.autoRepath = true;
		navAgent.updatePosition = true;
		navAgent.updateRotation = true;
		stillTime = 0f;

		// Returns whether the agent accepted the destination request.
		return navAgent.SetDestination(position);
	}

	public void SetAsInactive() {
		if (navAgent.hasPath) {
			navAgent.ResetPath();
		}
		
		navAgent.updatePosition = false;
		navAgent.updateRotation = false;

		SnapToGround(true);

		if (lastAnimation != null && animator != null) {
			animator.SetBool(lastAnimation.paramBoolName, false);
			if (!string.IsNullOrEmpty(lastAnimation.additionalParamBoolName)) {
				animator.SetBool(lastAnimation.additionalParamBoolName, false);
			}
		}

		lastAnimation = null;
		heightVelocity = 0f;
		stillTime = 0f;

		if (animator != null) {
			animator.speed = 1f;
		}
	}
}
