using UnityEngine;


/// <summary>
/// Scales an actor from its current scale to a target over time, following a curve.
/// </summary>
public class ScaleStoryAction : StoryAction
{
	// Public fields
	public bool actorIsPlayer;
	public Transform actor;
	public Vector3 targetScale = Vector3.one;
	public float scaleTime = 1f;
	/// <summary>
	/// The curve maps normalised time in 0..1 to a blend factor. The default eases in and out from
	/// 0 to 1.
	/// </summary>
	public AnimationCurve scaleCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

	// State
	private bool startScaling;
	private bool scalingDone;
	private float timer;
	// Used for interpolation
	private Vector3 startScale = Vector3.zero;


	// Public methods
	public override void InitializeAction(bool repeated)
	{
		startScaling = false;
		scalingDone = false;

		// If Player, use the player's transform as actor.
		if (actorIsPlayer)
		{
			PlayerManager.SpawnedCharacterInfo characterInfo = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
			actor = characterInfo.characterObject.transform;
		}

		if (actor == null)
		{
			Debug.LogWarning("ScaleStoryAction doesn't have an actor to scale.", this);
		}

	}


	/// <summary>
	/// Sets startScaling to true.
	/// </summary>
	public override void ExecuteAction()
	{
		startScaling = true;
		timer = 0f;
		// A zero or negative time sets the target scale at once. This also avoids dividing by zero
		// in LateUpdate.
		if (scaleTime <= 0f)
		{
			scalingDone = true;
			actor.localScale = targetScale;
		}
		else
		{
			scalingDone = false;
			// The scale is captured when the action runs, not when it initializes, so earlier
			// changes are respected.
			startScale = actor.localScale;
		}
	}

	// Scales from the start scale to targetScale in scaleTime
	protected void LateUpdate()
	{
		if (ActionActive && startScaling && !scalingDone)
		{
			timer += Time.deltaTime;

			// Calculate localTime between 0 and 1
			scalingDone = timer >= scaleTime;
			if (!scalingDone){
				float localTime = timer/scaleTime;
				actor.localScale = Vector3.Lerp(startScale,targetScale,scaleCurve.Evaluate(localTime));
			} else {
				// The last frame uses the curve at 1. A curve that doesn't end at 1 will stop
				// short of or overshoot the target.
				actor.localScale = Vector3.Lerp(startScale,targetScale,scaleCurve.Evaluate(1));
			}
		}
	}

	/// <summary>
	/// Returns whether the object has scaled to targetScale in scaleTime.
	/// </summary>
	public override bool IsActionDone()
	{
		return startScaling && scalingDone;
	}

	public override void DeinitializeAction(bool reset = false)
	{
		startScaling = false;
		scalingDone = false;
		timer = 0f;
		base.DeinitializeAction(reset);
	}
}
