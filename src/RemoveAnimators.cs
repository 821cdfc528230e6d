using UnityEngine;

/// <summary>
/// A simple class to remove all unused animators from a game object. Note
/// this only works on objects not instantiated
/// </summary>
[ExecuteInEditMode]
public class RemoveAnimators : MonoBehaviour
{
  /// <summary>
  /// Removes Animators with no controller from this object and its children, then removes this
  /// component.
  /// </summary>
  void Start()
  {
    Animator[] animators = this.GetComponentsInChildren<Animator>();
    int removedCount = 0;
    int keptCount = 0;
    foreach(Animator anim in animators)
    {
      if(anim.runtimeAnimatorController == null)
      {
        // DestroyImmediate is used because it also works in edit mode.
        DestroyImmediate(anim);
        removedCount++;
      }
      else
      {
        keptCount++;
      }
    }

    Debug.Log("Removed " + removedCount + " unused animators and saved " + keptCount + " used animators.");
    // Removing itself means the cleanup runs once per Start.
    DestroyImmediate(this);
  }	
}
