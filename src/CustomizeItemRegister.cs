using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Registers prefabs by name in a static map shared by every register in the scene.
/// </summary>
public class CustomizeItemRegister : MonoBehaviour {

    public GameObject[] registerPrefabs;

    private static Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

    void Awake() {
        foreach (var prefab in registerPrefabs) {
            if (prefab != null) {
                // A later prefab with the same name replaces an earlier one.
                prefabs[prefab.name] = prefab;
            }
        }
    }

    /// <summary>
    /// Returns null for names that were never registered.
    /// </summary>
    public static GameObject FindPrefab(string prefabName) {
        GameObject prefab;
        if (prefabs.TryGetValue(prefabName, out prefab)) {
            return prefab;
        }
        return null;
    }
}
