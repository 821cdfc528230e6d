using UnityEngine;

/// <summary>
/// One touch phase sent with the "OnTouch" message by the tap controls. A class, so a click that
/// did not come from a touch (focus, NFC, SimulateClick) can pass null.
/// </summary>
public class TouchEvent
{
	/// <summary>
	/// The phase of the touch; one flag per event from the tap controls.
	/// </summary>
	public readonly TouchFlag flag;

	/// <summary>
	/// Where the touch hits, in world space; during a drag its depth is that of the first hit.
	/// </summary>
	public readonly Vector3 position;

	/// <summary>
	/// The first hit point of a drag; the same as position when none was given.
	/// </summary>
	public readonly Vector3 previousPosition;

	public TouchEvent(TouchFlag flag, Vector3 position) : this(flag, position, position)
	{
	}

	public TouchEvent(TouchFlag flag, Vector3 position, Vector3 previousPosition)
	{
		this.flag = flag;
		this.position = position;
		this.previousPosition = previousPosition;
	}

	public bool tap
	{
		get { return (flag & TouchFlag.Tap) != 0; }
	}

	public bool beginTouch
	{
		get { return (flag & TouchFlag.BeginTouch) != 0; }
	}

	public bool beginDrag
	{
		get { return (flag & TouchFlag.BeginDrag) != 0; }
	}

	public bool drag
	{
		get { return (flag & TouchFlag.Drag) != 0; }
	}

	/// <summary>
	/// True for every release: a tap, a release over another collider (Miss), a release off every
	/// collider (Cancel) and the end of a drag.
	/// </summary>
	public bool endTouch
	{
		get { return (flag & (TouchFlag.Tap | TouchFlag.Miss | TouchFlag.Cancel | TouchFlag.EndDrag)) != 0; }
	}
}
