/*
 * Spawns a randomly chosen character that differs from the active one. InitializeAction picks the
 * type, turns it into a capitalized name, looks up the prefab registered under that name and can
 * publish the name as the story's other text. It then calls the base initialization. On execute,
 * the base action does the spawn, and the spawned object then loses its StartOnGround component.
 */
using UnityEngine;
using System.Collections.Generic;


public class SpawnCharacterStoryAction : SpawnStoryAction
{
	public Toys.ToyType[] spawnTypes;
	public bool setCharNameAsStoryOther;
	public bool spawnAnyCharacter = true;

	// State
	private bool hasInitializedBefore;

	public override void InitializeAction(bool repeated){
		// The overwrite warning appears only on the first initialization of this component,
		// because hasInitializedBefore is never cleared.
		if (!hasInitializedBefore){
			// set spawn info
			hasInitializedBefore = true;
			if (spawnPrefab != null){
				// warning for designer that we overwrite the prefab
				Debug.LogWarning("SpawnCharacterStoryAction has spawn prefab already set. Be aware that this will be ignored, as the prefab will still be automatically set once executed.", this);
			}
		}

		if (spawnTransform == null){
			Debug.LogError("SpawnCharacterStoryAction requires a transform to spawn at!", this);
		}

		PlayerManager.SpawnedCharacterInfo characterInfo = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
		Toys.ToyType spawnCharacterType = GetSpawnCharacterType(characterInfo.characterType);
		string charName = GetCharacterName(spawnCharacterType);
		spawnPrefab = GetCharacterPrefab(charName);
		if (setCharNameAsStoryOther){
			DisplayTextStoryAction.OtherTextString = charName;
		}
		// Called last, once spawnPrefab already holds the newly chosen prefab.
		base.InitializeAction(repeated);
	}

	private Toys.ToyType GetSpawnCharacterType(Toys.ToyType except){
		List<Toys.ToyType> options = new List<Toys.ToyType>(6);
		if (spawnAnyCharacter){
			options.Add(Toys.ToyType.Frawly);
			options.Add(Toys.ToyType.Zafari);
			options.Add(Toys.ToyType.Crysta);
			options.Add(Toys.ToyType.Grimaldi);
			options.Add(Toys.ToyType.Toozoid);
			options.Add(Toys.ToyType.Rozberry);
		} else {
			options.AddRange(spawnTypes);
		}
		// List.Remove drops only the first match, so a spawnTypes array that lists the active type
		// twice can still return it.
		options.Remove(except);
		int index = Random.Range(0,options.Count);
		return options[index];
	}

	private string GetCharacterName(Toys.ToyType toyType){
		string firstCharString = toyType.ToString();
		// Keeps the first letter upper case and lowers the rest, so the enum name Grimaldi maps to
		// the prefab name "Grimaldi".
		firstCharString = char.ToUpper(firstCharString[0]) + firstCharString.Substring(1).ToLower();
		return firstCharString;
	}


	private GameObject GetCharacterPrefab(string toyName){
		GameObject characterPrefab = (GameObject)PrefabRegister.Find(toyName);
		if (characterPrefab == null){
			Debug.LogWarning("Unable to find character prefab with name: "+toyName, this);
		}

		return characterPrefab;
	}
		
	public override void ExecuteAction(){
		if (spawnTransform != null){
			//Spawn at current ground position
			base.ExecuteAction();
			if (spawnedObj != null){
				//Remove startOnGround script so we don't instantly do a ground ray check
				StartOnGround startOnGround = spawnedObj.GetComponent<StartOnGround>();
				if (startOnGround != null){
					Destroy(startOnGround);
				}
			}
		}
	}
}
