/*
 * Moves an object along a track and tints its body by a dirt value.
 */
using UnityEngine;

public class DirtyPig : MonoBehaviour
{
	public float			rotationSpeed	= 30.0f;
	public Renderer[]		bodyRenderers;
	
	public Track			CurrentPath			{ get; set; }
	public float			CurrentPathPosition { get; set; }
	public Vector3			CurrentDestination	{ get; set; }
	public float			Dirtyness			{ get; set; }
	public float			CurrentMovementSpeed{ get; internal set; }
	public bool				RotateByMovement	{ get; set; }

	void Start ()
	{
		Dirtyness = 1.0f;
		CurrentMovementSpeed = 0.0f;
		RotateByMovement = true;
	}

	/// <summary>
	/// Each frame it snaps to the track position, turns towards its motion, and writes the dirt
	/// value to the materials.
	/// </summary>
	void Update()
	{
		UpdatePathPosition();
		UpdateBodyDirtParameters();
	}

	private void UpdatePathPosition()
	{
		if (CurrentPath != null)
		{
			// Position comes from the track at CurrentPathPosition, which is set from outside and
			// may be fractional.
			Vector3 wp = CurrentPath.GetWorldPositionAtIndex(CurrentPathPosition);
	
			Vector3 deltaPos = (wp - transform.position);
			
			float lenDelta = deltaPos.magnitude;
			// The speed is taken from this frame's step, so 0.1 units in a 0.02 s frame gives 5
			// units per second.
			CurrentMovementSpeed = lenDelta / Time.deltaTime;
			
			// Below 0.02 units per second the rotation is left as it is, so a still pig keeps its
			// heading.
			if ( CurrentMovementSpeed > 0.02f && RotateByMovement)
			{
				Quaternion targetRotation = Quaternion.LookRotation(deltaPos.normalized);
				transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRotation, rotationSpeed * Time.deltaTime);
			}
			
			transform.position = wp;
		}
	}

	private void UpdateBodyDirtParameters()
	{
		if (bodyRenderers == null)
			return;
		if (bodyRenderers.Length == 0)
			return;
		
		// The clamp is written back, so values outside 0 to 1 are corrected.
		Dirtyness = Mathf.Clamp01(Dirtyness);
		foreach (Renderer renderer in bodyRenderers)
		{
			// Reading Renderer.material gives each renderer its own material instance to set.
			renderer.material.SetFloat("_BlendValue", Dirtyness);
		}
	}
}
