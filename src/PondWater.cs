/*
 * Animates one material slot of WaterRenderer each frame: the wave scale oscillates between
 * MinWaveScale and MaxWaveScale, the elapsed time is scaled by WaveMovingSpeed, and WaveAxis is
 * passed through unchanged.
 */
using UnityEngine;

public class PondWater : MonoBehaviour 
{
    public Renderer WaterRenderer;
    public int materialIndex;
    public float WaveMovingSpeed;
    public float MinWaveScale = 0.8f;
    public float MaxWaveScale = 1.2f;
    public float WaveChangeSpeed = 1;
    public Vector2 WaveAxis = Vector2.one;

	// Update is called once per frame
	void Update () 
    {
        // Maps the sine into the range 0 to 1. For example, a sine of 0 gives 0.5, which yields a
        // wave scale of 1.0 with the default bounds of 0.8 and 1.2.
        float factor = 0.5f + Mathf.Sin(Time.time * WaveChangeSpeed) * 0.5f;

        if (WaterRenderer != null)
        {

            // materialIndex must be a valid index into the renderer's materials array.
            Material material = WaterRenderer.materials[materialIndex];
            if (material != null)
            {

                material.SetFloat("_WaveScale", Mathf.Lerp(MinWaveScale, MaxWaveScale, factor));
                material.SetFloat("_ElapsedTime", Time.time * WaveMovingSpeed);
                material.SetVector("_WaveAxis", WaveAxis);
            }
        }
	}
}
