using UnityEngine;
using System.Collections.Generic;

public class PrefabRegister : MonoBehaviour
{
    // The prefabs that will be registered on game load
    //
    // Load 'Assets/Scenes/Registry/PrefabRegister.unity' and each prefab to register with
    // this array with the 'Assets/Scripts/Debug/RegisterHelper.cs' script (right-click
    // the 'RegisterHelper' prefab game object and select 'Edit Script' to edit).
    public GameObject[] prefabs;

    void Awake()
    {
        // Prefabs are keyed by object name, so a later duplicate name overwrites an earlier one. A
        // null entry throws.
        for (int i = 0; i < prefabs.Length; ++i)
        {
            string prefabName = prefabs[i].name;
            prefabMap[prefabName] = prefabs[i];
        }
    }

    public static GameObject Find(string prefabName)
    {
        GameObject prefab;
        if (prefabMap.TryGetValue(prefabName, out prefab))
        {
            return prefab;
        }
        return null;
    }

    // Map of all prefabs that can be found at run time.
    static Dictionary<string, GameObject> prefabMap = new Dictionary<string, GameObject>();
}
