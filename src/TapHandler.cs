using UnityEngine;

/// <summary>
/// Base for anything that can claim a touch; by default it is polled by TapSequencer in priority
/// order.
/// </summary>
public abstract class TapHandler : MonoBehaviour
{
	public bool paused;

	private Collider selfFocusCollider;

	public bool useTapSequencer = true;

	public TouchInfo touch
	{
		get
		{
			return TapSequencer.touch;
		}
	}

	public abstract float tapPriority
	{
		get;
	}

	public bool hasFocus
	{
		get
		{
			return TapSequencer.instance.focusedHandler == this;
		}
	}

	/// <summary>
	/// Returns true while this handler wants to keep the touch; focusedCollider is kept between
	/// frames by the caller.
	/// </summary>
	public abstract bool CheckTaps(ref Collider focusedCollider);

	private void CheckTapsSelf()
	{
		if (!useTapSequencer)
		{
			CheckTaps(ref selfFocusCollider);
		}
	}

	protected void Awake()
	{
		if (useTapSequencer)
		{
			TapSequencer.instance.Add(this);
		}
	}

	/// <summary>
	/// Outside the sequencer the handler checks every frame, after the sequencer has read the touch in Update.
	/// </summary>
	protected void LateUpdate()
	{
		CheckTapsSelf();
	}

	protected void OnDestroy()
	{
		// Skipped on quit so the instance getter does not create a new sequencer object while
		// shutting down.
		if (!TapSequencer.exiting)
		{
			TapSequencer.instance.Remove(this);
		}
	}
}
