/*
 * Turns a matching action-button scan into a condition that stays met for a few frames.
 * Initialization registers the game object with the global actionButtonNFC listener, and
 * deinitialization removes it. NFCAction or Trigger sets the met flag, and Update clears it again.
 */
using UnityEngine;
using Toys;

public class ActionButtonStoryCondition : StoryCondition
{
	private const int ScanResetFrameCount = 10;

	public enum ActionButton
	{
		Green = 0,
		Red = 1,
		Blue = 2,
	}

	public ActionButton actionButton = ActionButton.Blue;
	public IntStoryVariable actionButtonIndexVar;

	private bool hasScannedActionButton = false;
	private int resetInFrames = 0;

	public override Color SchemeColor { get { return new Color(1f, 0.56f, 0.11f); } }

	public override void InitializeCondition()
	{
		hasScannedActionButton = false;
		GlobalFarmManagers.instance.actionButtonNFC.AddListener(gameObject, false);
		base.InitializeCondition();
	}

	public override bool IsConditionMet()
	{
		return hasScannedActionButton;
	}

	protected void Update()
	{
		// The countdown runs only while the flag is set. A scan sets it to 10, so IsConditionMet
		// stays true for ten Update calls, and a repeat scan restarts the count.
		if (hasScannedActionButton && resetInFrames > 0)
		{
			resetInFrames -= 1;
			if (resetInFrames <= 0)
			{
				resetInFrames = 0;
				this.hasScannedActionButton = false;
			}
		}
	}

	public override void DeinitializeCondition()
	{
		GlobalFarmManagers.instance.actionButtonNFC.RemoveListener(gameObject);
		hasScannedActionButton = false;
		base.DeinitializeCondition();
	}

	void NFCAction( ToyType actionType )
	{
		ActionButton actButton = this.actionButton;
		// When assigned, the variable's integer is cast to ActionButton and overrides
		// actionButton, so 2 selects Blue; values outside 0 to 2 match no scan.
		if( actionButtonIndexVar != null )
		{
			actButton = (ActionButton)(actionButtonIndexVar.value);
		}

		ActionButton matchingType = ActionButton.Green;
		switch (actionType)
		{
		case ToyType.ActionButtonGreen: matchingType = ActionButton.Green; break;
		case ToyType.ActionButtonRed: matchingType = ActionButton.Red; break;
		case ToyType.ActionButtonBlue: matchingType = ActionButton.Blue; break;
		// Toy types other than the three buttons are ignored and leave the flag unchanged.
		default: return;
		}

		if( matchingType == actButton )
		{
			this.hasScannedActionButton = true;
			this.resetInFrames = ActionButtonStoryCondition.ScanResetFrameCount;
			Debug.Log(name + " condition activated using " + matchingType );
		}
	}

	public void Trigger()
	{
		this.hasScannedActionButton = true;
		this.resetInFrames = ActionButtonStoryCondition.ScanResetFrameCount;
	}
}
