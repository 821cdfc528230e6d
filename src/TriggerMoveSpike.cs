using UnityEngine;

/// <summary>
/// Pushes spikes out along each transform's local Y, holds them, then pulls them back in.
/// </summary>
public class TriggerMoveSpike : BaseTrigger
{
	/// <summary>
	/// Transforms to move AKA spikes
	/// </summary>
	public Transform[] moveTransforms;
	
	/// <summary>
	/// The length to move
	/// </summary>
	public float moveLength = 1f;
	
	/// <summary>
	/// Time to move
	/// </summary>
	public float moveTime = 1f;
	
	/// <summary>
	/// Time to stay out for
	/// </summary>
	public float stayOutTime = 1f;
	
	/// <summary>
	/// True if the spikes start out in
	/// </summary>
	public bool startInside = true;
	
	/// <summary>
	/// The curve applied to the move out
	/// </summary>
	public AnimationCurve moveOutCurve;
	
	/// <summary>
	/// The curve applied to the move in
	/// </summary>
	public AnimationCurve moveInCurve;

    // Whether this behaviour is active
	private bool isActive = false;
    // Timer for the current move step
	private float moveTimer = 0f;
    // Current move step
	private int moveStep = 0;
    // Original move positions
	private Vector3[] originalPositions;
    // Outside positions
	private Vector3[] outPositions;

	private void Start()
	{
		// Both arrays hold positions in parent-local space, matching localPosition.
		originalPositions = new Vector3[moveTransforms.Length];
		
		outPositions = new Vector3[moveTransforms.Length];

        // If starting inside, normalize outside positions
		if (startInside)
		{
			// Store original positions
			for (int i = 0; i < originalPositions.Length; ++i)
			{
				originalPositions[i] = moveTransforms[i].localPosition;
			}

            // Set to the target local position
            var localTemp = new Vector3(0f, moveLength, 0f);
            // The out position is moveLength along the spike's own local up, including its scale,
            // turned into parent space so it can be assigned as localPosition.
            for (int i = 0; i < outPositions.Length; ++i)
            {
                var worldPoint = moveTransforms[i].TransformPoint(localTemp);
                var parent = moveTransforms[i].parent;
                outPositions[i] = parent != null ? parent.InverseTransformPoint(worldPoint) : worldPoint;
            }
        }
        else
        {
            // Store out positions
            for (int i = 0; i < outPositions.Length; ++i)
            {
                outPositions[i] = moveTransforms[i].localPosition;
            }

            // Set to the target local position
            var localTemp = new Vector3(0f, -moveLength, 0f);
            // Spikes that start out are moved in at Start so every cycle begins inside. A
            // transform without a parent throws here.
            for (int i = 0; i < originalPositions.Length; ++i)
            {
                var worldPoint = moveTransforms[i].TransformPoint(localTemp);
                originalPositions[i] = moveTransforms[i].parent.InverseTransformPoint(worldPoint);
                moveTransforms[i].localPosition = originalPositions[i];
            }
        }
	}

	/// <summary>
	/// Triggering mid-cycle restarts from step 0, so spikes may jump back to the move-out start.
	/// </summary>
	protected override void OnTriggered()
	{
		isActive = true;
		
		moveTimer = 0f;
		moveStep = 0;
	}

	private void Update()
	{
		if (isActive)
		{
			// Increment move timer
			moveTimer += Time.deltaTime;
			
			// Steps: 0 moves out over moveTime, 1 holds for stayOutTime, 2 moves in over moveTime.
			if (moveStep == 0)
			{
				// Move out
				float t = moveTimer / moveTime;
				// The curve is sampled only for t below 1; the final frame snaps exactly to the
				// end pose.
				if (t < 1f)
				{
					t = moveOutCurve.Evaluate(t);
					for (int i = 0; i < moveTransforms.Length; ++i)
					{
						moveTransforms[i].localPosition = Vector3.Lerp(originalPositions[i], outPositions[i], t);
					}
				}
				else
				{
					// Update move step
					for (int i = 0; i < moveTransforms.Length; ++i)
					{
						moveTransforms[i].localPosition = outPositions[i];
					}
					
					moveStep++;
					// The leftover time past the step end is dropped, not carried into the next
					// step.
					moveTimer = 0f;
				}
			}
			else if (moveStep == 1)
			{
				// Stay out for time
				if (moveTimer >= stayOutTime)
				{
					moveStep++;
					moveTimer = 0f;
				}
			}
			else
			{
				// Move in
				float t = moveTimer / moveTime;
				if (t < 1f)
				{
					t = moveInCurve.Evaluate(t);
					for (int i = 0; i < moveTransforms.Length; ++i)
					{
						moveTransforms[i].localPosition = Vector3.Lerp(outPositions[i], originalPositions[i], t);
					}
				}
				else
				{
					// Update move step
					for (int i = 0; i < moveTransforms.Length; ++i)
					{
						moveTransforms[i].localPosition = originalPositions[i];
					}
					
					// The cycle runs once per trigger and then stops inside.
					isActive = false;
					moveTimer = 0f;
				}
			}
		}
	}

	public override bool IsTriggerDone()
	{
		return !isActive;
	}
}
