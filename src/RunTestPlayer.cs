/*
 * Forwards the externally set runningSpeed and the frame time to a PlayerAnimationControl found in
 * its children, and does nothing if none exists.
 */
using UnityEngine;


public class RunTestPlayer : MonoBehaviour {

	public float				runningSpeed;

	private PlayerAnimationControl	animControl;




	private void Start () {
		this.animControl = this.GetComponentInChildren<PlayerAnimationControl>();
	}


	private void Update () {
		if (this.animControl != null) {
			this.animControl.Moving( this.runningSpeed, Time.deltaTime );
		}
	}
}
