using UnityEngine;

/// <summary>
/// Per-creature tuning read by NemieOffset; move offsets shift the visual child, collision offsets
/// shift the sphere collider.
/// </summary>
public class NemieOffsetSettings : MonoBehaviour {
	///////////////// MOVEMENT OFFSET SETTINGS /////////////////
	public Transform offsetTransform = null;
	public float draggedMoveOffset = 0; //Travel up
	public float tossedMoveOffset = 0; //Travel down
	public float groundMoveOffset = 1f; //Travel up.
	public float groundCollisionOffset = 0.5f; //Move collider up.
	public float climbMoveOffset = 1f; //Travel toward wall
	public float climbCollisionOffset = 0.5f;  //Move collider toward wall.
}
