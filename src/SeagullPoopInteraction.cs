/*
 * On player interaction, spawns the poop prefab at this object's position with the prefab's own
 * rotation, then returns the base handling's result.
 */
using UnityEngine;

public class SeagullPoopInteraction : InteractibleObject
{
    public GameObject poopPrefab;

    public override bool OnPlayerInteraction(GameObject playerObject, Vector3 interactPos)
    {
        if (poopPrefab != null)
        {
            Instantiate(poopPrefab, transform.position, poopPrefab.transform.rotation);
        }

        return base.OnPlayerInteraction(playerObject, interactPos);
    }
}
