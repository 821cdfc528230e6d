using UnityEngine;

namespace RenvoVex
{
	/// <summary>
	/// A player the user controls. Each frame, while the player's TapLayer is not paused and holds
	/// the touch, the touch goes to the current state's ProcessInput. A press that begins on
	/// something the player interacts with (an InteractibleObject, a party animal, or this player
	/// itself) goes to that object's handler instead and counts as interacting, so the state does
	/// not also walk there.
	/// </summary>
	[RequireComponent(typeof(PlayerAvatar))]
	[RequireComponent(typeof(TapLayer))]
	public class PlayerOwner : PlayerBase
	{
		/// <summary>
		/// How far a tap looks for what it hit.
		/// </summary>
		private const float TapRayLength = 100f;

		private PlayerAvatar playerAvatar;
		private TapLayer tapLayer;
		private bool touchDown;
		private bool touchOnInteractable;

		/// <summary>
		/// The player the user controls now; set when a player takes on its model, cleared while
		/// that player is on AI.
		/// </summary>
		public static PlayerOwner currentActivePlayer { get; set; }

		/// <summary>
		/// Set by an on-screen joystick while it is held.
		/// </summary>
		public bool JoystickActive { get; set; }

		/// <summary>
		/// The joystick direction in x (right) and z (forward).
		/// </summary>
		public Vector3 JoystickInput { get; set; }

		public PlayerAvatar avatar
		{
			get
			{
				if (playerAvatar == null)
				{
					playerAvatar = GetComponent<PlayerAvatar>();
				}
				return playerAvatar;
			}
		}

		/// <summary>
		/// Called once avatar.current holds the model: the model's animation control becomes this
		/// player's (one is added when the model has none) and this player becomes the active one.
		/// </summary>
		public void OnAvatarAttach()
		{
			GameObject model = avatar.current;
			if (model != null)
			{
				PlayerAnimationControl control = model.GetComponentInChildren<PlayerAnimationControl>();
				if (control == null)
				{
					control = model.AddComponent<PlayerAnimationControl>();
				}
				animationController = control;
			}

			currentActivePlayer = this;
		}

		protected override void Update()
		{
			if (!isDragged)
			{
				ProcessTouch();
			}

			base.Update();
		}

		private void ProcessTouch()
		{
			TouchInfo touch = TapSequencer.touch;
			if (touch == null)
			{
				return;
			}

			if (tapLayer == null)
			{
				tapLayer = GetComponent<TapLayer>();
			}

			// A press belongs to the player only when its TapLayer took it, i.e. no handler above
			// it (GUI, tappable objects) claimed it first.
			bool hasTouch = tapLayer == null || (!tapLayer.paused && (!touch.down || tapLayer.hasFocus));
			if (!hasTouch)
			{
				touchDown = false;
				touchOnInteractable = false;
				return;
			}

			if (touch.down && !touchDown)
			{
				touchOnInteractable = InteractAt(touch.position);
			}
			else if (!touch.down)
			{
				touchOnInteractable = false;
			}
			touchDown = touch.down;

			PlayerState state = stateMachine.state;
			state.interacting = touchOnInteractable;
			state.ProcessInput(touch);
		}

		/// <summary>
		/// Hands a press at the screen position to what it hit first. Triggers, other players and
		/// colliders off the movement mask are looked through when they do not react; solid
		/// movement ground ends the search. True when something reacted.
		/// </summary>
		private bool InteractAt(Vector3 screenPosition)
		{
			Camera camera = Camera.main;
			if (camera == null)
			{
				return false;
			}

			RaycastHit[] hits = Physics.RaycastAll(camera.ScreenPointToRay(screenPosition), TapRayLength);
			System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
			int movementMask = (settings != null) ? (int)settings.MovementMask : 0;
			for (int i = 0; i < hits.Length; ++i)
			{
				Collider collider = hits[i].collider;

				FarmPlayer tappedPlayer = collider.GetComponentInParent<FarmPlayer>();
				if (tappedPlayer != null && tappedPlayer == this)
				{
					tappedPlayer.OnInteraction(gameObject);
					return true;
				}

				InteractibleObject interactible = collider.GetComponentInParent<InteractibleObject>();
				if (interactible != null)
				{
					interactible.OnPlayerInteraction(gameObject, hits[i].point);
					return true;
				}

				PartyIslandAnimal animal = collider.GetComponentInParent<PartyIslandAnimal>();
				if (animal != null)
				{
					animal.OnPlayerInteract();
					return true;
				}

				if (tappedPlayer == null && !collider.isTrigger && (movementMask & (1 << collider.gameObject.layer)) != 0)
				{
					return false;
				}
			}

			return false;
		}
	}
}
