using UnityEngine;

/// <summary>
/// A simple class to remove all colliders from a game object. Note
/// this only works on objects not instantiated
/// </summary>
[ExecuteInEditMode]
public class RemoveColliders : MonoBehaviour
{
  /// <summary>
  /// Removes every collider on this object and its children, then this component.
  /// </summary>
  void Start()
  {
    Collider[] colliders = this.GetComponentsInChildren<Collider>();
    int removedCount = 0;
    foreach(Collider col in colliders)
    {
      // DestroyImmediate is used because it also works in edit mode.
      DestroyImmediate(col);
      removedCount++;
    }

    Debug.Log("Removed " + removedCount + " colliders.");
    DestroyImmediate(this);
  }	
}
