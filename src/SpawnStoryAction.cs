/*
 * Instantiates a prefab chosen by the active player character's type or by
 * DisplayTextStoryAction's text, places it, and registers its StoryAgent with the parent area.
 * With spawnInInitialize, the object is created inactive during InitializeAction and activated on
 * execute. Otherwise it is created active at execute. spawnedObj carries the instance between
 * calls until DespawnSpawned destroys it. A non-empty spawnedID is registered through
 * StoryActionArea, and this action releases that ID only if the registration reported ownership.
 */
using UnityEngine;

public class SpawnStoryAction : StoryAction
{
  public bool spawnInInitialize = true;
  public string spawnedID;
  public GameObject spawnPrefab;
  public ParameterPrefab[] parameterPrefabs;
  public Vector3 spawnScale = Vector3.one;
  public Transform spawnTransform;
  public bool useSpawnTransformParent = false;
  public GameObjectVariable objectVariable;
  /// <summary>
  /// Cleared when a new object spawns and set only at the end of ExecuteAction, so IsActionDone
  /// holds from execution until deinitialization.
  /// </summary>
  private bool hasSpawned = false;
  protected GameObject spawnedObj;
  /// <summary>
  /// Holds what ObjectSpawned returned. Only when this is true does DespawnSpawned release
  /// spawnedID.
  /// </summary>
  private bool ownSpawnedObject;

  public override Color SchemeColor { get { return new Color(0.11f, 0.53f, 1.0f); } }

  [System.Serializable]
  public class ParameterPrefab
  {
    /// <summary>
    /// CurrentCharacter entries compare typeString case-sensitively with the active character's toy
    /// type name. Other kinds compare it case-insensitively with
    /// DisplayTextStoryAction.OtherTextString.
    /// </summary>
    public ParameterType paramType;
    public string typeString;
    public GameObject prefab;
  }

  public enum ParameterType
  {
    CurrentCharacter,
    Other,
    OtherCharacter
  }

  public override void InitializeAction(bool repeated)
  {
    for (int i = 0; i < parameterPrefabs.Length; ++i)
    {
      if (parameterPrefabs[i].prefab == null)
      {
        Debug.LogError($"SpawnStoryAction missing character prefab at index {i}", this);
      }
    }

    if (spawnInInitialize)
    {
      SpawnObject(true);
    }
  }

  public override void ExecuteAction()
  {
    if (!spawnInInitialize)
    {
      SpawnObject(false);
    }
    else if (spawnedObj != null)
    {
      spawnedObj.SetActive(true);
    }

    // The variable receives spawnedObj even when it is null because no prefab was found.
    if (objectVariable != null)
    {
      objectVariable.Value = spawnedObj;
      objectVariable.SpawnAction = this;
    }

    hasSpawned = true;
  }

  public override bool IsActionDone()
  {
    return hasSpawned;
  }

  public override void DeinitializeAction(bool reset = false)
  {
    DespawnSpawned();
    hasSpawned = false;
    base.DeinitializeAction(reset);
  }

  /// <summary>
  /// The first entry whose text matches decides the result. If its prefab is null, the loop breaks
  /// and spawnPrefab is returned, so later matching entries are ignored. When OtherTextString is
  /// null, only CurrentCharacter entries can match.
  /// </summary>
  private GameObject GetPrefab(Toys.ToyType toyType)
  {
    if (parameterPrefabs != null)
    {
      string characterName = DisplayTextStoryAction.OtherTextString;

      for (int i = 0; i < parameterPrefabs.Length; ++i)
      {
        if (parameterPrefabs[i].paramType == ParameterType.CurrentCharacter)
        {
          if (parameterPrefabs[i].typeString == toyType.ToString())
          {
            if (parameterPrefabs[i].prefab != null)
            {
              return parameterPrefabs[i].prefab;
            }

            break;
          }
        }
        else if (characterName != null)
        {
          if (parameterPrefabs[i].typeString.ToUpper() == characterName.ToUpper())
          {
            if (parameterPrefabs[i].prefab != null)
            {
              return parameterPrefabs[i].prefab;
            }

            break;
          }
        }
      }
    }

    return spawnPrefab;
  }

  private void SpawnObject(bool spawnInactive)
  {
    var info = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();

    GameObject prefab = GetPrefab(info.characterType);

    if (prefab != null)
    {
      spawnedObj = GameObject.Instantiate(prefab) as GameObject;

      if (spawnInactive)
      {
        spawnedObj.SetActive(false);
      }

      // A new instance does not count as done until ExecuteAction runs.
      hasSpawned = false;

      // An empty spawnedID skips the area-wide registration, and ownership stays false.
      if (spawnedID.Length > 0)
      {
        ownSpawnedObject = StoryActionArea.ObjectSpawned(spawnedID, spawnedObj);
      }

      if (spawnTransform != null)
      {
        if (useSpawnTransformParent)
        {
          // When parented, the object follows spawnTransform afterwards. The other branch copies
          // the world pose only once.
          spawnedObj.transform.parent = spawnTransform;
          spawnedObj.transform.localPosition = Vector3.zero;
          spawnedObj.transform.localRotation = Quaternion.identity;
        }
        else
        {
          spawnedObj.transform.position = spawnTransform.position;
          spawnedObj.transform.rotation = spawnTransform.rotation;
        }
      }

      // Scale is applied after parenting, so when parented it is relative to spawnTransform.
      spawnedObj.transform.localScale = spawnScale;

      // Inactive children are included because the object may still be inactive here.
      var actor = spawnedObj.GetComponentInChildren<StoryAgent>(true);

      if (actor != null)
      {
        parentActionArea.AddStoryAgent(actor);
      }
    }
    else
    {
      Debug.LogWarning("SpawnStoryAction requires a prefab to spawn!", this);
    }
  }

  /// <summary>
  /// With nothing spawned, only the field is cleared. Otherwise the agent added in SpawnObject is
  /// removed before the object is destroyed.
  /// </summary>
  public void DespawnSpawned()
  {
    if (spawnedObj != null)
    {
      var actor = spawnedObj.GetComponentInChildren<StoryAgent>(true);

      if (actor != null)
      {
        parentActionArea.RemoveStoryAgent(actor);
      }

      if (ownSpawnedObject)
      {
        StoryActionArea.ObjectDespawned(spawnedID);
        ownSpawnedObject = false;
      }

      Destroy(spawnedObj);
    }

    spawnedObj = null;
  }
}
