/*
 * Starts a particle system and its children on trigger, and reports done once it stops playing.
 */
using UnityEngine;

public class TriggerPlayParticles : BaseTrigger
{
    public ParticleSystem particles;

    protected override void OnTriggered()
    {
        particles.Play(true);
    }

    public override bool IsTriggerDone()
    {
        return !particles.isPlaying;
    }
}
