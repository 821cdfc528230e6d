/*
 * Shows a shuffled row of cure icons at the active player character and keeps the prompt open
 * until the correct one is picked. InitializeAction shuffles the sprites in place and tracks where
 * the correct sprite moves. ExecuteAction shows them on the choices HUD. UserChoiceCallback either
 * ends the action and activates the success condition, or activates the wrong-choice condition and
 * leaves the HUD up for another try.
 */
using UnityEngine;

public class ChooseCureStoryAction : StoryAction {
	public int correctChoise;
	public Sprite[] choices;
	public Vector2 worldSpaceOffset = Vector2.zero;
	public Vector2 viewportOffset = Vector2.zero;
	
	public BoolStoryCondition successCondition;
	public BoolStoryCondition wrongChoiceCondition;
	public AudioClip correctChoiceSound;
	public AudioClip wrongChoiceSound;
	
	private bool pickedCorrectChoice;
	
	public override void InitializeAction(bool repeated) {
		pickedCorrectChoice = false;
		// Ten random pair swaps; when a swap moves the correct sprite, correctChoise follows it.
		// For example, correct at 0 with a = 0 and b = 2 sets correctChoise to 2 before the
		// sprites swap. The serialized array is mutated, so the shuffled order carries into later
		// runs.
		for(int i = 0; i < 10; i++) {
			int a = Random.Range(0, choices.Length);
			int b = Random.Range(0, choices.Length);
			
			if(a != b) {
				if(a == correctChoise) {
					correctChoise = b;
				} else if(b == correctChoise) {
					correctChoise = a;
				}
				Sprite tempSprite = choices[b];
				choices[b] = choices[a];
				choices[a] = tempSprite;
			}
		}
	}
	
	public override void DeinitializeAction(bool reset = false) {
		ChoicesHudGUIController hud = FarmGUIController.instance.ChoicesHud;
		hud.Hide();
		pickedCorrectChoice = false;
		
		base.DeinitializeAction(reset);
	}
	
	public override void ExecuteAction() {
		pickedCorrectChoice = false;
		ChoicesHudGUIController hud = FarmGUIController.instance.ChoicesHud;
		// With no HUD nothing is shown, and IsActionDone stays false.
		if(hud != null) {
			PlayerManager.SpawnedCharacterInfo charInfo = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
			hud.SetPosition(charInfo.characterObject.transform.position, worldSpaceOffset, viewportOffset);
			hud.SetIcons(choices, null, null);
			hud.DisplayChoices(UserChoiceCallback);
		}
	}
	
	public override bool IsActionDone() {
		return pickedCorrectChoice;
	}
	
	private void UserChoiceCallback(int choiceIndex) {
		if(choiceIndex == correctChoise) {
			pickedCorrectChoice = true;
			ChoicesHudGUIController hud = FarmGUIController.instance.ChoicesHud;
			if(hud != null) {
				hud.UnregisterActionButtonListeners();
				hud.Hide();
			}
			if(successCondition != null) {
				successCondition.Activate();
			}
			if(correctChoiceSound != null) {
				GlobalCustomSound.Play2DClip(correctChoiceSound);
			}
		} else {
			// A wrong pick keeps the HUD listeners and the prompt up, so the player can choose
			// again; only the correct pick ends the action.
			if(wrongChoiceCondition != null) {
				wrongChoiceCondition.Activate();
			}
			if(wrongChoiceSound != null) {
				GlobalCustomSound.Play2DClip(wrongChoiceSound);
			}
		}
	}
}
