using UnityEngine;

public static class MobileHelper {

	public static bool IsHandheld {
		get { return SystemInfo.deviceType == DeviceType.Handheld; }
	}

	public static bool IsMobilePhone {
		get {
#if UNITY_ANDROID
			return IsHandheld && XInches <= 4.85f;
#else
			return UnityEngine.iOS.Device.generation.ToString().Contains("iPhone");
#endif
		}
	}

	public static bool IsTablet {
		get {
#if UNITY_ANDROID
			return IsHandheld && XInches > 4.85f;
#else
			return UnityEngine.iOS.Device.generation.ToString().Contains("iPad");
#endif
		}
	}

	public static float XInches {
		get {
			return Screen.currentResolution.width / Screen.dpi;
		}
	}

	public static float YInches {
		get {
			return Screen.currentResolution.height / Screen.dpi;
		}
	}

}
