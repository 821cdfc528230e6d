/*
 * When executed, sets each assigned behaviour, collider and game object to the same enabled or
 * active state; unset fields are skipped.
 */
using UnityEngine;

public class EnableDisableStoryAction : SimpleStoryAction {
	public Behaviour component;
	public Collider collider;
	public GameObject gameObj;
	public bool enableOrDisable;
	
	public override void ExecuteAction () {
		base.ExecuteAction ();
		
		if (component != null) {
			component.enabled = enableOrDisable;
		}
		
		if (collider != null) {
			collider.enabled = enableOrDisable;
		}
		
		if (gameObj != null) {
			gameObj.SetActive(enableOrDisable);
		}
	}
}
