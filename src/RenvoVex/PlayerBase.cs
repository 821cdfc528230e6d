using UnityEngine;
using UnityEngine.AI;

namespace RenvoVex
{
	/// <summary>
	/// A character run by player states: each frame it updates the state machine, on fixed steps
	/// it runs the state's FixedUpdate, and when something else moves the character to a new place
	/// the state hears of it through OnPlayerTeleported. Nothing runs while the character is
	/// dragged.
	/// </summary>
	[RequireComponent(typeof(NavMeshAgent))]
	public class PlayerBase : MonoBehaviour
	{
		/// <summary>
		/// A move of more than this many units that no state made counts as a teleport.
		/// </summary>
		private const float TeleportDistance = 5f;

		public PlayerSettings settings = new PlayerSettings();

		/// <summary>
		/// Optional marker shown where a tap sends the player.
		/// </summary>
		public GameObject MovementMarker;

		/// <summary>
		/// Set while the character is dragged by touch; its states are held until it is released.
		/// </summary>
		public bool isDragged;

		private PlayerStateMachine machine;
		private NavMeshAgent agent;
		private PlayerAnimationControl animControl;
		private Vector3 lastPosition;

		public PlayerStateMachine stateMachine
		{
			get
			{
				if (machine == null)
				{
					machine = GetComponent<PlayerStateMachine>();
				}
				return machine;
			}
		}

		public NavMeshAgent navMeshAgent
		{
			get
			{
				if (agent == null)
				{
					agent = GetComponent<NavMeshAgent>();
				}
				return agent;
			}
		}

		/// <summary>
		/// The animation control of the character model; found under the player when not set.
		/// </summary>
		public PlayerAnimationControl animationController
		{
			get
			{
				if (animControl == null)
				{
					animControl = GetComponentInChildren<PlayerAnimationControl>();
				}
				return animControl;
			}
			set
			{
				animControl = value;
			}
		}

		/// <summary>
		/// Switches to next only while the current state is a TFrom; true when it did.
		/// </summary>
		public bool Transition<TFrom>(PlayerState next) where TFrom : PlayerState
		{
			return stateMachine.Transition<TFrom>(next);
		}

		/// <summary>
		/// True when the current state, or the one about to start, is a T.
		/// </summary>
		public bool InState<T>() where T : PlayerState
		{
			return stateMachine.In<T>();
		}

		/// <summary>
		/// The running state as a T, or null; during a switch this is the state still stopping.
		/// </summary>
		public T GetState<T>() where T : PlayerState
		{
			return stateMachine.state as T;
		}

		protected virtual void Awake()
		{
			// The state machine starts its first state on the player in its own Awake.
			if (stateMachine == null)
			{
				machine = gameObject.AddComponent<PlayerStateMachine>();
			}
		}

		protected virtual void Start()
		{
			lastPosition = transform.position;
		}

		protected virtual void Update()
		{
			if (isDragged)
			{
				lastPosition = transform.position;
				return;
			}

			CheckTeleported();
			stateMachine.UpdateState(Time.deltaTime);
			lastPosition = transform.position;
		}

		protected virtual void FixedUpdate()
		{
			if (!isDragged)
			{
				stateMachine.FixedUpdateState(Time.fixedDeltaTime);
			}
		}

		/// <summary>
		/// Catches moves made after Update, such as by coroutines that place the player.
		/// </summary>
		protected virtual void LateUpdate()
		{
			if (!isDragged)
			{
				CheckTeleported();
			}
			lastPosition = transform.position;
		}

		private void CheckTeleported()
		{
			if ((transform.position - lastPosition).sqrMagnitude > TeleportDistance * TeleportDistance)
			{
				lastPosition = transform.position;
				stateMachine.state.OnPlayerTeleported();
			}
		}
	}
}
