using UnityEngine;

/// <summary>
/// Story condition that waits until player presses the continue button. The button will stay visible until this condition is reached!
/// </summary>
public class ContinueStoryCondition : StoryCondition
{
	/// <summary>
	/// Readiness is polled every quarter second instead of every frame.
	/// </summary>
	private const float CheckReadyTimer = 0.25f;

	private bool isDone = false;
	/// <summary>
	/// Marks that this condition has added one to extraContinueCount; every path that clears it
	/// takes that one back, so the count stays balanced.
	/// </summary>
	private bool hasInitialized = false;
	private float checkTimer = 0;

	/// <summary>
	/// Used to indicate that we do not want our continue button to be highlighted nor need to be done in order to go into the next level.
	/// </summary>
	public bool skipQueuing;

	public override void InitializeCondition()
	{
		base.InitializeCondition();
		isDone = false;
		hasInitialized = false;
	}

	public override bool IsConditionMet()
	{
		return isDone;
	}

	public override void DeinitializeCondition()
	{
		this.isDone = false;

		if (this.hasInitialized)
		{
			this.hasInitialized = false;
			AreaControlsGUIController.instance.extraContinueCount -= 1;
		}

		base.DeinitializeCondition();
	}

	public override void ResetCondition()
	{
		this.isDone = false;
		
		if (this.hasInitialized)
		{
			this.hasInitialized = false;
			AreaControlsGUIController.instance.extraContinueCount -= 1;
		}

		base.ResetCondition();
	}

	void Update()
	{
		if (this.IsActive && !this.isDone)
		{
			checkTimer -= Time.deltaTime;
			if (checkTimer <= 0f)
			{
				checkTimer = ContinueStoryCondition.CheckReadyTimer;
				// Adds to the continue count only while a waiting action has every other
				// requirement met, and removes it again when that stops being true.
				if (!this.hasInitialized && WaitingForCount > 0)
				{
					if (IsAnyActionReady(this))
					{
						hasInitialized = true;
						AreaControlsGUIController.instance.extraContinueCount += 1;
					}
				}
				else if (this.hasInitialized && !IsAnyActionReady(this))
				{
					hasInitialized = false;
					AreaControlsGUIController.instance.extraContinueCount -= 1;
				}
			}
		}
	}

	public void SetAsDone()
	{
		this.isDone = true;

		if (this.hasInitialized)
		{
			this.hasInitialized = false;
			AreaControlsGUIController.instance.extraContinueCount -= 1;
		}
	}
}
