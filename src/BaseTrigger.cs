using UnityEngine;

/// <summary>
/// Trigger behaviour for all trigger actions
/// </summary>
public abstract class BaseTrigger : MonoBehaviour
{
    // Called on trigger
    protected abstract void OnTriggered();

    // Gets whether this trigger is done
    public abstract bool IsTriggerDone();

    /// <summary>
    /// Triggers the object
    /// </summary>
    public void Trigger()
    {
        // Each call re-runs OnTriggered; nothing here stops repeat triggering while one is
        // running.
        OnTriggered();
    }
}
