/*
 * At Start, instantiates the prefab as a child, positioned by the prefab's own local transform or
 * by the inspector values. It then fades out its ColorFadeInOut children and records each
 * ParticleSystem's playOnAwake flag. ResetObject later restores that starting state.
 */
using UnityEngine;

public class SpawnObject : MonoBehaviour {
    public GameObject prefab;
    public Vector3 localPosition=Vector3.zero;
    public Vector3 localRotation = Vector3.zero;
    public Vector3 localScale =Vector3.one;
    public bool usePrefabLocalOffset;
    private ParticleSystem[] particleSystems;
    private ColorFadeInOut[] colorFaders;
    private bool[] particlesEnabled;

    // Use this for initialization
    void Start () {
	    if (prefab != null)
	    {
	        GameObject newObj = Instantiate(prefab);
            PositionObject(newObj);

            colorFaders = newObj.GetComponentsInChildren<ColorFadeInOut>();

	        for (int i = 0; i < colorFaders.Length; i++)
	        {
	            colorFaders[i].FadeOut();
	        }

            particleSystems = newObj.GetComponentsInChildren<ParticleSystem>();

            particlesEnabled = new bool[particleSystems.Length];
            for (int i = 0; i < particleSystems.Length; i++)
            {
                // playOnAwake serves as each system's default on/off state for ResetObject.
                particlesEnabled[i] = particleSystems[i].main.playOnAwake;
            }
	    }


	}

	private void PositionObject(GameObject spawnedObj)
	{
	    // Reads the instance's local transform before parenting, because assigning the parent
	    // keeps the world pose and changes the local values. The original values are then written
	    // back.
	    if (usePrefabLocalOffset)
	    {
	        Vector3 pos = spawnedObj.transform.localPosition;
	        Quaternion rotation = spawnedObj.transform.localRotation;
	        Vector3 scale = spawnedObj.transform.localScale;

	        spawnedObj.transform.parent = transform;
	        spawnedObj.transform.localPosition = pos;
	        spawnedObj.transform.localRotation = rotation;
	        spawnedObj.transform.localScale = scale;
        }
        else
	    {
	        spawnedObj.transform.parent = transform;
	        spawnedObj.transform.localPosition = localPosition;
	        spawnedObj.transform.localRotation = Quaternion.Euler(localRotation);
	        spawnedObj.transform.localScale = localScale;
	    }
    }

   /// <summary>
   /// Returns the spawned object to its starting look. Systems that play on awake are started if
   /// idle, the others are stopped if playing, and every fader fades out again. Destroyed systems
   /// are skipped, and nothing happens if Start spawned nothing.
   /// </summary>
   public void ResetObject()
   {
       if (particleSystems != null)
       {
           for (int i = 0; i < particleSystems.Length; i++)
           {
               if (particleSystems[i] != null)
               {
                   if (particlesEnabled[i])
                   {
                       if (!particleSystems[i].isPlaying)
                           particleSystems[i].Play();
                   }
                   else
                   {
                       if (particleSystems[i].isPlaying)
                           particleSystems[i].Stop();
                   }
               }
           }
       }	   
        if (colorFaders != null)
        {
	        for (int i = 0; i < colorFaders.Length; i++)
	        {
	            colorFaders[i].FadeOut();
	        }
        }
    }
}
