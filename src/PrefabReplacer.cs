using UnityEngine;

/// <summary>
/// A helper class to replace "dummy" game objects with given prefab that match
/// the name. Note the resulting game object will take on all the transform attributes,
/// but will loose out on mesh filter, mesh renderer, box collider, and any other components
/// that may have come on the original game object. This is useful in separating assets
/// so you can enforce not being able to copy and paste certain game objects.
/// </summary>
public class PrefabReplacer : MonoBehaviour
{
  //DO NOT MODIFY unless you know what you're doing and modifying it in 
  //the editor
  
  //Do not use game object names that have weird metadata, like
  //(X) or (X, D) since this will only match exact names.
  public string replaceName;
  /// <summary>
  /// Prefab meant to replace the object whose name exactly matches replaceName; nothing here does
  /// the replacing.
  /// </summary>
  public GameObject prefab;
}
