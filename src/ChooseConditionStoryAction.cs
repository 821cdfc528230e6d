/*
 * Shows a set of icon choices on the shared choices HUD beside a prompt transform, and when the
 * player picks one it activates that choice's bool story condition. ExecuteAction builds the list
 * of offered choices, which an optional bit mask read from an int story variable can narrow. It
 * passes the icons and analytics names to the HUD with ItemChoosen as the callback. ItemChoosen
 * maps the HUD slot back to the choices array, writes the result to the return variable, clears
 * that choice's mask bit and hides the HUD. IsActionDone reports completion once any pick has
 * arrived.
 */
using UnityEngine;

public class ChooseConditionStoryAction : StoryAction {
	public Transform parent;
	public Choice[] choices;
	public Vector3 localPosition = Vector3.zero;
	public Vector3 localRotation = Vector3.zero;
	public Transform promptTransform;
	public Vector2 promptScreenSpaceOffset = Vector2.zero;
	public Vector2 promptViewportOffset = Vector2.zero;
	
	public IntStoryVariable returnVariable;
	public IntStoryVariable maskVariable;
	public AudioClip choiceSound;
	
	private bool hasChosen;
	private int[] usedChoices;
	
	/// <summary>
	/// Only reports configuration problems; promptTransform still has to be set before
	/// ExecuteAction, which reads its position.
	/// </summary>
	public override void InitializeAction(bool repeated) {
		hasChosen = false;
		if(promptTransform == null) {
			Debug.LogError("ChooseConditionStoryAction doesn't have a prompt transform set.", this);
		}
		for(int i = 0; i < choices.Length; i++) {
			if(choices[i].condition == null) {
				Debug.LogError("ChooseConditionStoryAction missing choice condition at index " + i, this);
			}
			if(choices[i].icon == null) {
				Debug.LogError("ChooseConditionStoryAction missing choice icon at index " + i, this);
			}
		}
	}
	
	public override void ExecuteAction() {
		hasChosen = false;
		ChoicesHudGUIController hud = FarmGUIController.instance.ChoicesHud;
		// Bit i of the mask enables choices[i]. For example, mask 5 (binary 101) with three
		// choices gives usedChoices {0, 2}. The first pass counts set bits to size the array and
		// the second fills it in ascending order. Bits at or above choices.Length are ignored.
		if(maskVariable != null) {
			int mask = maskVariable.value;
			int maskCount = 0;
			for(int i = 0; i < choices.Length; i++) {
				if((mask & (1 << i)) != 0) {
					maskCount++;
				}
			}
			usedChoices = new int[maskCount];
			int maskIndex = 0;
			for(int i = 0; i < choices.Length; i++) {
				if((mask & (1 << i)) != 0) {
					usedChoices[maskIndex++] = i;
				}
			}
		} else {
			// With no mask, every choice is offered in its declared order.
			usedChoices = new int[choices.Length];
			for(int i = 0; i < choices.Length; i++) {
				usedChoices[i] = i;
			}
		}
		
		// These arrays run parallel to usedChoices, so HUD slot i stands for
		// choices[usedChoices[i]].
		Sprite[] icons = new Sprite[usedChoices.Length];
		string[] analyticEventNames = new string[usedChoices.Length];
		for(int i = 0; i < usedChoices.Length; i++) {
			int index = usedChoices[i];
			icons[i] = choices[index].icon;
			analyticEventNames[i] = choices[index].analyticEventName;
		}
		hud.SetIcons(icons, null, analyticEventNames);
		hud.SetPosition(promptTransform.position, promptScreenSpaceOffset, promptViewportOffset);
		hud.DisplayChoices(ItemChoosen);
	}
	
	private void ItemChoosen(int index) {
		// Set even for an out-of-range index, so a bad callback still ends the action without
		// activating any condition.
		hasChosen = true;
		if(index >= 0 && index < usedChoices.Length) {
			int choiceIndex = usedChoices[index];
			
			if(returnVariable != null) {
				// Stores the index into choices, not the HUD slot; with usedChoices {0, 2},
				// picking slot 1 stores 2.
				returnVariable.value = choiceIndex;
			}
			if(maskVariable != null) {
				// Removes the picked choice from later runs: mask 5 becomes 1 after choice 2 is
				// taken.
				maskVariable.value &= ~(1 << choiceIndex);
			}
			
			if(choices[choiceIndex].condition != null) {
				choices[choiceIndex].condition.Activate();
			}
			if(choiceSound != null) {
				GlobalCustomSound.Play2DClip(choiceSound);
			}
		} else {
			Debug.LogError("A choice outside of the range was choosed: " + index);
		}
		
		ChoicesHudGUIController hud = FarmGUIController.instance.ChoicesHud;
		hud.UnregisterActionButtonListeners();
		hud.Hide();
	}
	
	public override bool IsActionDone() {
		return hasChosen;
	}
	
	public override void DeinitializeAction(bool reset = false) {
		// Hides the HUD in case the action is torn down before the player has picked.
		ChoicesHudGUIController hud = FarmGUIController.instance.ChoicesHud;
		hud.Hide();
		hasChosen = false;
		
		base.DeinitializeAction(reset);
	}
	
	[System.Serializable]
	public class Choice {
		public BoolStoryCondition condition;
		public Sprite icon;
		public string analyticEventName;
	}
}
