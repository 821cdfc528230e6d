using UnityEngine;

/// <summary>
/// Sets an animator trigger and/or bool on triggering; the bool is cleared after waitTime seconds.
/// </summary>
public class TriggerPlayAnimation : BaseTrigger
{
    // Target animator
	public Animator animator;

    // Animator trigger name to set
	public string animatorTriggerName = string.Empty;
    // Boolean name to set
    public string animatorBoolName = string.Empty;

    // Number of seconds to have the setting turn off
    public float waitTime;

    // Whether this trigger is playing
	private bool isPlaying = false;
    // Current time until this trigger is turned off
    private float waitTimer = 0f;

    /// <summary>
    /// The busy state is set even without an animator, so IsTriggerDone still waits waitTime.
    /// </summary>
    protected override void OnTriggered()
    {
        // Set trigger
        if (animator != null)
        {
            if (string.IsNullOrEmpty(animatorTriggerName) == false)
                animator.SetTrigger(animatorTriggerName);

            if (string.IsNullOrEmpty(animatorBoolName) == false)
                animator.SetBool(animatorBoolName, true);
        }

        isPlaying = true;
        waitTimer = waitTime;
    }

    private void Update()
    {
        if (isPlaying)
        {
            waitTimer -= Time.deltaTime;
            // With waitTime 0, the bool is cleared on the next Update, so it stays true for at
            // most one frame.
            if (waitTimer <= 0f)
            {
                isPlaying = false;
                if (animator != null && string.IsNullOrEmpty(animatorBoolName) == false)
                    animator.SetBool(animatorBoolName, false);
            }
        }
    }

    public override bool IsTriggerDone()
    {
        return !isPlaying;
    }
}
