/*
 * On interaction, spawns the optional effect at the touch point, plays one randomly chosen clip
 * there and splashes any OceanSplash on the same object. It reports the interaction as handled
 * without running the base handling.
 */
using UnityEngine;

public class InteractEffect : InteractibleObject
{
    public GameObject spawnEffect;

    public AudioClip[] spawnClips;

    public override bool OnPlayerInteraction(GameObject playerObject, Vector3 interactPos)
    {
        if (spawnEffect != null)
        {
            Instantiate(spawnEffect, interactPos, Quaternion.identity);
        }

        if (spawnClips != null && spawnClips.Length > 0)
        {
            AudioClip clipAtPoint = Utility.Random<AudioClip>(spawnClips);
            if (clipAtPoint != null)
            {
                GlobalCustomSound.PlayClipAtPoint(clipAtPoint, interactPos, 1f, 10f, 250f, 93f, 1f, "global");
            }
        }

        OceanSplash component = gameObject.GetComponent<OceanSplash>();
        if (component != null)
        {
            component.Splash(interactPos, 1.5f, 6f);
        }
        return true;
    }
}
