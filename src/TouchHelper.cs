/*
 * Caches a static touch permission, computed before the class is first used and recomputed only
 * through ReEvaluateAllowTouch.
 */
using UnityEngine;


public static class TouchHelper {

	private static bool allowTouch;




	static TouchHelper () {
		TouchHelper.ReEvaluateAllowTouch();
	}




	public static bool AllowTouch {
		get { return TouchHelper.allowTouch; }
	}




	public static void ReEvaluateAllowTouch () {
		if (Map.CurrentArea != null) {
			allowTouch = Map.CurrentArea.AlwaysAllowTouch;

			allowTouch = true;
		} else {
			// Touch is disallowed when there is no current area.
			allowTouch = false;
		}
	}
}
