/*
 * Keyboard test harness for the word prompt: keys load sample words and clicks mark letters done.
 */
using UnityEngine;

public class LetterTester : MonoBehaviour
{
	private void Update ()
	{
		if ( Input.GetKeyDown (KeyCode.Keypad1) )
		{
			Debug.Log("CAT");
			WordPromptController.instance.NewWord("CAT", false, false);
		}
		
		if ( Input.GetKeyDown (KeyCode.Keypad2) )
		{
			Debug.Log("SAT");
			WordPromptController.instance.NewWord("SAT", false, false);
		}
		
		if ( Input.GetKeyDown (KeyCode.Keypad3) )
		{
			Debug.Log("MAT");
			WordPromptController.instance.NewWord("MAT", false, false);
		}
		
		if ( Input.GetKeyDown (KeyCode.Keypad0) )
		{
			// Keypad 0 clears the prompt.
			WordPromptController.instance.RemoveGUI();
		}
		
		int index = 0;
		
		// The click is turned into a world point through the camera named Overlay, and a hit fills
		// in the index of the letter touched.
		if ( Input.GetMouseButtonDown (0) && WordPromptController.instance.CheckCollision(GUICamera.Find("Overlay").camera.ScreenToWorldPoint(Input.mousePosition), out index)  )
		{
			WordPromptController.instance.SetLetterComplete(index);
		}
	}
}
