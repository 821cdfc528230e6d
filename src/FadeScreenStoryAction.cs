/*
 * Fades the screen out, in, or out and then in, as a small step machine in Update that starts once
 * the action has executed. Each fade is started by a ScreenFade call, then waited out with a
 * timer. The action finishes when the steps complete, or right after execution if waitForFade is
 * off.
 */
using UnityEngine;

public class FadeScreenStoryAction : SimpleStoryAction {
	public float fadeOutTime = 1f;
	public float fadedTime = 0.3f;
	public float fadeInTime = 1f;
	public bool waitForFade=true;
	
	public enum FadeTypes {
		FadeOutAndIn,
		FadeOut,
		FadeIn
	}
	public FadeTypes fadeType;
	
	private bool fadingDone;
	private float fadeTimer;
	private int fadingStep;
	
	public override void InitializeAction (bool repeated) {
		base.InitializeAction(repeated);
		
		fadingDone=false;
		fadeTimer=0f;
		fadingStep=0;
	}
	
	public override void ExecuteAction () {
		base.ExecuteAction();
		
		fadingDone=false;
		fadeTimer=0f;
		fadingStep=0;
	}
	
	protected void Update () {
		// With waitForFade off the fades still run here after execution, while the action already
		// counts as done.
		if (ActionWasExecuted && !fadingDone) {
			if (fadeType == FadeTypes.FadeOutAndIn) {
				// Out-and-in steps: 0 tries to start the fade out every frame until ScreenFade
				// accepts it, 1 waits fadeOutTime + fadedTime (1 + 0.3 = 1.3 s with the defaults),
				// 2 starts the fade in, 3 waits fadeInTime, 4 marks it done.
				if (fadingStep == 0) {
					if (ScreenFade.FadeOut(fadeOutTime)) {
						fadingStep++;
						fadeTimer=0f;
					}
				}
				else if (fadingStep == 1) {
					fadeTimer+=Time.deltaTime;
					if (fadeTimer >= fadeOutTime+fadedTime) {
						fadeTimer=0f;
						fadingStep++;
					}
				}
				else if (fadingStep == 2) {
					if (ScreenFade.FadeIn(fadeInTime)) {
						fadingStep++;
						fadeTimer=0f;
					}
				}
				else if (fadingStep == 3) {
					fadeTimer+=Time.deltaTime;
					if (fadeTimer >= fadeInTime) {
						fadeTimer=0f;
						fadingStep++;
					}
				}
				else {
					fadingDone=true;
				}
			}
			else if (fadeType==FadeTypes.FadeOut) {
				if (fadingStep == 0) {
					if (ScreenFade.FadeOut(fadeOutTime)) {
						fadingStep++;
						fadeTimer=0f;
					}
				}
				else {
					fadeTimer+=Time.deltaTime;
					// The timer is not reset here, so it only has to reach fadeOutTime once.
					if (fadeTimer >= fadeOutTime) {
						fadingDone=true;
					}
				}
			}
			else if (fadeType==FadeTypes.FadeIn) {
				if (fadingStep == 0) {
					if (ScreenFade.FadeIn(fadeInTime)) {
						fadingStep++;
						fadeTimer=0f;
					}
				}
				else {
					fadeTimer+=Time.deltaTime;
					if (fadeTimer >= fadeInTime) {
						fadingDone=true;
					}
				}
			}
		}
	}
	
	public override bool IsActionDone () {
		// Requires both the base condition and either a finished fade or waitForFade being off.
		return base.IsActionDone() && (fadingDone || !waitForFade);
	}
	
	public override void DeinitializeAction (bool reset=false) {
		fadingDone=false;
		fadeTimer=0f;
		fadingStep=0;
		
		base.DeinitializeAction(reset);
	}
}
