/*
 * Lets the player pick one of several choices on the HUD and instantiates that choice's prefab
 * under a parent transform at a fixed local pose. The offered list can be narrowed by a bit mask
 * in an int story variable. Each choice supplies an icon, an action disk type and an analytics
 * name, which go to the HUD as parallel arrays. The prefab can be overridden per player toy type
 * through CharacterChoice. The spawned object may be registered with StoryActionArea under
 * spawnedID, and ownSpawnedObject keeps the result of that call so that only a successful
 * registration is later despawned. Both InitializeAction and DeinitializeAction destroy a leftover
 * spawn.
 */
using Toys;
using UnityEngine;

public class ChooseSpawnStoryAction : StoryAction {
	public Transform parent;
	public string spawnedID;
	public Choice[] choices;
	public Vector3 localPosition = Vector3.zero;
	public Vector3 localRotation = Vector3.zero;
	public bool despawn = true;
	public Transform promptTransform;
	public Vector2 promptScreenSpaceOffset = Vector2.zero;
	public Vector2 promptViewportOffset = Vector2.zero;
	
	public IntStoryVariable returnVariable;
	public GameObjectVariable returnObjVariable;
	public IntStoryVariable maskVariable;
	public AudioClip choiceSound;
	
	private bool hasChosen;
	private int[] usedChoices;
	private GameObject spawnedChoice;
	private bool ownSpawnedObject;
	
	public override void InitializeAction(bool repeated) {
		hasChosen = false;
		// Clears a spawn left from an earlier run, for example when despawn is false, so a
		// repeated run does not stack copies.
		if(spawnedChoice != null) {
			Destroy(spawnedChoice);
			spawnedChoice = null;
		}
		
		// ObjectDespawned is only called when this action's own ObjectSpawned call returned true.
		if(ownSpawnedObject) {
			StoryActionArea.ObjectDespawned(spawnedID);
		}
		ownSpawnedObject = false;

		if(promptTransform == null) {
			Debug.LogError("ChooseSpawnStoryAction doesn't have a prompt transform set.", this);
		}
		for(int i = 0; i < choices.Length; i++) {
			if(choices[i].prefab == null) {
				Debug.LogError("ChooseSpawnStoryAction missing choice prefab at index " + i, this);
			}
			if(choices[i].icon == null) {
				Debug.LogError("ChooseSpawnStoryAction missing choice icon at index " + i, this);
			}
			// characterChoices is optional; when it is null, the default prefab is always used.
			if(choices[i].characterChoices != null) {
				for(int j = 0; j < choices[i].characterChoices.Length; j++) {
					if(choices[i].characterChoices[j].prefab == null) {
						Debug.LogError("ChooseSpawnStoryAction missing character choice prefab at index " + j + " inside choice at index " + i, this);
					}
				}
			}
		}
	}
	
	public override void ExecuteAction() {
		hasChosen = false;
		ChoicesHudGUIController hud = FarmGUIController.instance.ChoicesHud;
		// Bit i enables choices[i]. Mask 6 (binary 110) with three choices gives usedChoices {1,
		// 2}, counted first to size the array and then filled in order.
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
			usedChoices = new int[choices.Length];
			for(int i = 0; i < choices.Length; i++) {
				usedChoices[i] = i;
			}
		}
		
		Sprite[] icons = new Sprite[usedChoices.Length];
		// Parallel to icons, so HUD slot i shows the disk of choices[usedChoices[i]].
		ToyType[] actionDisks = new ToyType[usedChoices.Length];
		string[] analyticEventNames = new string[usedChoices.Length];
		for(int i = 0; i < usedChoices.Length; i++) {
			int index = usedChoices[i];
			icons[i] = choices[index].icon;
			actionDisks[i] = choices[index].actionDisk;
			analyticEventNames[i] = choices[index].analyticEventName;
		}
		hud.SetIcons(icons, actionDisks, analyticEventNames);
		hud.SetPosition(promptTransform.position, promptScreenSpaceOffset, promptViewportOffset);
		hud.DisplayChoices(ItemChoosen);
	}
	
	private void ItemChoosen(int index) {
		hasChosen = true;
		// hasChosen is already true, so an out-of-range slot ends the action without spawning.
		if(index >= 0 && index < usedChoices.Length) {
			int choiceIndex = usedChoices[index];
			
			if(returnVariable != null) {
				returnVariable.value = choiceIndex;
			}
			if(maskVariable != null) {
				// Clears the picked choice's bit so later runs offer only the rest, e.g. mask 6
				// after choice 1 becomes 4.
				maskVariable.value &= ~(1 << choiceIndex);
			}
			
			PlayerManager.SpawnedCharacterInfo playerInfo = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
			
			// The prefab depends on the active player's character type, which GetPrefab resolves
			// below.
			GameObject prefab = choices[choiceIndex].GetPrefab(playerInfo.characterType);
			SpawnChoice(prefab);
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
	
	private void SpawnChoice(GameObject prefab) {
		// A null prefab spawns nothing, and the return object variable keeps its previous value.
		if(prefab != null) {
			spawnedChoice = Instantiate(prefab) as GameObject;
			spawnedChoice.transform.parent = parent;
			spawnedChoice.transform.localPosition = localPosition;
			spawnedChoice.transform.localRotation = Quaternion.Euler(localRotation);
			// An empty spawnedID skips registration, so ownSpawnedObject stays false.
			if(spawnedID.Length > 0) {
				ownSpawnedObject = StoryActionArea.ObjectSpawned(spawnedID, spawnedChoice);
			}
			if(returnObjVariable != null) {
				returnObjVariable.Value = spawnedChoice;
			}
		}
	}
	
	public override bool IsActionDone() {
		return hasChosen;
	}
	
	public override void DeinitializeAction(bool reset = false) {
		// reset forces cleanup even when despawn is false. Otherwise the object outlives the
		// action until the next InitializeAction.
		if(despawn || reset) {
			if(spawnedChoice != null) {
				Destroy(spawnedChoice);
				spawnedChoice = null;
			}
			if(ownSpawnedObject) {
				StoryActionArea.ObjectDespawned(spawnedID);
			}
			ownSpawnedObject = false;
		}
		ChoicesHudGUIController hud = FarmGUIController.instance.ChoicesHud;
		hud.Hide();
		hasChosen = false;
		
		base.DeinitializeAction(reset);
	}
	
	[System.Serializable]
	public class Choice {
		public GameObject prefab;
		public Sprite icon;
		public CharacterChoice[] characterChoices;
		public ToyType actionDisk;
		public string analyticEventName;
		
		/// <summary>
		/// Returns the prefab of the first CharacterChoice whose toyType matches. If that entry's
		/// prefab is null, the loop stops and falls back to the default prefab instead of searching
		/// later entries.
		/// </summary>
		public GameObject GetPrefab(ToyType toyType) {
			if(characterChoices != null) {
				for(int i = 0; i < characterChoices.Length; i++) {
					if(characterChoices[i].toyType == toyType) {
						if(characterChoices[i].prefab != null) {
							return characterChoices[i].prefab;
						}
						break;
					}
				}
			}
			return prefab;
		}
	}
	
	[System.Serializable]
	public class CharacterChoice {
		public ToyType toyType;
		public GameObject prefab;
	}
}
