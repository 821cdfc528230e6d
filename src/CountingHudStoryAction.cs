/*
 * Shows a number on the farm HUD counter when the action executes. It uses the linked int
 * variable's current value when one is set, otherwise the fixed number.
 */
using UnityEngine;

public class CountingHudStoryAction : SimpleStoryAction {
	public int number;
	public IntStoryVariable numberVariable;

	private CountingHudNumber countingHud;
	
	public override void InitializeAction (bool repeated) {
		// The HUD reference is only fetched here, so execute shows nothing unless initialize ran
		// first.
		countingHud = FarmGUIController.instance.CountingNumber;
		
		base.InitializeAction (repeated);
	}
		
	public override void ExecuteAction () {
		if (countingHud != null) {
			int n=(numberVariable!=null) ? numberVariable.value : number;
			countingHud.ShowNumber(n);
		}

		base.ExecuteAction ();
	}
}
