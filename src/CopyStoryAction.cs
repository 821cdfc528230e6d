/*
 * Instantiates a copy of a source object under parentTransform when the action executes. The
 * source is chosen in priority order: a StoryActionArea object ID, then a direct reference, then a
 * GameObject variable. The ID and variable routes fall back to a random default prefab when
 * nothing is found. The copy may be registered under spawnedID and written to newObjectVar. It is
 * destroyed on deinit when despawn or reset is set, and at the start of the next init.
 */
using UnityEngine;

public class CopyStoryAction : SimpleStoryAction {
	
	public string spawnedID;
	public string copyObjectID;
	public GameObject copyObject;
	public GameObjectVariable copyObjectVar;
	public GameObject[] defaultPrefabs;
	public Transform parentTransform;
	
	public bool newPosition;
	public GameObjectVariable newObjectVar;
	public Vector3 localPosition = Vector3.zero;
	public Vector3 localRotation = Vector3.zero;
	public bool despawn = true;

	private GameObject spawnedObject;
	private bool ownSpawnedObject;
	
	public override void InitializeAction(bool repeated) {
		// Removes a copy left by an earlier run, e.g. with despawn false, before the next one is
		// made.
		if(spawnedObject != null) {
			Destroy(spawnedObject);
			spawnedObject = null;
		}
		
		// Unregisters only when this action's ObjectSpawned call returned true.
		if(ownSpawnedObject) {
			StoryActionArea.ObjectDespawned(spawnedID);
		}
		ownSpawnedObject = false;

		if(copyObject == null && copyObjectVar == null && string.IsNullOrEmpty(copyObjectID)) {
			Debug.LogWarning("CopyStoryAction is missing an object to copy.", this);
		}
		
		base.InitializeAction(repeated);
	}
	
	public override void ExecuteAction() {
		base.ExecuteAction();
		
		GameObject go = null;
		// A non-empty ID wins even when copyObject or copyObjectVar is also set.
		if(!string.IsNullOrEmpty(copyObjectID)) {
			go = StoryActionArea.FindObject(copyObjectID);
			if(go == null) { // Default choice
				go = Utility.Random(defaultPrefabs);
			}
			if(go == null) {
				Debug.LogWarning("Unable to find object with ID: " + copyObjectID, this);
			}
		} else if(copyObject != null) {
			go = copyObject;
		} else if(copyObjectVar != null) {
			go = copyObjectVar.Value;
			if(go == null) {
				go = Utility.Random(defaultPrefabs);
			}
			if(go == null) {
				Debug.LogWarning("GameObject variable did not have an object set!", this);
			}
		}
		
		
		if(go != null) {
			spawnedObject = Instantiate(go) as GameObject;
			spawnedObject.transform.parent = parentTransform;
			// Without newPosition, the copy keeps the world pose it was instantiated with, because
			// setting parent preserves it.
			if(newPosition) {
				spawnedObject.transform.localPosition = localPosition;
				spawnedObject.transform.localRotation = Quaternion.Euler(localRotation);
			}
			// An empty spawnedID skips registration and leaves ownSpawnedObject false.
			if(spawnedID.Length > 0) {
				ownSpawnedObject = StoryActionArea.ObjectSpawned(spawnedID, spawnedObject);
			}
			if(newObjectVar != null) {
				newObjectVar.Value = spawnedObject;
			}
		}
	}
	
	public override void DeinitializeAction(bool reset = false) {
		// reset forces cleanup even when despawn is false.
		if(despawn || reset) {
			if(spawnedObject != null) {
				Destroy(spawnedObject);
				spawnedObject = null;
			}
			if(ownSpawnedObject) {
				StoryActionArea.ObjectDespawned(spawnedID);
			}
			ownSpawnedObject = false;
		}
		base.DeinitializeAction(reset);
	}
}
