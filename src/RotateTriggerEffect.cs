/*
 * Swings the object between two Euler rotations while active, and holds it at RotateMin otherwise.
 */
using UnityEngine;

public class RotateTriggerEffect : TriggerBehaviour
{
    public Vector3 RotateMin;
    public Vector3 RotateMax;
    public float frequency = 1.0f;

    private bool isActive;
    private float activeTime;
    
	public override void OnEnter()
	{
        isActive = true;
    }
    
    public override void OnExit()
	{
        isActive = false;
    }
    
    public override void OnStay()
	{
    }
    
    private void Update()
	{
        if (isActive)
            activeTime += Time.deltaTime;
        else
            activeTime = 0.0f;

        // The sine is mapped from -1..1 to 0..1, so the blend starts at 0.5 and reaches RotateMax
        // when activeTime times frequency is pi/2.
        float rotateTime = isActive ? (Mathf.Sin(activeTime * frequency) + 1.0f) * 0.5f : 0.0f;

        Vector3 newRot = Vector3.Lerp(RotateMin, RotateMax, rotateTime);
        transform.rotation = Quaternion.Euler(newRot);
    }
}
