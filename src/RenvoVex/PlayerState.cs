using UnityEngine;

namespace RenvoVex
{
	/// <summary>
	/// One behaviour of a player, run by its PlayerStateMachine: Start begins it, Update runs it
	/// every frame, Stop ends it.
	/// </summary>
	public abstract class PlayerState
	{
		/// <summary>
		/// The ground ray starts this far above the feet and is twice as long, so ground up to half
		/// of it above or below is found.
		/// </summary>
		private const float GroundRayLength = 6f;
		private const float HeightInterpolationTime = 0.2f;

		/// <summary>
		/// True while the current press began on something the player interacts with instead of
		/// walking to; set by the player's input driver before ProcessInput.
		/// </summary>
		protected internal bool interacting;

		private float currentPlayerY;
		private float heightVelocity;

		protected PlayerBase player { get; private set; }

		/// <summary>
		/// True from Stop on, so a state that stops itself in Update can tell at once.
		/// </summary>
		public bool stopped { get; private set; }

		protected abstract void Begin();

		protected abstract void End();

		public void Start(PlayerBase player)
		{
			this.player = player;
			stopped = false;
			interacting = false;
			currentPlayerY = player.transform.position.y;
			heightVelocity = 0f;
			Begin();
		}

		public void Stop()
		{
			End();
			stopped = true;
		}

		public virtual void PreUpdate()
		{
		}

		public virtual void Update(float dt)
		{
		}

		public virtual void FixedUpdate(float dt)
		{
		}

		public virtual void ProcessInput(TouchInfo touch)
		{
		}

		/// <summary>
		/// Called when something other than the state moved the player to a new place.
		/// </summary>
		public virtual void OnPlayerTeleported()
		{
		}

		/// <summary>
		/// Puts the player on the ground below or above it. Interpolated, falls are smoothed over
		/// about 0.2 s while climbs snap at once, so the player never sinks into slopes.
		/// </summary>
		protected void SnapPlayerToGround(bool interpolate)
		{
			Transform playerTransform = player.transform;
			Vector3 position = playerTransform.position;
			int groundMask = (player.settings != null) ? (int)player.settings.MovementMask : (int)GameSettings.GroundMask;

			RaycastHit hit;
			if (playerTransform.RaycastGround(position + Vector3.up * (GroundRayLength * 0.5f), GroundRayLength, groundMask, out hit))
			{
				float y = hit.point.y;
				if (interpolate)
				{
					if (currentPlayerY > y)
					{
						currentPlayerY = Mathf.SmoothDamp(currentPlayerY, y, ref heightVelocity, HeightInterpolationTime);
					}
					else
					{
						currentPlayerY = y;
						heightVelocity = 0f;
					}
				}
				else
				{
					currentPlayerY = y;
					heightVelocity = 0f;
				}

				playerTransform.position = new Vector3(position.x, currentPlayerY, position.z);
			}
		}

		/// <summary>
		/// Turns the player towards the rotation at the settings' rotation speed.
		/// </summary>
		protected void UpdateRotation(Quaternion targetRotation)
		{
			UpdateRotation(targetRotation, player.settings.rotationSpeed);
		}

		/// <summary>
		/// Turns the player towards the rotation by at most degreesPerSecond this frame.
		/// </summary>
		protected void UpdateRotation(Quaternion targetRotation, float degreesPerSecond)
		{
			Transform playerTransform = player.transform;
			playerTransform.rotation = Quaternion.RotateTowards(playerTransform.rotation, targetRotation, degreesPerSecond * Time.deltaTime);
		}
	}
}
