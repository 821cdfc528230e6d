/*
 * Each frame, eases a shared speed toward the target set by an on-screen slider and copies it into
 * every scrolling-ground, test-player and test-unit component. All three arrays must be assigned.
 */
using UnityEngine;


public class RunSpeedTest : MonoBehaviour {

	public float					runningSpeed		= 1F;
	public float					accelerationTime	= 1F;
	public TestScrollGround[]		scrollingGround;
	public RunTestPlayer[]			players;
	public RunTestUnit[]			units;

	private float					realRunningSpeed;
	private float					speedVelocity;




	private void Update () {
		// SmoothDamp keeps its velocity in speedVelocity between frames, so the speed approaches
		// the target in roughly accelerationTime seconds instead of jumping.
		this.realRunningSpeed = Mathf.SmoothDamp( this.realRunningSpeed, this.runningSpeed, ref this.speedVelocity, this.accelerationTime );

		for (int i=0; i<this.scrollingGround.Length; i++) {
			this.scrollingGround[i].scrollSpeed = this.realRunningSpeed;
		}

		for (int i=0; i<this.players.Length; i++) {
			this.players[i].runningSpeed = this.realRunningSpeed;
		}

		for (int i=0; i<this.units.Length; i++) {
			this.units[i].runningSpeed = this.realRunningSpeed;
		}
	}


	private void OnGUI () {
		GUILayout.BeginHorizontal();

		// The slider limits the target speed to between 0 and 10.
		this.runningSpeed = GUILayout.HorizontalSlider( this.runningSpeed, 0F, 10F, GUILayout.Width(200F) );

		GUILayout.EndHorizontal();
	}
}
