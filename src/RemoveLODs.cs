using UnityEngine;

/// <summary>
/// A simple class to remove all LODs from a game object. Note
/// this only works on objects not instantiated
/// </summary>
[ExecuteInEditMode]
public class RemoveLODs : MonoBehaviour
{
  /// <summary>
  /// Removes every LODGroup on this object and its children, then this component.
  /// </summary>
  void Start()
  {
    LODGroup[] lodGroups = this.GetComponentsInChildren<LODGroup>();

    int removedCount = 0;
    foreach(LODGroup group in lodGroups)
    {
      // DestroyImmediate is used because it also works in edit mode.
      DestroyImmediate(group);
      removedCount++;
    }

    Debug.Log("Removed " + removedCount + " LOD groups.");
    DestroyImmediate(this);
  }
}
