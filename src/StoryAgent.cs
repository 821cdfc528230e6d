using UnityEngine;

/// <summary>
/// Put on a story actor. The story area tells it the current stage: SetStoryStage when the stage
/// is set directly (entering the area, joining it), StageAdvanced on a normal step forward. The
/// stage is handed to the actor's animator as an integer parameter, so the controller can pick the
/// animation of each stage; a step forward also fires the advance trigger when one is named.
/// </summary>
public class StoryAgent : MonoBehaviour
{
	public Animator animator;
	public string stageParameter = "StoryStage";
	public string stageAdvancedTrigger = string.Empty;

	private int storyStage = 0;

	public void SetStoryStage(int stage)
	{
		storyStage = stage;
		ApplyStage();
	}

	public void StageAdvanced(int stage)
	{
		storyStage = stage;
		ApplyStage();

		if (CanAnimate() && !string.IsNullOrEmpty(stageAdvancedTrigger))
		{
			animator.SetTrigger(stageAdvancedTrigger);
		}
	}

	/// <summary>
	/// Actors are switched off while the area is not played; the stage set meanwhile is applied
	/// when they come back.
	/// </summary>
	void OnEnable()
	{
		ApplyStage();
	}

	private void ApplyStage()
	{
		if (CanAnimate() && !string.IsNullOrEmpty(stageParameter))
		{
			animator.SetInteger(stageParameter, storyStage);
		}
	}

	/// <summary>
	/// An animator that is not active in the hierarchy ignores parameter changes.
	/// </summary>
	private bool CanAnimate()
	{
		if (animator == null)
		{
			animator = GetComponentInChildren<Animator>(true);
		}

		return animator != null && animator.gameObject.activeInHierarchy;
	}
}
