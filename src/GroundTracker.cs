using System;
using UnityEngine;

/// <summary>
/// Reports the kind of ground under the unit, for step and landing effects. Every raycastTimer
/// seconds it casts down and reads the ground object's tag as a GroundTypes name (e.g. "Grass",
/// "Sand"); an untyped tag or no ground gives Unknown.
/// </summary>
public class GroundTracker : MonoBehaviour
{
	private const float RayStartHeight = 1f;
	private const float RayLength = 3f;

	/// <summary>
	/// Seconds between ground checks.
	/// </summary>
	public float raycastTimer = 0.1f;

	private GroundTypes groundType = GroundTypes.Unknown;
	private float timer;

	public GroundTypes GroundType
	{
		get { return groundType; }
	}

	private void Update()
	{
		timer -= Time.deltaTime;
		if (timer <= 0f)
		{
			timer = raycastTimer;
			UpdateGroundType();
		}
	}

	private void UpdateGroundType()
	{
		// A tracker on the model of a player must not find the player's own colliders.
		RenvoVex.PlayerBase unit = GetComponentInParent<RenvoVex.PlayerBase>();
		Transform self = (unit != null) ? unit.transform : transform;

		groundType = GroundTypes.Unknown;
		RaycastHit hit;
		if (self.RaycastGround(transform.position + Vector3.up * RayStartHeight, RayLength, Physics.DefaultRaycastLayers, out hit))
		{
			GroundTypes type;
			if (Enum.TryParse(hit.collider.tag, true, out type) && Enum.IsDefined(typeof(GroundTypes), type))
			{
				groundType = type;
			}
		}
	}
}
