/*
 * Hides all story text when executed, and reports done from then until deinitialize.
 */
using UnityEngine;

public class HideTextStoryAction : StoryAction {
	private bool isTriggered;
	
	public override void InitializeAction (bool repeated) {
		isTriggered=false;
	}
	
	public override void ExecuteAction () {
		isTriggered=true;
		StoryTextController.instance.HideAll();
	}
	
	public override bool IsActionDone () {
		return isTriggered;
	}
	
	public override void DeinitializeAction (bool reset=false) {
		isTriggered=false;
		
		base.DeinitializeAction (reset);
	}
}
