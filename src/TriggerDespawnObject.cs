using UnityEngine;

/// <summary>
/// Trigger behaviour for despawning spawned objects
/// </summary>
public class TriggerDespawnObject : BaseTrigger
{
    // Referenced spawn ID
    public string spawnID;

    // Called on trigger
    protected override void OnTriggered()
    {
        // Destroys only when the ID resolves to an object, and reports the despawn to
        // StoryActionArea before destroying it.
        if (string.IsNullOrEmpty(spawnID) == false)
        {
            var obj = StoryActionArea.FindObject(spawnID);
            if (obj != null)
            {
                StoryActionArea.ObjectDespawned(spawnID);
                Object.Destroy(obj);
            }
        }
    }

    // Gets whether this trigger is done
    public override bool IsTriggerDone()
    {
        // The effect is immediate, so it always reports done.
        return true;
    }
}
