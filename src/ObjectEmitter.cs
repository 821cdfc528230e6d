/*
 * Drops copies of one prefab onto the ground along the path of a moving transform, one every
 * objectSpawnDistance of travel, parented under objectBase. Update walks the path since
 * lastPosition, raycasts down at each step and carries the unused remainder into the next frame.
 * RandomizeObject chooses which prefab to use, and RemoveAll clears the dropped copies.
 */
using UnityEngine;

public class ObjectEmitter : MonoBehaviour
{
    public Transform objectBase;
    public LayerMask hitLayers;
    public float objectLifetime = 60f;

    public GameObject[] prefabs;
    private int currentObject;

    public float objectSpawnDistance = 1;
    public float objectSpread = 0f;

    int lastObject = -1;

    Vector3 lastPosition = Vector3.zero;

    void Start()
    {
        RandomizeObject();
    }
    void OnEnable()
    {
        // Starting from the current position stops a burst of spawns over the distance moved while
        // the component was disabled.
        lastPosition = transform.position;
    }
    void Update()
    {
        Vector3 diff = transform.position - lastPosition;
        float magnitude = diff.magnitude;

        if (magnitude != 0)
        {
            diff /= magnitude;
        }

        float lastDistance = 0;

        // Example: with spacing 1 and a move of 2.5 units, copies spawn at 1 and 2 and 0.5 is left
        // over. A step whose raycast misses still uses up its distance.
        while (magnitude > objectSpawnDistance)
        {
            lastDistance += objectSpawnDistance;
            magnitude -= objectSpawnDistance;

            Vector3 spawnPosition = lastPosition + diff * lastDistance;
            RaycastHit hit;

            float ransvis = Random.Range(-objectSpread, objectSpread);

            Vector3 newRay = spawnPosition + new Vector3(ransvis, 5f, 0);
            if (Physics.Raycast(newRay, Vector3.down, out hit, 10f, hitLayers) == false)
            {
                continue;
            }
            GameObject newObject = Instantiate(prefabs[currentObject], hit.point, Quaternion.identity);
            newObject.transform.parent = objectBase;

        }

        // Pulling lastPosition back by the remainder keeps the spacing even across frames.
        lastPosition = transform.position - (diff * magnitude);
    }

    public void RandomizeObject()
    {
        // if no object prefabs then index should be 0
        if (prefabs.Length <= 1)
        {
            currentObject = 0;
        }
        // this is the first object, just randomize
        else if (lastObject == -1)
        {
            currentObject = Random.Range(0, prefabs.Length);
        }
        else
        {
            // Picks from one index fewer and shifts past the last pick, so the same prefab never
            // comes twice in a row. With 3 prefabs and last 1, a pick of 0 stays 0 and a pick of 1
            // becomes 2.
            currentObject = Random.Range(0, prefabs.Length - 1);
            if (currentObject >= lastObject)
            {
                currentObject++;
            }
        }

        lastObject = currentObject;
    }

    public void RemoveAll()
    {
        // loop over the grow pieces, kill them all!
        if (objectBase.childCount > 0)
        {
            for (int i = 0; i < objectBase.childCount; i++)
            {
                Transform c = objectBase.GetChild(i);

                SpawnGrow grow = c.GetComponent<SpawnGrow>();
                if (grow != null)
                {
                    grow.DestoryMe();
                    continue;
                }
                Destroy(c.gameObject);
            }
        }
    }
}
