/*
 * Starts and stops an optional drag particle effect, including its child systems, in response to
 * nemie events; when no effect is assigned, every method does nothing.
 */
using UnityEngine;

public class NemieParticleController : MonoBehaviour {
	public ParticleSystem dragParticleEffect;

	void Awake () {
		if(dragParticleEffect != null)
		{
			dragParticleEffect.Stop(true);
		}
	}

	void Update () {
	
	}

	public void OnDragged()
	{
		if(dragParticleEffect != null)
		{
			dragParticleEffect.Play(true);
		}
	}

	public void OnIdle()
	{
		if(dragParticleEffect != null)
		{
			dragParticleEffect.Stop(true);
		}
	}

	public void OnNemieSnapped()
	{
		if(dragParticleEffect != null)
		{
			dragParticleEffect.Play(true);
		}
	}

	public void OnNFCScanned()
	{
		if(dragParticleEffect != null)
		{
			dragParticleEffect.Play(true);
		}
	}
}
