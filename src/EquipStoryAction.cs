/*
 * Equips items on a character's equipment when executed. It first copies every item equipped on
 * another character, then adds items by ID, and reloads once at the end.
 */
using UnityEngine;

public class EquipStoryAction : SimpleStoryAction {
	public bool playerEquipment;
	public CharacterEquip equipment;
	public int[] equipItemIDs;
	public CharacterEquip copyEquipment;

	public override void InitializeAction (bool repeated) {
		base.InitializeAction(repeated);

		// With playerEquipment set, the active character's equipment overrides the inspector value
		// whenever a character exists.
		if (playerEquipment) {
			PlayerManager.SpawnedCharacterInfo spawnedchar = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
			// Uses the active character's equipment when one exists.
			if (spawnedchar != null) {
				equipment = spawnedchar.characterObject.GetComponentInChildren<CharacterEquip>();
			}
		}

		if (equipment == null) {
			Debug.LogWarning("EquipStoryAction requires equipment set up!", this);
		}

		if (copyEquipment == null && equipItemIDs.Length == 0) {
			Debug.LogWarning("EquipStoryAction doesn't equip anything right now.", this);
		}
	}

	public override void ExecuteAction () {
		base.ExecuteAction();
		if (equipment != null) {
			// Reloading first makes sure ToyCustomize is available before any items are equipped.
			if (equipment.ToyCustomize == null) {
				equipment.Reload();
			}
			// Copied items are equipped before the ID list, so an ID item can override a copied
			// item.
			if (copyEquipment != null) {
				CustomizeItems.Item[] equippedItems = copyEquipment.ToyCustomize.GetEquippedItems();
				for (int i = 0; i < equippedItems.Length; i++) {
					if (equippedItems[i] != null) {
						equipment.ToyCustomize.EquipItem(equippedItems[i]);
					}
				}
			}
			for (int i = 0; i < equipItemIDs.Length; i++) {
				equipment.ToyCustomize.EquipItem(CustomizeItems.GetItem(equipItemIDs[i]));
			}
			equipment.Reload();
		}
	}
}
