/*
 * Lets an object fall under gravity onto the ground below it, then optionally tilts it to the
 * slope before removing this component. The ground is sampled once in Start, so the landing height
 * and slope do not change later.
 */
using UnityEngine;

public class FallWithGravity : MonoBehaviour
{
	public float 	raycastDistance = 20.0f;
	public LayerMask groundLayers	= -1;

	/// if true the objet will rotate with the ground normal. Default is to destroy the script after fall.
	public bool 	rotateWithGround = true;	
	
	
	/// <summary>
	/// Degrees per second used when turning towards the slope.
	/// </summary>
	private const float RotationSpeed = 180f;
	/// <summary>
	/// Seconds spent on the ground before the component removes itself.
	/// </summary>
	private const float AliveTimeOnGround = 2.2f;

	private float groundHeight = 0.0f;
	private Vector3 groundNormal = Vector3.up;
	private Vector3 groundDirection = Vector3.forward;
	
	private float directionDot = 0.0f;
	private Vector3 objectDirection = Vector3.forward;
	private Quaternion objectOriginalRotation = Quaternion.identity;
	
	private bool isFalling = true;
	private Vector3 velocity = Vector3.zero;
	
	private float aliveTimer = 0.0f;
	
	// -------------------------
	
	private void Start()
	{
		objectDirection = transform.forward;
		objectDirection.y = 0.0f;
		// Only the horizontal facing is kept, for comparison with the slope's downhill direction.
		objectDirection.Normalize();
		
		GetGroundInformation();
		
		objectOriginalRotation = transform.rotation;
	}
	
	private void FixedUpdate()
	{
		float deltaTime = Time.fixedDeltaTime;
		
		if (isFalling)
		{
			// Velocity is updated before position, and it starts at zero, so the object drops from
			// rest.
			velocity += Physics.gravity * deltaTime;
			Vector3 nextPos = transform.position + velocity * deltaTime;
			
			// The next position is clamped to the ground height so the object never sinks below
			// it.
			if (nextPos.y <= groundHeight)
			{
				nextPos.y = groundHeight;
				isFalling = false;
				
				aliveTimer = AliveTimeOnGround;
			}
			
			transform.position = nextPos;
		}
		
		// after landing
		else if ( rotateWithGround )
		{
			// This angle is scaled by directionDot, so on flat ground, where directionDot is 0,
			// the target is the original rotation.
			float rotAngleOnLanding = 180.0f / Mathf.PI * (0.5f * Mathf.PI - Mathf.Tan(groundNormal.y));
			Quaternion targetRotation = Quaternion.Euler(rotAngleOnLanding * directionDot, 0.0f, 0.0f);
			
			targetRotation = objectOriginalRotation * targetRotation;
			
			transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRotation, RotationSpeed * deltaTime);
			
			aliveTimer -= deltaTime;
			// The alive timer only counts down in this branch.
			if (aliveTimer <= 0.0f)
				Destroy(this);
		}
		
		else
		{
			// Without rotateWithGround, the component is removed on the first fixed step after
			// landing.
			Destroy(this);
		}
	}
	
	// -------------------------
	
	private void GetGroundInformation()
	{
		RaycastHit hit;
		
		// The ray starts half its length above the object, so the default 20 checks from 10 above
		// to 10 below.
		Vector3 raycastStartPosition = transform.position + new Vector3(0.0f, 0.5f * raycastDistance, 0.0f);
		if ( Physics.Raycast(raycastStartPosition, Vector3.down, out hit, raycastDistance, groundLayers))
		{
			groundHeight = hit.point.y;
			groundNormal = hit.normal;
			// On flat ground the flattened normal is zero, which normalizes to zero and gives a
			// zero dot.
			groundDirection = groundNormal;
			groundDirection.y = 0.0f;
			groundDirection.Normalize();
			
			directionDot = Vector3.Dot(objectDirection, groundDirection);
		}
		else
		{
			// If no ground is hit, the object lands at its current height on its next step.
			groundHeight = transform.position.y;
			groundNormal = Vector3.up;
			groundDirection = Vector3.forward;

			directionDot = Vector3.Dot(objectDirection, groundDirection);			
		}
	}
}
