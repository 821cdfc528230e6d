/*
 * Base for enter, stay and exit handlers; with disableOnExit set, the object starts deactivated.
 */
using UnityEngine;

public abstract class TriggerBehaviour : MonoBehaviour
{
	public bool disableOnExit;
	
	
	public abstract void OnEnter();
	public abstract void OnStay();
	public abstract void OnExit();
	
	private void Start()
	{
		if (this.disableOnExit)
			gameObject.SetActive(false);
	}
}
