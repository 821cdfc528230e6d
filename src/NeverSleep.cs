/*
 * On Awake, stops the device screen from dimming or sleeping.
 */
using UnityEngine;

public class NeverSleep : MonoBehaviour {

	protected void Awake() {
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}

}
