/*
 * Builds a Nemie object hidden during initialization and reveals it when executed. SpawnNemie
 * creates the registered base "Nemie" prefab, places and scales it, and copies this action's
 * configuration onto its Nemie component. It then attaches a letter-specific child prefab and
 * deactivates the result. ExecuteAction activates the object and places it again.
 * DeinitializeAction destroys the instance, so a ResetExecute, which deinitializes and then
 * initializes, builds a fresh one.
 */
using UnityEngine;

public class SpawnNemieStoryAction : StoryAction
{
  public Transform spawnTransform;
  public string nemieCharacter = "A";
  public Vector3 spawnScale = Vector3.one;
  public PathConnector nemieStartPath;
  public bool overrideSettings;
  public Nemie.Settings nemieSettings;
  public bool startPhysicallyActive = false;
  public float physicsTime = 2.0f;
  public Vector3 startVelocity = Vector3.zero;
  public Vector3 startAngularVelocity = Vector3.zero;

  public Nemie.ReadyCondition nemieReadyCondition;
  public float nemieReadyDelay = 5.0f;
  public float nemieSpawnSoundDelay = 1.0f;

  /// <summary>
  /// Set only by ExecuteAction, so the action reports done right after executing, whether or not
  /// anything was spawned.
  /// </summary>
  private bool hasSpawned = false;
  protected GameObject spawnedObj;

  public override Color SchemeColor { get { return new Color(0.11f, 0.53f, 1.0f); } }

  public override void InitializeAction(bool repeated)
  {
    hasSpawned = false;
    SpawnNemie();
  }

  public override void ExecuteAction()
  {
    if (spawnedObj != null)
    {
      spawnedObj.SetActive(true);

      // The pose is applied again here so that any movement of spawnTransform since initialization
      // is picked up.
      if (spawnTransform != null)
      {
        spawnedObj.transform.position = spawnTransform.position;
        spawnedObj.transform.rotation = spawnTransform.rotation;
      }
    }

    hasSpawned = true;
  }

  public override bool IsActionDone()
  {
    return hasSpawned;
  }

  public override void DeinitializeAction(bool reset = false)
  {
    if (spawnedObj != null)
    {
      Destroy(spawnedObj);
      spawnedObj = null;
    }

    hasSpawned = false;

    base.DeinitializeAction(reset);
  }


  private void SpawnNemie()
  {
    GameObject baseNemiePrefab = PrefabRegister.Find("Nemie");

    if (baseNemiePrefab != null)
    {
      spawnedObj = GameObject.Instantiate(baseNemiePrefab) as GameObject;

      if (spawnTransform != null)
      {
        spawnedObj.transform.position = spawnTransform.position;
        spawnedObj.transform.rotation = spawnTransform.rotation;
      }

      spawnedObj.transform.localScale = spawnScale;

      Nemie nemie = spawnedObj.GetComponent<Nemie>();

      if (nemie != null)
      {
        nemie.nemieReadyCondition = nemieReadyCondition;
        nemie.nemieReadyDelay = nemieReadyDelay;
        nemie.nemieSpawnSoundDelay = nemieSpawnSoundDelay;
        nemie.nemieCharacter = nemieCharacter;
        nemie.startPath = nemieStartPath;

        // Without overrideSettings, the settings already on the prefab's Nemie component are kept.
        if (overrideSettings)
        {
          nemie.settings = nemieSettings;
        }

        // parentStageIndex stays -1 until SetParentActionArea has been called on this action.
        nemie.StageIndex = parentStageIndex;
        nemie.ParentArea = parentActionArea;

        if (startPhysicallyActive)
        {
          nemie.SetFalling(physicsTime, startVelocity, startAngularVelocity);
        }
      }

      // With nemieCharacter "a", the lookup key becomes "Nemie-A".
      GameObject nemiePrefab = PrefabRegister.Find(string.Format("Nemie-{0}", nemieCharacter.ToUpper()));

      if (nemiePrefab != null)
      {
        GameObject child = GameObject.Instantiate(nemiePrefab) as GameObject;
        // The child gets an identity local pose, so it sits exactly on the root and inherits
        // spawnScale from it.
        child.transform.parent = spawnedObj.transform;
        child.transform.localPosition = Vector3.zero;
        child.transform.localRotation = Quaternion.identity;
        child.transform.localScale = Vector3.one;
      }
      else
      {
        Debug.LogError("Unable to find nemie prefab for letter: " + nemieCharacter.ToUpper());
      }

      // The object is deactivated only after the child is attached, so the whole hierarchy stays
      // hidden until ExecuteAction.
      spawnedObj.SetActive(false);
    }
    else
    {
      Debug.LogError("Unable to find base nemie prefab.");
    }
  }
}
