using UnityEngine;


/// <summary>
/// Moves an actor back and forth around its start position, then eases it back over ResetTime.
/// </summary>
public class ShakeStoryAction : StoryAction
{
	// Private constants
	private const float ResetTime = 0.25f;

    // Public fields
    /// <summary>
    /// The transform to be shaken
    /// </summary>
    public Transform actor;
    /// <summary>
    /// Time that the shaking should take, before the position is reset.
    /// </summary>
    public float shakeTime = 2f;
	/// <summary>
	/// The range in which to shake on the x-axis. This is from the original position
	/// to original position + value.
	/// </summary>
	public Vector2 shakeXlimit = new Vector2(-1f,1f);
	/// <summary>
	/// The range in which to shake on the y-axis. This is from the original position
	/// to original position + value.
	/// </summary>
	public Vector2 shakeYlimit = new Vector2(-1f,1f);
	/// <summary>
	/// The range in which to shake on the z-axis. This is from the original position
	/// to original position + value.
	/// </summary>
	public Vector2 shakeZlimit = new Vector2(-1f,1f);
    /// <summary>
    /// The number of times extremes are repeated on the x-axis.
    /// </summary>
    public float shakeXfrequency = 1f;
	/// <summary>
	/// The number of times extremes are repeated on the y-axis.
	/// </summary>
	public float shakeYfrequency = 1f;
	/// <summary>
	/// The number of times extremes are repeated on the z-axis.
	/// </summary>
	public float shakeZfrequency = 1f;

	// Private fields

	// Used for interpolation
	private Vector3 initPosition = Vector3.zero;
	/// <summary>
	/// This is where the shake ended, so the return starts from the last offset rather than
	/// snapping.
	/// </summary>
	private Vector3 resetStartPos = Vector3.zero;

	// State
	private bool isShaking;
	private bool shakingDone;
	private bool resetDone;
	private float shakeTimer;


	// Public methods

	public override void InitializeAction(bool repeated)
	{
		isShaking = false;
		shakingDone = false; // Shaking back to original position
		resetDone = false; // Reset position back to actual original after shaking

		if (actor == null)
		{
			Debug.LogError("ShakeStoryAction does not have an actor setup!", this);
		}
	}


	/// <summary>
	/// Starts shaking from the actor's current position.
	/// </summary>
	public override void ExecuteAction()
	{
		isShaking = true;
		shakingDone = false;
		resetDone = false;
		shakeTimer = 0f;
		// Offsets are added to the local position captured here. Running this again mid-shake
		// would capture an offset position.
		initPosition = actor.localPosition;
	}

	// Shakes and resets.
	protected void Update()
	{
		if (ActionActive && isShaking)
		{
			if (!shakingDone)
			{
				shakeTimer += Time.deltaTime;

				// A zero or negative shakeTime ends the shake on the first frame, before any
				// division.
				shakingDone = shakeTimer >= shakeTime;
				if (!shakingDone)
				{
					// Calculate localTime between 0 and 1
					float localTime = shakeTimer/shakeTime;

					// Find x,y,z components of deviation
					var xDest = Mathf.Lerp(shakeXlimit.x, shakeXlimit.y, Mathf.PingPong(localTime*(shakeXfrequency*shakeTime), 0.5f)*2f);
					var yDest = Mathf.Lerp(shakeYlimit.x, shakeYlimit.y, Mathf.PingPong(localTime*(shakeYfrequency*shakeTime), 0.5f)*2f);
					var zDest = Mathf.Lerp(shakeZlimit.x, shakeZlimit.y, Mathf.PingPong(localTime*(shakeZfrequency*shakeTime), 0.5f)*2f);

					// Set actor's new position
					actor.localPosition = initPosition + new Vector3(xDest, yDest, zDest);
				}
				else
				{
					// Setup for move back to the initial position
					shakeTimer = 0f;
					// The same timer is reused for the return, which always takes ResetTime (0.25
					// s).
					resetDone = false;
					resetStartPos = actor.localPosition;
				}
			}
			else
			{
				if (!resetDone)
				{
					// Count up until reset time is reached, then set to initial position
					shakeTimer += Time.deltaTime;

					// Calculate localTime between 0 and 1
					resetDone = shakeTimer >= ResetTime;
					if (!resetDone)
					{
						float localTime = shakeTimer/ResetTime;
						actor.localPosition = Vector3.Lerp(resetStartPos,initPosition,localTime);
					}
					else
					{
						// The last step sets the exact start position, so no lerp rounding
						// remains.
						actor.localPosition = initPosition;
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns whether everything is done animating.
	/// </summary>
	public override bool IsActionDone()
	{
		// Done only after both the shake and the return have completed.
		return isShaking && shakingDone && resetDone;
	}

	public override void DeinitializeAction(bool reset = false)
	{
		isShaking = false;
		shakingDone = false;
		resetDone = false;
		base.DeinitializeAction(reset);
	}
}
