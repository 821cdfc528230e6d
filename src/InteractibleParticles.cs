/*
 * After an interaction, plays the particles, an animator trigger and a bool for activeTime
 * seconds, then clears the bool and stops the particles in Update. While active, further
 * interactions return false without running the base handling.
 */
using UnityEngine;

public class InteractibleParticles : InteractibleObject
{
	public ParticleSystem particles;

	public Animator animator;

	private bool isActive;

	private float activeTimer;

	public float activeTime = 1.5f;

	public string animatorTriggerName = string.Empty;

	public string animatorBoolName = string.Empty;

	protected new void Start()
	{
		if (particles != null)
		{
			// Stopping at start means the particles only play after an interaction.
			particles.Stop(true);
		}
		base.Start();
	}

	public override bool OnPlayerInteraction(GameObject playerObject, Vector3 interactPos)
	{
		if (!isActive)
		{
			isActive = true;
			if (particles != null)
			{
				particles.Play(true);
			}
			if (animator != null)
			{
				if (!string.IsNullOrEmpty(animatorTriggerName))
				{
					animator.SetTrigger(animatorTriggerName);
				}
				if (!string.IsNullOrEmpty(animatorBoolName))
				{
					animator.SetBool(animatorBoolName, true);
				}
			}
			return base.OnPlayerInteraction(playerObject, interactPos);
		}
		return false;
	}

	protected new void Update()
	{
		if (isActive)
		{
			activeTimer += Time.deltaTime;
			if (activeTimer >= activeTime)
			{
				if (animator != null && !string.IsNullOrEmpty(animatorBoolName))
				{
					animator.SetBool(animatorBoolName, false);
				}
				if (particles != null)
				{
					particles.Stop(true);
				}
				activeTimer = 0f;
				isActive = false;
			}
		}
		// This Update hides the base one, so calling base.Update keeps timed material resets
		// running.
		base.Update();
	}
}
