/*
 * Gives empty handlers for six feeding-related events, so these calls reach this object and do
 * nothing.
 */
using UnityEngine;

public class IgnoreFeedingEvents : MonoBehaviour
{
    private void FinishedEatingEvent()
    {
    }

    private void DespawnFoodEvent()
    {
    }

    private void StartEatParticlesEvent()
    {
    }

    private void StopEatParticlesEvent()
    {
    }

    private void AttachFoodEvent()
    {
    }

    private void BeginEatingEvent()
    {
    }
}
