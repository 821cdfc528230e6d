/*
 * Turns an agent toward a point each frame after execution, at a fixed angular speed. It stops
 * when every enabled criterion is met: elapsed time, angle below a limit, or quaternion dot above
 * a threshold. The player can be the target, the agent, or both, resolved at initialize.
 */
using UnityEngine;

public class LookAtPointStoryAction : StoryAction {
	public Transform lookAtPoint;
	public bool ignoreY;
	
	public bool rotatePlayer;
	public GameObject storyAgent;
	
	public float rotationSpeed = 50f;
	public bool timeControlled = true;
	public float activeTime = 3f;
	private float activeTimer = 0f;
	public bool lookAtPlayer;
	
	public bool deltaAngleControlled;
	public float minDelta = 15f;
	
	public bool dotProductControlled;
	public float dotProductTreshold = 0.1f;
	
	private bool doneRotating = false;
	
	public override void InitializeAction (bool repeated) {
		// lookAtPlayer and rotatePlayer override the inspector fields with the active character.
		if (lookAtPlayer)
		{
			PlayerManager.SpawnedCharacterInfo spawnedchar = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
			lookAtPoint = spawnedchar.characterObject.transform;
		}
		
		if (rotatePlayer)
		{
			PlayerManager.SpawnedCharacterInfo spawnedchar = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
			storyAgent = spawnedchar.characterObject;
		}
		
		// Without a target, the agent turns toward this action's own object.
		if (lookAtPoint == null) {
			lookAtPoint = transform;
		}
		
		if (storyAgent == null) {
			Debug.LogWarning("LookAtPointStoryAction doesn't have a agent to rotate.", this);
		}
	}
	
	public override void DeinitializeAction (bool reset=false) {
		activeTimer = 0.0f;
		doneRotating = false;
		
		base.DeinitializeAction(reset);
	}
	
	private void Update () {
		if (ActionActive && ActionWasExecuted && !doneRotating) {
			Vector3 delta = lookAtPoint.position - storyAgent.transform.position;
			if (ignoreY) {
				delta.y = 0;
			}
			
			bool doneTime = false;
			bool doneDelta = false;
			bool doneDot = false;
			
			// A zero offset skips rotation, so the angle and dot checks cannot succeed on that
			// frame.
			if (delta.magnitude > 0f)
			{
				Quaternion targetRotation=Quaternion.LookRotation( delta.normalized );
				// The step is rotationSpeed degrees per second. At the default 50 and 0.02 s per
				// frame, that is 1 degree per frame.
				storyAgent.transform.rotation=Quaternion.RotateTowards(storyAgent.transform.rotation, targetRotation, rotationSpeed*Time.deltaTime);
				
				if (deltaAngleControlled) {
					float angleDelta = Quaternion.Angle(storyAgent.transform.rotation, targetRotation);
					doneDelta = angleDelta < minDelta;
				}
				
				if (dotProductControlled) {
					// |dot| nears 1 as the agent lines up (q and -q are the same rotation).
					float dotProd = Quaternion.Dot(storyAgent.transform.rotation, targetRotation);
					// With the default 0.1, the agent counts as aligned once |dot| exceeds 0.9.
					doneDot = Mathf.Abs(dotProd) > 1f - dotProductTreshold;
				}
			}
			
			if (timeControlled) {
				activeTimer+=Time.deltaTime;
				if (activeTimer >= activeTime) {
					doneTime = true;
				}
			}
			
			// Each enabled criterion that is still unmet keeps the rotation going. With time and
			// angle both enabled, both must pass. With none enabled, the rotation finishes on its
			// first frame.
			bool checkTime = !doneTime && timeControlled;
			bool checkAngle = !doneDelta && deltaAngleControlled;
			bool checkDot = !doneDot && dotProductControlled;
			
			doneRotating = !checkTime && !checkAngle && !checkDot;
		}
	}
	
	/// <summary>
	/// Restarts the timer so that a repeated execute rotates again.
	/// </summary>
	public override void ExecuteAction () {
		activeTimer = 0.0f;
		doneRotating = false;
	}
	
	public override bool IsActionDone () {
		return doneRotating;
	}
	
	private void OnDrawGizmosSelected() {
		if (lookAtPoint != null)
		{
			Gizmos.color=Color.blue;
			Gizmos.DrawSphere ( lookAtPoint.position , 0.1f);
		}
	}
}
