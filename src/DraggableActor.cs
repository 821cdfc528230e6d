using UnityEngine;

/// <summary>
/// Moves an object with touch in a camera-facing plane, then slides it back to where the drag began
/// and restarts its track follower.
/// </summary>
public class DraggableActor : MonoBehaviour
{
	public bool IsDragged 		{ get { return isDragged; } }
	public bool IsResetting		{ get { return isResetting; } }

	public bool dragAlongScreenAxis	= true;
	public bool dragYAllowed		= true;
	public Vector3 dragAxis			= Vector3.zero;
	/// <summary>
	/// Used only when no PlayerAnimationControl is found.
	/// </summary>
	public string dragAnimParamName = string.Empty;	// this animation parameter is not used, if PlayerAnimationControl is available

	public bool keepAboveGround 	= true;
	/// <summary>
	/// -1 sets every bit, so all layers count as ground.
	/// </summary>
	public LayerMask groundLayer 	= -1;
	public float aboveGroundHeight	= 1.0f;

	public float interpolationTime	= 0.5f;				// time needed to get to the right height
	/// <summary>
	/// Return speed; the return time scales with distance, e.g. 10 units at 5 per second takes 2 s.
	/// </summary>
	public float resetDistPerSec	= 5.0f;

	// --- private variables
	private bool isDragged			= false;
	private float dragHeightVelocity= 0.0f;

	private Vector3 dragScreenPos 	= Vector3.zero;

	private bool isResetting		= false;		// am I currently resetting?
	private float resetTimer 		= 0.0f;			// current time elapsed during reset
	private float resetTime 		= 0.0f;			// time needed to reset - calculated by the distance to the reset destination
	private Vector3 resetPos 		= Vector3.zero;	// reset destination (position)
	private Quaternion resetRot 	= Quaternion.identity;	// reset destination (rotation)
	private Vector3 resetStartPos 	= Vector3.zero;
	private Quaternion resetStartRot= Quaternion.identity;

	private TrackFollower trackFollower;
	private bool trackFollowerWasEnabled = false;
	private bool wasRunning			= false;
	private FarmPlayer player;
	private PlayerAnimationControl playerAnim;
	private Animator animator;

	// -----------
		

	private void Start()
	{
		player = GetComponent<FarmPlayer>();
		if (player != null)
		{
			playerAnim = player.animationController;
		}
	}
	
