/*
 * Lists the groups a scene splits into, with their objects, LOD prefab and dependency names, plus
 * non-serialized properties for links, bounds, cost and spawned LOD.
 */
using UnityEngine;

public class SceneSplitSettings : MonoBehaviour
{
    [System.Serializable]
    public class SplitGroup
    {
        public string groupName;
        public GameObject[] gameObjects;
        public GameObject lodPrefab;
        public string[] groupDependencies;

        public ReferenceManager.Link[] links { get; set; }
        public Bounds GroupBounds { get; set; }
        public int Cost { get; set; }
        public GameObject SpawnedLOD { get; set; }
    }

    public SplitGroup[] groups;
}
