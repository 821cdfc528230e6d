using UnityEngine;

/// <summary>
/// The jump arc shared by story jumps and by anything that throws or hops along a four-point
/// spline. The curve itself is JumpBehaviour.UpdateJumpCurve, so there is one body for it.
/// </summary>
public static class ActorJumpStoryAction
{
	/// <summary>
	/// Same order as JumpBehaviour.JumpCurves, whose values these pass as.
	/// </summary>
	public enum JumpCurves
	{
		LateHigh,
		EarlyHigh,
		SmoothCurve
	}

	/// <summary>
	/// Fills points[1] and points[2] of a four-point jump from from to to, rising height above the
	/// middle of the two ends.
	/// </summary>
	public static void UpdateJumpCurve(Vector3[] points, Vector3 from, Vector3 to, float height, JumpCurves curve)
	{
		JumpBehaviour.UpdateJumpCurve(points, from, to, height, (JumpBehaviour.JumpCurves)curve);
	}
}
