/*
 * Runs the animal's letter-prompt step. Entering walks the player to a spot beside the animal and
 * sets the sad animator flag. Each update then waits until the player is close enough and starts
 * prompting once, by drawing a target letter and showing three letter choices on the HUD; after
 * that it polls the area's word prompt action. Too many failed attempts, or no action at all,
 * sends the animal to failStateID, and a finished action sends it to nextStateID. Leaving the
 * state tears the action down and clears the sad flag.
 */
using UnityEngine;
using System.Collections.Generic;

public class PartyAnimalPromptState : PartyAnimalState
{
	/// <summary>
	/// Reaching this many failed attempts sends the animal to failStateID rather than nextStateID.
	/// </summary>
	const int MaxFailedAttempts = 3;
	
	public string nextStateID = "Feeding";
	public string failStateID = "Hungry";
	
	public string sadAnimationBoolParameter = "sad";
	public float playerDistFromAnimal = 2.0f;
	
	private WordPromptStoryAction wordPromptAction;
	/// <summary>
	/// False until StartPrompting runs, and reset on every entry so each visit prompts anew.
	/// </summary>
	private bool startedPrompting;
	
	public override string StateName
	{
		get { return "Prompt"; }
	}
	
	public override void OnEnterState ()
	{
		base.OnEnterState ();
		
		// With no player there is nothing to walk over; OnUpdateState waits for one before it
		// checks the distance.
		if (CurrentPlayer != null)
		{
			Vector3 moveDest = GetPlayerMoveDestination();
			CurrentPlayer.MoveToDestination (moveDest, animal.transform);
		}
		
		animalAnimator.SetBool (sadAnimationBoolParameter, true);
		startedPrompting = false;
	}
	
	public override void OnExitState ()
	{
		if (wordPromptAction != null)
		{
			// Undoes the InitializeAction call made in StartPrompting.
			wordPromptAction.DeinitializeAction(false);
			wordPromptAction = null;
		}
		
		animalAnimator.SetBool (sadAnimationBoolParameter, false);
		
		base.OnExitState ();
	}
	
	public override void OnPlayerLeave ()
	{
		// Only reacts while this is the animal's current state; CurrentPlayer is cleared
		// afterwards by the base call.
		if (StateIsActive)
		{
			if (animal != null)
				animal.SetState (failStateID);
			FarmGUIController.instance.PartyIslandHud.HideAll();
		}
		
		base.OnPlayerLeave ();
	}
	
	public override void OnUpdateState (float dt)
	{
		if (startedPrompting)
		{
			// Drives the action each frame until it reports that it has executed.
			if (wordPromptAction != null && !wordPromptAction.ActionWasExecuted)
			{
				wordPromptAction.WaitForExecute(dt);
			}
			
			// Failure is checked before completion, so a missing action or the third failed
			// attempt wins even if the action also reports done. The player is only walked back
			// when present, because ReturnPlayerToWalkTrail needs CurrentPlayer.
			if (wordPromptAction == null || wordPromptAction.FailedAttempts >= MaxFailedAttempts)
			{
				if (IsPlayerHere)
				{
					ReturnPlayerToWalkTrail();
					FarmGUIController.instance.PartyIslandHud.ShowSpawnBar();
				}
				
				animal.SetState (failStateID);
			}
			else if (wordPromptAction.IsActionDone())
			{
				animal.SetState (nextStateID);
			}
		}
		else if (IsPlayerHere)
		{
			float dist = Vector3.Distance (animal.transform.position, CurrentPlayer.transform.position);
			// Prompting starts within twice the stand-off distance: with the default 2.0 the
			// player must be closer than 4 units, which leaves slack around the spot
			// GetPlayerMoveDestination picked.
			if (dist < playerDistFromAnimal * 2.0f)
			{
				// Start prompting the actions
				StartPrompting();
			}
		}
	}
	
	/// <summary>
	/// Of the two points playerDistFromAnimal away from the animal along the camera's right axis,
	/// returns the one nearer the player. On a tie the first one (animal plus right) is chosen.
	/// Needs CurrentPlayer to be set.
	/// </summary>
	Vector3 GetPlayerMoveDestination()
	{
		Vector3 camPos = GlobalFarmManagers.instance.farmCamera.camera.transform.right;
		Vector3 left = animal.transform.position + (camPos * playerDistFromAnimal);
		Vector3 right = animal.transform.position - (camPos * playerDistFromAnimal);
		
		float leftDist = Vector3.Distance (CurrentPlayer.transform.position, left);
		float rightDist = Vector3.Distance (CurrentPlayer.transform.position, right);
		return leftDist <= rightDist ? left : right;
	}
	
	void StartPrompting()
	{
		// Stays 'A' when there is no party area or word prompt action; the choice list below still
		// uses it.
		char randomLetter = 'A';
		wordPromptAction = null;
		
		PartyActionArea partyArea = Map.CurrentArea as PartyActionArea;
		if (partyArea != null)
		{
			wordPromptAction = partyArea.wordPromptAction;
			if (wordPromptAction != null)
			{
				// Choose a random letter, skipping Q
				char wordChar = (char)UnityEngine.Random.Range ('A', 'Z');
				if (wordChar >= 'Q')
				{
					wordChar += (char)1;
				}
				
				wordPromptAction.wordID = "*" + wordChar;
				randomLetter = wordChar;
			}
		}
		
		// Holds the 24 decoy candidates: A to Z minus Q and minus the target letter.
		List<char> choices = new List<char>();
		for (int i = 65; i <= 90; ++i)
		{
			// Filter out the chosen letter and Q
			if (i != randomLetter && i != 'Q')
			{
				choices.Add ((char)i);
			}
		}
		
		// The target sits in a random one of the three slots. The other two get distinct decoys,
		// since each pick is removed from choices. Example: letterIdx 1 with target 'M' could give
		// {'C','M','W'}.
		char[] letters = new char[3];
		int letterIdx = UnityEngine.Random.Range (0, 3);
		letters[letterIdx] = randomLetter;
		for (int i = 0; i < 3; ++i)
		{
			if (i != letterIdx)
			{
				char letter = choices.Random ();
				choices.Remove (letter);
				letters[i] = letter;
			}
		}
		
		FarmGUIController.instance.PartyIslandHud.ShowChoicesBar(letters);
		
		if (wordPromptAction != null)
		{
			// Initialized after the HUD shows the choices; OnUpdateState then polls it.
			wordPromptAction.InitializeAction (false);
		}
		
		startedPrompting = true;
	}
}
