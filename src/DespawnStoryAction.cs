/*
 * Removes spawned objects when executed. Each linked spawn action despawns what it spawned. Each
 * object variable that holds an object either hands off to the spawn action that made it, or
 * destroys the object directly.
 */
using UnityEngine;

public class DespawnStoryAction : SimpleStoryAction {
	public SpawnStoryAction[] spawnActions;
	
	public GameObjectVariable[] objectVariables;
	
	public override Color SchemeColor {
		get {
			return new Color (0.11f, 1.0f, 0.59f);
		}
	}

	[InputPort("SpawnActions","The spawn actions that spawned the objects we wish to despawn.", false)]
	private SpawnStoryAction[] SpawnAction {
		get {
			return spawnActions;
		}
		set {
			spawnActions=value;
		}
	}

	public override void InitializeAction(bool repeated) {
		base.InitializeAction(repeated);

		// The null checks here only log. Execute skips the same null entries, so a broken link is
		// reported but never stops the other entries.
		for (int i = 0; i < spawnActions.Length; i++) {
			if (spawnActions[i] == null) {
				Debug.LogError("DespawnStoryAction has a null spawn action link at index " + i + ".", this);
			}
		}

		for (int i = 0; i < objectVariables.Length; i++) {
			if (objectVariables[i] == null) {
				Debug.LogError("DespawnStoryAction has a null object varialbe link at index " + i + ".", this);
			}
		}
	}
	
	public override void ExecuteAction() {
		base.ExecuteAction();

		for (int i = 0; i < spawnActions.Length; i++) {
			if (spawnActions[i] != null) {
				spawnActions[i].DespawnSpawned();
			}
		}

		for (int i = 0; i < objectVariables.Length; i++) {
			if (objectVariables[i] != null && objectVariables[i].Value != null) {
				// An object that came from a spawn action is despawned through that action, so the
				// action's own tracking stays in step. Only objects with no spawn action are
				// destroyed here, and their variable is then cleared.
				SpawnStoryAction spawnAction = objectVariables[i].SpawnAction;
				if (spawnAction != null) {
					spawnAction.DespawnSpawned();
				} else {
					Destroy(objectVariables[i].Value);
					objectVariables[i].Value = null;
				}
			}
		}
	}
}
