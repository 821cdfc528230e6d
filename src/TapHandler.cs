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
		else
		{
			// A zero repeat rate makes this run every frame outside the sequencer.
			InvokeRepeating("CheckTapsSelf", 0f, 0f);
		}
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
