/*
 * Chooses which prefab the inherited spawn logic creates by using an integer story variable as an
 * index into spawnOptions. The choice is made in InitializeAction when spawnInInitialize is set,
 * and in ExecuteAction otherwise, in both cases just before the base spawns.
 */
using UnityEngine;

public class SpawnIndexStoryAction : SpawnStoryAction
{
  public IntStoryVariable spawnIndex;
  public GameObject[] spawnOptions;

  public override void InitializeAction(bool repeated)
  {
    for (int i = 0; i < spawnOptions.Length; ++i)
    {
      if (spawnOptions[i] == null)
      {
        Debug.LogError($"SpawnIndexStoryAction has spawn option that is null on index {i}", this);
      }
    }

    if (spawnIndex != null)
    {
      if (spawnInInitialize)
      {
        int idx = spawnIndex.value;

        // With three options, index 2 selects the third entry. An index of -1 or 3 logs an error
        // and leaves the previous spawnPrefab in place.
        if (idx >= 0 && idx < spawnOptions.Length)
        {
          spawnPrefab = spawnOptions[idx];
        }
        else
        {
          Debug.LogError($"SpawnIndexStoryAction had index out of range: {idx}", this);
        }
      }
    }
    else
    {
      Debug.LogError($"SpawnIndexStoryAction didn't have spawn index variable set.", this);
    }

    // The base is called after spawnPrefab is set because, with spawnInInitialize, it spawns
    // during this call. spawnPrefab is only the fallback when no parameterPrefabs entry matches.
    base.InitializeAction(repeated);
  }

  public override void ExecuteAction()
  {
    if (spawnIndex != null && !spawnInInitialize)
    {
      int idx = spawnIndex.value;

      if (idx >= 0 && idx < spawnOptions.Length)
      {
        spawnPrefab = spawnOptions[idx];
      }
      else
      {
        Debug.LogError($"SpawnIndexStoryAction had index out of range: {idx}", this);
      }
    }

    base.ExecuteAction();
  }
}
