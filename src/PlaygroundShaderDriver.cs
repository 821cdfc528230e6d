using UnityEngine;

public class PlaygroundShaderDriver : MonoBehaviour
{
    public Vector3 wind; // An animation graph sets this value
    public float windFrequency; // Hz
    public Vector3 windSpatialFrequency; // The X, Y and Z values are the spatial frequency in the x, y, and z axes

    private float windPhase = 0.0f;
    private float snowTime1 = 0;
    private float snowTime2 = 0;

    void Awake()
    {
        windPhase = 0.0f;
        snowTime1 = 0;
        snowTime2 = 0;
    }

    void Update()
    {
        float dt = Time.deltaTime;

        // Ensure there isn't a wrapping error
        windPhase = Mathf.Repeat(windPhase + dt * windFrequency, 1.0f);

        // The phase stays in [0,1) and is turned into radians in w, for example 0.25 → π/2.
        Shader.SetGlobalVector("_Wind", new Vector4(wind.x, wind.y, wind.z, windPhase * 2.0f * Mathf.PI));
        Shader.SetGlobalVector("_Wind2", windSpatialFrequency);

        snowTime1 = Mathf.Repeat(snowTime1 + dt * 0.05f, 1.0f);
        // Snow period 1 lasts 20 s (1/0.05). Period 2 runs 1.5472 times faster, about 12.9 s, so
        // the two cycles drift apart instead of lining up.
        snowTime2 = Mathf.Repeat(snowTime2 + dt * 0.05f * 1.5472f, 1.0f);

        Shader.SetGlobalFloat("_SnowPeriod1", snowTime1);
        Shader.SetGlobalFloat("_SnowPeriod2", snowTime2);
    }
}
