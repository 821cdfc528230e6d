/*
 * Makes an object bob up and down and sway in a slow horizontal circle around the position it had
 * when enabled, while adding a damped random spin. The offset is recomputed each frame from the
 * accumulated time instead of being added up, so the motion does not wander from the origin.
 * Re-enabling resets both the origin and the time.
 */
using UnityEngine;

public class FloatingObject : MonoBehaviour
{
    public bool ignoreXrotation = false;
    public bool ignoreYrotation = false;
    public bool ignoreZrotation = false;
    
    private float time = 0;
    public float floatingSpeedHeight = 1;
    public float floatingSpeedSides = 0.2f;
    public float floatingLengthHeight = 1;
    public float floatingLengthSides = 1;
    public float floatingRotateSpeed = 0.1f;

    public Vector3 spinAxis = Vector3.zero;
    public float rotationResistance = 0.98f;
    /// <summary>
    /// Rotation rate in degrees per second, scaled down each frame by rotationResistance and nudged
    /// by a random force.
    /// </summary>
    private Vector3 spinVelocity = Vector3.zero;

    private Vector3 originPosition = Vector3.zero;

    void OnEnable()
    {
        originPosition = transform.position;
        time = 0;
    }

    void Update()
    {
        float y = Mathf.Sin( time * floatingSpeedHeight ) * floatingLengthHeight;
        // x is the radius of the side motion, swinging between minus and plus floatingLengthSides.
        float x = Mathf.Sin( time * floatingSpeedSides ) * floatingLengthSides;
        // Wrapping to 0..2π keeps the angle small; cos and sin give the same values either way.
        float rot = Mathf.Repeat( time * floatingRotateSpeed, 2.0f * Mathf.PI );

        // The radius x is placed along the turning angle rot, so the object traces a circle whose
        // size itself swings.
        transform.position = originPosition + new Vector3( Mathf.Cos( rot ) * x, y, Mathf.Sin( rot ) * x );
        
        time += Time.deltaTime;

        // Damping is per frame, not per second: at 0.98 the spin loses 2% each frame, so it fades
        // faster at higher frame rates.
        this.spinVelocity *= this.rotationResistance;
        // A uniform random rotation turns spinAxis into a random direction of the same length; a
        // zero spinAxis adds no spin.
        Vector3 force = UnityEngine.Random.rotationUniform * this.spinAxis * Time.deltaTime;
        if(this.ignoreXrotation)
        {
          force.x = 0;
        }
        if(this.ignoreYrotation)
        {
          force.y = 0;
        }
        if(this.ignoreZrotation)
        {
          force.z = 0;
        }
        this.spinVelocity += force;
        this.transform.Rotate(this.spinVelocity * Time.deltaTime);
    }
}
