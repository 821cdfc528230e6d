/*
 * Keeps a static chain of enabled sun light sources, where the one enabled most recently is
 * current. Only the current source copies its position and rotation onto every object tagged
 * RealtimeLight each frame.
 */
using UnityEngine;


public class SunLightSource : MonoBehaviour {

	private static SunLightSource	currentLight		= null;
	private GameObject[]			realtimeLights;
	private SunLightSource			previousLight;
	private SunLightSource			nextLight;




	/// <summary>
	/// Links this source after the one that was current and takes over as current.
	/// </summary>
	private void OnEnable () {
		this.previousLight = currentLight;
		if (this.previousLight != null) {
			this.previousLight.nextLight = this;
		}

		currentLight = this;
		// The tagged objects are gathered once, on enable; objects tagged later are not picked up
		// until the next enable.
		this.realtimeLights = GameObject.FindGameObjectsWithTag( "RealtimeLight" );
	}


	/// <summary>
	/// Disabling the current source hands control back to the previous one. Disabling any other
	/// source splices it out of the chain between its neighbours.
	/// </summary>
	private void OnDisable () {
		if (currentLight == this) {
			currentLight = this.previousLight;
		} else {

			if (this.nextLight != null) {
				this.nextLight.previousLight = this.previousLight;
			}
			if (this.previousLight != null) {
				this.previousLight.nextLight = this.nextLight;
			}
		}
	}


	// Any realtime lights are synched with this sun light source so that moving it
	// changes both of them.
	private void Update () {
		if (currentLight == this) {
			foreach (GameObject realtimeLight in this.realtimeLights) {
				realtimeLight.transform.position = this.transform.position;
				realtimeLight.transform.rotation = this.transform.rotation;
			}
		}
	}
}
