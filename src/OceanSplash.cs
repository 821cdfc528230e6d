/*
 * Drives one splash on an ocean material. Splash sets a target radius, strength and position. Each
 * frame Update writes them to _SplashParams while the target radius shrinks by 0.2 per second,
 * floored at zero, and the drawn radius moves toward it at up to 2 per second.
 */
using UnityEngine;

public class OceanSplash : MonoBehaviour
{
    public Renderer oceanRenderer;

    float splashDistanceDst;
    float splashMagnitude;
    float splashDistance;

    Vector3 splashPosition = Vector3.zero;

    public void Splash(Vector3 position, float size, float magnitude)
    {
        splashMagnitude = magnitude;
        splashDistanceDst = size;
        splashPosition = position;
    }

    void Update()
    {
        SetProperties();

        if (splashDistanceDst > 0)
        {
            splashDistanceDst -= 0.2f * Time.deltaTime;
            splashDistanceDst = Mathf.Clamp(splashDistanceDst, 0, splashDistanceDst);
        }

        splashDistance = Mathf.MoveTowards(splashDistance, splashDistanceDst, Time.deltaTime * 2f);
    }

    void SetProperties()
    {
        if (oceanRenderer != null)
        {
            Vector4 _splashParams = new Vector4(splashPosition.x, splashPosition.z, splashDistance, splashMagnitude);
            oceanRenderer.material.SetVector("_SplashParams", _splashParams);
        }
    }
}
