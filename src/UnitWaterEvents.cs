using UnityEngine;

/// <summary>
/// Detects whether a unit goes into or out of water.
/// </summary>
public class UnitWaterEvents : MonoBehaviour
{
    /// <summary>
    /// Water splash sounds
    /// </summary>
    public AudioClip[] waterSplashSounds;

    /// <summary>
    /// Water splash prefab
    /// </summary>
	public GameObject waterSplashPrefab;

    /// <summary>
    /// Radius for checking water
    /// </summary>
    public float checkRadius = 0.7f;

    // Maximum velocity that will change the volume of the sound
    public float maximumIncomingVelocity = 15f;

    /// <summary>
    /// The maximum volume to play the water splash at
    /// </summary>
    public float waterSplashVolume = 1f;

    private bool wasUnderWater = false;
    private Vector3 lastPosition = Vector3.zero;

	void Start ()
    {
        lastPosition = transform.position;
        wasUnderWater = MapUtility.IsUnderWater(lastPosition, checkRadius);

        // Warn about any null references
        for(int i = 0; i < waterSplashSounds.Length; ++i)
        {
            if(waterSplashSounds[i] == null)
            {
                Debug.LogWarning("A water splash sound is set to null at index " + i + "!", this);
            }
        }
	}

    /// <summary>
    /// Runs in LateUpdate so the position reflects this frame's movement. A zero deltaTime gives an
    /// infinite or NaN velocity.
    /// </summary>
    void LateUpdate()
    {
        // Manually calculate velocity
        var diff = transform.position - lastPosition;
        var velocity = diff / Time.deltaTime;

        lastPosition = transform.position;

        float waterLevel;
        // Leaving water only re-arms the splash; nothing plays on exit.
        if(MapUtility.IsUnderWater(lastPosition, checkRadius, out waterLevel))
        {
            if(wasUnderWater == false)
            {
                wasUnderWater = true;
                PlayWaterSplash(velocity, waterLevel);
            }
        }
        else if(wasUnderWater)
        {
            wasUnderWater = false;
        }
    }

    /// <summary>
    /// Plays a splash when going into the water
    /// </summary>
    private void PlayWaterSplash(Vector3 velocity, float waterLevel)
    {
        Vector3 v;
        float force = 0f;

        // If a non-kinematic rigidbody is attached, use its velocity instead of the given velocity
        if (GetComponent<Rigidbody>() != null && GetComponent<Rigidbody>().isKinematic == false)
        {
            v = GetComponent<Rigidbody>().velocity;
        }
        else
        {
            v = velocity;
        }

        force = v.magnitude;

        // Volume scales with speed: at the default 15, a speed of 7.5 plays at half
        // waterSplashVolume, and 15 or more at full volume.
        float power = Mathf.Clamp01(force / maximumIncomingVelocity);

        if(waterSplashSounds != null && waterSplashSounds.Length > 0)
        {
            // Choose random clip and play it
            var clip = Utility.Random<AudioClip>(waterSplashSounds);
            if(clip != null)
                GlobalCustomSound.PlayClipAtPoint(clip, transform.position, waterSplashVolume * power, 10f, 250f, 93f, 1f, "global");
        }

        // Spawn prefab
        if (waterSplashPrefab != null)
        {
            // Update water splash position to water level
            Vector3 p = transform.position;
            // The splash spawns at the water surface height under the unit, with the prefab's own
            // rotation.
            p.y = waterLevel;

            Instantiate(waterSplashPrefab, p, waterSplashPrefab.transform.rotation);
        }
    }
}
