/*
 * Classifies the camera's pixel aspect ratio into a ScreenRatios value and sets the orthographic
 * size from it. Awake stores the class and the raw ratio in static properties that any code can
 * read. isWideScreen and orthoSize derive from screenRatio, so they reflect the last camera that
 * ran Awake.
 */
using UnityEngine;

[RequireComponent (typeof (Camera))]
public class CameraRatioSelector : MonoBehaviour {
	public const float WidescreenOrthoSize = 360f;
	public const float NormalOrthoSize = 460f;
	
	public static bool isWideScreen {
		// Every ratio except 4:3 and 5:4 counts as widescreen, including the 16:9 fallback.
		get { return (screenRatio != ScreenRatios.Normal4x3 && screenRatio != ScreenRatios.Normal5x4); }
	}
	
	public static ScreenRatios screenRatio { get; private set; }
	public static float ratio { get; private set; }
	public static float orthoSize { get { return isWideScreen ? WidescreenOrthoSize : NormalOrthoSize; } }

	public static bool isMobile {
		// Returns true in every case.
		get { return true; }
	}

	void Awake () {
		float aspectRatio;
		screenRatio = GetCurrentRatio (GetComponent<Camera>(), out aspectRatio);
		ratio = aspectRatio;
		
		if (isWideScreen) {
			GetComponent<Camera> ().orthographicSize = CameraRatioSelector.WidescreenOrthoSize;
		} else {
			GetComponent<Camera> ().orthographicSize = CameraRatioSelector.NormalOrthoSize;

		}
	}

	public static ScreenRatios GetCurrentRatio (Camera camera) {
		float dummyVar;
		return GetCurrentRatio (camera, out dummyVar);
	}
	
	public static ScreenRatios GetCurrentRatio (Camera camera, out float aspectRatio) {
		// For example, 1024x768 gives 1.333 and matches 4:3; 1920x1080 gives about 1.778, matches
		// none of the tests and falls through to Wide16x9.
		aspectRatio = (float)camera.pixelWidth / (float)camera.pixelHeight;
		
		// Each test allows a difference of 0.01, and tests run in order, so the first close match
		// wins.
		if (Mathf.Abs (4.0f / 3.0f - aspectRatio) <= 0.01f) {
			// aspect ratio is 4:3
			return ScreenRatios.Normal4x3;
		} else if (Mathf.Abs (16f / 10f - aspectRatio) <= 0.01f) {
			// aspect ratio is 16:10
			return ScreenRatios.Wide16x10;
		} else if (Mathf.Abs (1.5f - aspectRatio) <= 0.01f) {
			// aspect ratio is 15:10 (1.5)
			return ScreenRatios.Wide15x10;
		} else if (Mathf.Abs (1.25f - aspectRatio) <= 0.01f) {
			// aspect ratio is 5:4, treat as 4:3
			return ScreenRatios.Normal5x4;
		} else if (Mathf.Abs (5f / 3f - aspectRatio) <= 0.01f) {
			// aspect ratio is 5:3
			return ScreenRatios.Wide5x3;
		} else {
			return ScreenRatios.Wide16x9;
		}
	}
}
