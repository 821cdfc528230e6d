/*
 * Destroys its game object once none of the particle systems found under it at Awake is still
 * playing.
 */
using UnityEngine;

public class ParticleDespawn : MonoBehaviour
{
    private ParticleSystem[] particleSystems;

	private void Awake ()
	{
        particleSystems = GetComponentsInChildren<ParticleSystem>();
	}
	
	// Update is called once per frame
	void Update ()
	{
        // Any playing system ends the check for this frame; if no systems were found, the object
        // is destroyed on its first Update.
        foreach (ParticleSystem ps in particleSystems)
        {
            if (ps.isPlaying)
            {
                return;
            }
        }

        Destroy(gameObject);
    }
}
