using System;
using UnityEngine;

namespace RenvoVex
{
	/// <summary>
	/// Movement settings of a player, read by its states.
	/// </summary>
	[Serializable]
	public class PlayerSettings
	{
		/// <summary>
		/// Units per second, for the nav mesh agent and for rail and trail walking.
		/// </summary>
		public float walkSpeed = 1.5f;

		/// <summary>
		/// Degrees per second.
		/// </summary>
		public float rotationSpeed = 360f;

		public float pathFindingStopDistance = 0.1f;

		/// <summary>
		/// Units per second squared, used to speed up and brake on a walk trail.
		/// </summary>
		public float acceleration = 1.5f;

		/// <summary>
		/// The ground a tap may send the player to, which is also the ground it is snapped onto.
		/// </summary>
		public LayerMask MovementMask = -1;
	}
}
