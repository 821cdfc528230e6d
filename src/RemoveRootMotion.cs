using UnityEngine;

/// <summary>
/// A simple class to disable root motion on all used animators of a game object. Note
/// this only works on objects not instantiated
/// </summary>
[ExecuteInEditMode]
public class RemoveRootMotion : MonoBehaviour
{
  /// <summary>
  /// Turns off root motion on Animators that have a controller, then removes this component.
  /// </summary>
  void Start()
  {
    Animator[] animators = this.GetComponentsInChildren<Animator>();
    foreach(Animator anim in animators)
    {
      if(anim.runtimeAnimatorController != null && anim.applyRootMotion)
      {
        anim.applyRootMotion = false;
        // The Animator is passed as context so the log entry points to it.
        Debug.LogWarning("Disabled root motion: " + anim.name, anim);
      }
    }

    DestroyImmediate(this);
  }
}
