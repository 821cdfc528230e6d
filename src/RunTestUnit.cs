/*
 * Drives walk and run animator booleans from an externally set runningSpeed, with a speed band and
 * a time delay so the state does not flicker near the threshold. Animator playback speed is then
 * scaled against each animation's base velocity from an optional AnimationSettings component.
 */
using UnityEngine;


public class RunTestUnit : MonoBehaviour {

	private const float RunningSpeedTreshold = 1.8F;
	private const float SpeedReturnThreshold = 0.1F;
	private const float KeepSpeedTime = 0.1F;
	private const float MinMovementSpeed = 0.25F;


	public Animator animator;
	public float runningSpeed;
	public string walkParamName = "walk";
	public string runParamName = "run";


	private AnimationSettings animSettings;
	private bool moveIsRunning;
	private float keptRunTime;
	private float keptWalkTime;
	private float walkBaseVel = 1F;
	private float runBaseVel = 1F;




	private void Start () {
		if (this.animator == null) {
			this.animator = this.GetComponentInChildren<Animator>();
		}
		this.animSettings = this.GetComponentInChildren<AnimationSettings>();
	}


	private void Update () {
		float deltaTime = Time.deltaTime;

		if (this.animSettings != null) {
			// Base velocities are fetched every frame and fall back to 1 when AnimationSettings
			// has no entry; if no AnimationSettings exists, the previous values, initially 1,
			// stay.
			if (!this.animSettings.GetBaseAnimationVelocity( this.walkParamName, out this.walkBaseVel )) {
				this.walkBaseVel = 1F;
			}

			if (!this.animSettings.GetBaseAnimationVelocity( this.runParamName, out this.runBaseVel )) {
				this.runBaseVel = 1F;
			}
		}


		if (this.animator != null) {
			if (this.runningSpeed > RunTestUnit.MinMovementSpeed) {
				// Hysteresis: while walking the speed must reach 1.9 to count toward running, and
				// while running it must fall below 1.7 to count toward walking. In either case the
				// condition must hold for more than 0.1 seconds before the state flips.
				float limitTo = this.moveIsRunning ? RunTestUnit.RunningSpeedTreshold - RunTestUnit.SpeedReturnThreshold : RunTestUnit.RunningSpeedTreshold + RunTestUnit.SpeedReturnThreshold;

				if (this.runningSpeed >= limitTo) {
					if (!this.moveIsRunning) {
						this.keptRunTime += deltaTime;

						if (this.keptRunTime > RunTestUnit.KeepSpeedTime) {
							this.moveIsRunning = true;
						}
					} else {
						this.keptRunTime = 0F;
					}

					// The opposite timer drains rather than resetting, so brief dips do not cancel
					// progress already built toward a switch.
					this.keptWalkTime -= deltaTime;
					if (this.keptWalkTime < 0F) {
						this.keptWalkTime = 0F;
					}
				} else {
					if (this.moveIsRunning) {
						this.keptWalkTime += deltaTime;

						if (this.keptWalkTime > RunTestUnit.KeepSpeedTime) {
							this.moveIsRunning = false;
						}
					} else {
						this.keptWalkTime = 0F;
					}

					this.keptRunTime -= deltaTime;
					if (this.keptRunTime < 0F) {
						this.keptRunTime = 0F;
					}
				}


				if (this.moveIsRunning) {
					this.animator.SetBool( this.runParamName, true );
					this.animator.SetBool( this.walkParamName, false );
				} else {
					this.animator.SetBool( this.runParamName, false );
					this.animator.SetBool( this.walkParamName, true );
				}

				UpdateAnimScaleBySpeed( this.runningSpeed );
			} else {
				// Make sure nothing is still running when we stop.
				this.keptRunTime = 0F;
				this.keptWalkTime = 0F;
				this.moveIsRunning = false;

				this.animator.SetBool( this.runParamName, false );
				this.animator.SetBool( this.walkParamName, false );
			}
		}
	}



	/// <summary>
	/// When running, the animator speed is speed divided by runBaseVel, clamped to 0.65 to 1.5; a
	/// speed of 4 with runBaseVel 2 gives 2, clamped to 1.5. When walking, the ratio is used
	/// unclamped.
	/// </summary>
	public void UpdateAnimScaleBySpeed (float speed) {
		if (this.moveIsRunning) {
			float scaleToSpeed = speed / this.runBaseVel;
			scaleToSpeed = Mathf.Clamp( scaleToSpeed, 0.65F, 1.5F );
			this.animator.speed = scaleToSpeed;
		} else {
			this.animator.speed = speed / this.walkBaseVel;
		}
	}
}
