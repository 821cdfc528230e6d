/*
 * Toggles a letter's button through its collider and swaps between active and inactive visuals,
 * keeping exactly one shown.
 */
using UnityEngine;

public class PartyIslandLetter : MonoBehaviour
{
	public GameObject activeObject;
	public GameObject inactiveObject;
	public Button letterButton;
	
	public void SetButtonState (bool active)
	{
		letterButton.GetComponent<Collider>().enabled = active;
	}
	
	public void SetLetterActive (bool active)
	{
		activeObject.SetActive (active);
		inactiveObject.SetActive (!active);
	}
}
