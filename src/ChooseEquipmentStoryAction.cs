/*
 * Offers up to three equipment items that match the target character's toy type and equips the one
 * picked. If playerTarget is set, InitializeAction retargets to the active player's
 * CharacterEquip. ExecuteAction shows the icons of the first EquipmentChoices entry whose
 * characterType equals equipment.toyType. EquipmentChoosen equips the item through ToyCustomize,
 * reloads the equipment, sets choosen and hides the HUD.
 */
using UnityEngine;

public class ChooseEquipmentStoryAction : StoryAction {
	public Vector2 PromptScreenSpaceOffset = Vector2.zero;
	public Vector2 PromptViewportOffset = Vector2.zero;
	public bool playerTarget;
	public CharacterEquip equipment;
	public EquipmentChoices[] equipmentChoices;
	public AudioClip choiceSound;
	
	private EquipmentChoices currentEquipmentChoice;
	private bool choosen;
	
	public override void InitializeAction(bool repeated) {
		// With playerTarget set, equipment is re-resolved on every init and cleared on deinit;
		// otherwise the assigned reference is kept.
		if(playerTarget) {
			PlayerManager.SpawnedCharacterInfo charInfo = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
			GameObject charGo = charInfo.characterObject;
			if(charGo != null) {
				equipment = charGo.GetComponentInChildren<CharacterEquip>();
			}
		}
		choosen = false;
	}
	
	public override void ExecuteAction() {
		ChoicesHudGUIController hud = FarmGUIController.instance.ChoicesHud;
		string currentToyType = string.Empty;
		if(equipment != null) {
			currentToyType = equipment.toyType;
		}
		
		EquipmentChoices currentChoice = null;
		// An empty toy type, or one with no matching entry, leaves currentChoice null. Then
		// nothing is shown and IsActionDone stays false.
		if(currentToyType.Length > 0) {
			for(int i = 0; i < equipmentChoices.Length; i++) {
				if(equipmentChoices[i].characterType == currentToyType) {
					currentChoice = equipmentChoices[i];
					break;
				}
			}
		}
		currentEquipmentChoice = currentChoice;
		if(currentChoice != null) {
			// The HUD always gets three slots. With fewer configured items the rest stay null, and
			// items past the third are ignored.
			Sprite[] icons = new Sprite[3];
			string[] analyticEventNames = new string[3];
			for(int i = 0; i < currentChoice.choices.Length && i < 3; i++) {
				icons[i] = currentChoice.choices[i].itemIcon;
				analyticEventNames[i] = currentChoice.choices[i].analyticEventName;
			}
			Vector3 pos = equipment.transform.position;
			hud.SetIcons(icons, null, analyticEventNames);
			hud.SetPosition(pos, PromptScreenSpaceOffset, PromptViewportOffset);
			hud.DisplayChoices(EquipmentChoosen);
		}
	}
	
	public override bool IsActionDone() {
		return choosen;
	}
	
	public override void DeinitializeAction(bool reset = false) {
		ChoicesHudGUIController hud = FarmGUIController.instance.ChoicesHud;
		hud.Hide();
		if(playerTarget) {
			equipment = null;
		}
		choosen = false;
		
		base.DeinitializeAction(reset);
	}
	
	private void EquipmentChoosen(int index) {
		// A slot past the configured items, such as a null slot when only two exist, equips
		// nothing but still completes the action.
		if(index < currentEquipmentChoice.choices.Length) {
			EquipItem chosen = currentEquipmentChoice.choices[index];
			if(equipment != null) {
				// The next line dereferences ToyCustomize, so Reload runs first when it is null. A
				// second Reload follows the equip.
				if(equipment.ToyCustomize == null) {
					equipment.Reload();
				}
				equipment.ToyCustomize.EquipItem(CustomizeItems.GetItem(chosen.itemID));
				equipment.Reload();
			}
		}
		
		choosen = true;
		if(choiceSound != null) {
			GlobalCustomSound.Play2DClip(choiceSound);
		}
		ChoicesHudGUIController hud = FarmGUIController.instance.ChoicesHud;
		hud.UnregisterActionButtonListeners();
		hud.Hide();
	}
	
	[System.Serializable]
	public class EquipmentChoices {
		public string characterType;
		public EquipItem[] choices;
	}
	
	[System.Serializable]
	public class EquipItem {
		public int itemID;
		public Sprite itemIcon;
		public string analyticEventName;
	}
}