	private void Update()
	{
		if (isDragged)
		{
			Camera cam = Camera.main;
		
			// the drag will take place in a plane along the camera right vector
			if (dragAlongScreenAxis) dragAxis = cam.transform.right;
			
			Ray camRay = cam.ScreenPointToRay(dragScreenPos);
			Vector2 intersection = Vector2.zero;

			// Intersects the touch ray with a 100-unit line through the object on the horizontal
			// plane; the result's x and y are world x and z.
			if (MathUtils.LineIntersection(camRay.origin, camRay.origin + camRay.direction * 1000f, transform.position - dragAxis * 50f, transform.position + dragAxis * 50f, out intersection))
			{
				// calculate new height

				float y = transform.position.y;

				if (dragYAllowed)
				{
					// the drag will take place scaled on the cam.forward line

					float camDist = (transform.position - cam.transform.position).magnitude;
									
					// project the touch finger position to the first hit point, which corresponds to the current object position
					y = camRay.origin.y + camRay.direction.y * camDist;

					if (keepAboveGround)
					{
						// project down from high above, maximum the hitpoint height, because otherwise the object would fall down and the user would be able to hover the object above ground
						Vector3 aboveGround = new Vector3(intersection.x, y + aboveGroundHeight * 2.0f, intersection.y);
						RaycastHit hit;
						// Casts from twice the height above down through four times the height, so
						// ground in that band is found.
						if (Physics.Raycast(aboveGround, Vector3.down, out hit, aboveGroundHeight * 4.0f, groundLayer))
						{
							// Lifts the object only when the ground is higher than the projected
							// height, so it never sinks into a slope.
							if (hit.point.y > y) y = hit.point.y;
						}
					}
				}
				else
				{
					// Keep last height and ignore any vertical movement.
					// Useful for objects that are dragged along ground but should not float

					if (keepAboveGround)
					{
						// project down from high above, maximum the hitpoint height, because otherwise the object would fall down and the user would be able to hover the object above ground
						Vector3 aboveGround = new Vector3(intersection.x, y + aboveGroundHeight * 2.0f, intersection.y);
						RaycastHit hit;
						if (Physics.Raycast(aboveGround, Vector3.down, out hit, aboveGroundHeight * 4.0f, groundLayer))
						{
							y = hit.point.y + aboveGroundHeight;
						}
					}

					// Eases toward the target height so steps in the ground do not snap the
					// object.
					y = Mathf.SmoothDamp(transform.position.y, y, ref dragHeightVelocity, interpolationTime);
				}

				transform.position = new Vector3(intersection.x, y, intersection.y);
			}
			
			Vector3 lookVector = cam.transform.position - transform.position;
			// Turns the object toward the camera at up to 120 degrees per second while it is held.
			transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(lookVector), 120.0f * Time.deltaTime);
		}
		else if (isResetting)
		{
			resetTimer += Time.deltaTime;
			
			// When resetTime is zero this becomes false at once and the object snaps home.
			isResetting = (resetTimer < resetTime);

			if (isResetting)
			{
				float t = resetTimer / resetTime;
				
				transform.position = Vector3.Lerp(resetStartPos, resetPos, t);
				transform.rotation = Quaternion.Lerp(resetStartRot, resetRot, t);
			}
			else
			{
				transform.position = resetPos;
				transform.rotation = resetRot;

				// Re-enables the follower only if StartDrag disabled it, then resumes the run or
				// walk recorded at drag start.
				if (trackFollower != null && trackFollowerWasEnabled)
				{
					trackFollowerWasEnabled = false;
					trackFollower.enabled = true;

					if (playerAnim != null)
					{
						if (wasRunning)
						{
							playerAnim.Run();
						}
						else
						{
							playerAnim.Walk();
						}
					}
				}

				if (player != null)
				{
					// Cleared here only after the return ends; StopDrag without reset clears it at
					// once.
					player.isDragged = false;
				}
			}
		}
	}

	// ----------------------------------------------

	public bool StartDrag(Vector3 touchPos)
	{
		if (!isDragged)
		{
			// A drag during a return keeps the earlier home position and follower state, so the
			// object still returns to where it was first picked up.
			if (isResetting)
			{
				isResetting = false;
			}
			else
			{
				// remember positions
				resetPos = transform.position;
				resetRot = transform.rotation;

				// disable TrackFollower
				if (trackFollower == null)
				{
					trackFollower = GetComponent<TrackFollower>();
				}
				if (trackFollower != null)
				{
					trackFollowerWasEnabled = trackFollower.enabled;
					trackFollower.enabled = false;
				}
			}
			
			// disable PlayerMover
			if (player != null)
			{
				player.isDragged = true;
			}

			// drag start
			isDragged = true;
			dragScreenPos = touchPos;
			
			// animation
			if (playerAnim == null && animator == null)
			{
				playerAnim = GetComponentInChildren<PlayerAnimationControl>();
			}
			if (playerAnim != null)
			{
				wasRunning = playerAnim.running;
				playerAnim.Fly();
			}
			else if (!string.IsNullOrEmpty(dragAnimParamName))
			{
				if (animator == null) animator = GetComponentInChildren<Animator>();
				if (animator != null)
				{
					animator.SetBool(dragAnimParamName, true);
				}
				else
				{
					Debug.LogWarning("Unable to find animator on actor!", this);
				}
			}

			// True only when a new drag begins; false if one is already running.
			return true;
		}
		
		return false;
	}
	
	public void UpdateDrag(Vector3 touchPos)
	{
		if (isDragged)
		{
			dragScreenPos = touchPos;
		}
	}
	
	public void StopDrag(bool reset = true)
	{
		if (isDragged)
		{
			if (player != null)
			{
				// reactivate PlayerMover
				if (!reset) player.isDragged = false;
			}

			isDragged = false;
			
			// reset to original position
			isResetting = reset;
			// The home values are still taken when reset is false, but nothing reads them until a
			// later return.
			resetTimer = 0.0f;
			
			resetStartPos = transform.position;
			resetStartRot = transform.rotation;

			// Return time from distance and speed, e.g. 3 units at 5 per second gives 0.6 s.
			resetTime = (resetStartPos - resetPos).magnitude / resetDistPerSec;

			// animation
			if (playerAnim != null)
			{
				playerAnim.StopFlying();
			}
			else if (animator != null && !string.IsNullOrEmpty(dragAnimParamName))
			{
				animator.SetBool(dragAnimParamName, false);
			}
		}
	}
}
