/*
 * On interaction, fires one randomly chosen animator trigger and spawns the particle prefab at
 * this object's position with the prefab's own rotation. It then returns whatever the base
 * handling returns.
 */
using UnityEngine;

public class InteractableAnimation : InteractibleObject
{
    public Animator animator;

    public string[] animationTriggers;

    public GameObject particleEffectPrefab;

    public override bool OnPlayerInteraction(GameObject playerObject, Vector3 interactPos)
    {
        if (animator != null && animationTriggers != null && animationTriggers.Length > 0)
        {
            string random = Utility.Random<string>(animationTriggers);
            animator.SetTrigger(random);
        }

        if (particleEffectPrefab != null)
        {
            GameObject gameObject = (GameObject) UnityEngine.Object.Instantiate(particleEffectPrefab, base.transform.position, particleEffectPrefab.transform.rotation);
        }
        return base.OnPlayerInteraction(playerObject, interactPos);
    }
}
