/*
 * Coordinates feeding prompts across all hungry animal groups. Each group that enters this state
 * joins a static list. About every half second of unscaled time, whichever instance updates first
 * sorts that list by distance to the farm camera, splits it into screen halves, and makes the
 * nearest group on each side the prompting one, with a side-coloured icon and an NFC listener; the
 * previous holder is stopped. A prompting group is activated by its icon, an NFC scan of its
 * side's toy type, player interaction with a hungry animal, or FakeActivate. Activation moves the
 * group to nextStateID and starts a hungry animal's interaction.
 */
using Toys;
using UnityEngine;
using System.Collections.Generic;

public class PartyGroupHungryState : PartyGroupState
{
	const string PartyIconLeft = "Party-Icon-Blue";
	/// <summary>
	/// Shared by every instance, so the half-second throttle in OnUpdateState applies to all hungry
	/// groups together, not to each group separately.
	/// </summary>
	static float lastPromptUpdate = 0;
	
	const string PartyIconRight = "Party-Icon-Green";
	const ToyType PartyLeftScan = (ToyType)29; // Blue
	const ToyType PartyRightScan = (ToyType)27; // Green
	
	const float UpdateFrequency = 0.50f;

	/// <summary>
	/// Current holder of each screen side's prompt, or null when that side has none. The HUD reads
	/// these through IsPromptingLeft and IsPromptingRight.
	/// </summary>
	static PartyGroupHungryState promptingLeft = null;
	static PartyGroupHungryState promptingRight = null;

	/// <summary>
	/// Every instance currently in this state, in entry order; this is the pool
	/// UpdatedPromptedStates picks from.
	/// </summary>
	static List<PartyGroupHungryState> s_availableStates = new List<PartyGroupHungryState>();
	
	/// <summary>
	/// True while this instance holds a side's prompt, with its icon and NFC listener set up. It is
	/// not set merely because the state is entered.
	/// </summary>
	bool isActive;
	bool iconVisible;
	
	GameObject iconObj;
	ObjectTracker objectTracker;

	/// <summary>
	/// Prompting only responds when a player is present and in the walk-trail state.
	/// </summary>
	protected bool IsAvailable
	{
		get
		{
			return CurrentPlayer != null && CurrentPlayer.InState<FarmPlayerWalkTrail>();
		}
	}

	public string nextStateID = "Busy";
	
	public override string StateName
	{
		get { return "Hungry"; }
	}
	
	public override void InitializeState (PartyAnimalGroup group)
	{
		base.InitializeState (group);
	}
	
	public override void OnEnterState()
	{
		base.OnEnterState();
		
		// The tracker is created once and kept across later entries. Registration retries with a
		// growing suffix: if 'party-' plus the object name is taken, it tries '_2', then '_3', and
		// so on.
		if (objectTracker == null)
		{
			objectTracker = gameObject.AddComponent<ObjectTracker>();
			objectTracker.isVisible = false;
		
			// Find a valid object name
			objectTracker.objectName = "party-" + name;
			string curObjectName = objectTracker.objectName;
			int objectIter = 2;
			while (!objectTracker.TryRegister(false))
			{
				string newObjectName = string.Format ("{0}_{1}", curObjectName, objectIter);
				objectTracker.objectName = newObjectName;
				++objectIter;
			}
		}
		
		// Entering never starts a prompt by itself; the next UpdatedPromptedStates pass decides.
		isActive = false;
		s_availableStates.Add (this);
	}
	
	public override void OnExitState()
	{
		// Removed first so that a later selection pass cannot pick this instance again.
		s_availableStates.Remove (this);
		
		StopPrompting();
		base.OnExitState ();
	}
	
	public static bool IsPromptingLeft
	{
		get { return promptingLeft != null; }
	}
	
	public static bool IsPromptingRight
	{
		get { return promptingRight != null; }
	}
	
	void OnDestroy()
	{
		// Lets a destroyed group leave the static list and release its prompt slot and listener.
		OnExitState();
	}
	
	void SpawnIcon(string iconName)
	{
		// Drops any previous icon, through its locator when it has one.
		if (iconObj != null)
		{
			// Destroy old icon
			var tracker = iconObj.GetComponent<ObjectGUILocator>();
			if (tracker != null)
			{
				tracker.DestroyObject();
			}
			else
			{
				Destroy (iconObj);
			}
			
			iconObj = null;
		}
		
		// Starts visible only if the player can use it now; OnUpdateState keeps this in step
		// afterwards.
		iconVisible = IsAvailable;
		objectTracker.isVisible = iconVisible;
		
		GameObject iconPrefab = PrefabRegister.Find (iconName);
		if (iconPrefab != null)
		{
			iconObj = Instantiate (iconPrefab);
			
			ObjectGUILocator locator = iconObj.GetComponent<ObjectGUILocator>();
			
			// Binds the icon to the tracker's registered name, including any suffix added in
			// OnEnterState.
			locator.objectName = objectTracker.objectName;
			locator.UpdateTracked();
			
			Button button = iconObj.GetComponentInChildren<Button>(true);
			if (button != null)
			{
				// Routes presses to OnIconPress on this object.
				button.eventMessage = "OnIconPress";
				button.eventReceivers = new GameObject[] { gameObject };
			}
			
			Transform child = iconObj.transform.Search ("icon");
			if (child != null)
			{
				SpriteRenderer sprite = child.GetComponent<Renderer>() as SpriteRenderer;
				if (sprite != null)
				{
					sprite.sprite = group.Icon;
				}
			}
		}
	}
	
	public override bool OnPlayerInteract (PartyIslandAnimal animal)
	{
		// Only the group currently prompting reacts, and only for an animal whose hunger is at
		// maximum. That animal is the one activated.
		if (isActive && IsAvailable && animal.IsHungry)
		{
			Activate (animal);
			return true;
		}
		return false;
	}
	
	public override void OnUpdateState (float dt)
	{
		if (isActive)
		{
			if (IsAvailable)
			{
				if (!iconVisible)
				{
					iconVisible = true;
					objectTracker.isVisible = true;
				}
			}
			else
			{
				if (iconVisible)
				{
					iconVisible = false;
					objectTracker.isVisible = false;
				}
			}
		}
		
		// Runs in every instance's update, but the shared timestamp lets only the first instance
		// past the 0.5 s mark run the selection.
		float delta = Time.unscaledTime - lastPromptUpdate;
		if (delta >= UpdateFrequency)
		{
			lastPromptUpdate = Time.unscaledTime;
			UpdatedPromptedStates();
		}
	}
	
	void Activate(PartyIslandAnimal activateAnimal = null)
	{
		// Stopping first clears this instance's icon, listener and side slot before the group
		// changes state.
		StopPrompting();
		group.SetState (nextStateID);
		
		// Interact with any hungry animal in the group
		if (activateAnimal == null)
		{
			// With no animal given (icon or NFC), a random hungry one from the group is used. If
			// there is none, only the group state changes.
			activateAnimal = group.GetRandomHungry();
		}
		
		if (activateAnimal != null)
		{
			PartyAnimalHungryState hungryState = activateAnimal.CurrentState as PartyAnimalHungryState;
			if (hungryState != null)
			{
				hungryState.InitiateInteraction();
			}
		}
	}
	
	void StartPrompting(bool isRight)
	{
		// Guarded so that a second call cannot add the NFC listener or spawn the icon twice.
		if (!isActive)
		{
			isActive = true;
			
			ActionButtonNFC nfc = GlobalFarmManagers.instance.actionButtonNFC;
			nfc.AddListener(gameObject, false);
			
			if (isRight)
			{
				// Green spawner
				SpawnIcon (PartyIconRight);
			}
			else
			{
				// Blue spawner
				SpawnIcon (PartyIconLeft);
			}
		}
	}
	
	void StopPrompting()
	{
		// Get rid of button icon
		if (iconObj != null)
		{
			// Destroy old icon
			var tracker = iconObj.GetComponent<ObjectGUILocator>();
			if (tracker != null)
			{
				tracker.DestroyObject();
			}
			else
			{
				Destroy(iconObj);
			}

			iconObj = null;
		}
		
		// The icon is removed even when this instance is not prompting; the listener and slots are
		// only touched when it was.
		if (isActive)
		{
			isActive = false;
			
			ActionButtonNFC nfc = GlobalFarmManagers.instance.actionButtonNFC;
			nfc.RemoveListener (gameObject);
			
			if (promptingLeft == this)
			{
				// Blue
				promptingLeft = null;
			}
			
			if (promptingRight == this)
			{
				// Green
				promptingRight = null;
			}
		}
	}
	
	static void UpdatedPromptedStates()
	{
		PartyGroupHungryState left = null;
		PartyGroupHungryState right = null;

		// With no available states both stay null, so any current holders are stopped below.
		if (s_availableStates.Count > 0)
		{
			Camera camera = GlobalFarmManagers.instance.farmCamera.camera;
			
			// Find all currently active (visible) spawner states, sorted by closest to camera
			PartyGroupHungryState[] sortedGroups = GetSortedGroups(camera);
			List<PartyGroupHungryState> leftStates = new List<PartyGroupHungryState>();
			List<PartyGroupHungryState> rightStates = new List<PartyGroupHungryState>();
			SplitGroups (camera, sortedGroups, leftStates, rightStates);
			
			// Choose one for each side, the one closest to the camera
			if (leftStates.Count > 0)
			{
				left = leftStates[0];
			}
			
			if (rightStates.Count > 0)
			{
				right = rightStates[0];
			}
		}
		
		// The old holder is stopped before the new one starts. A group that moves from left to
		// right is stopped here and then restarted by the right-side block with the green icon.
		if (left != promptingLeft)
		{
			if (promptingLeft != null)
			{
				promptingLeft.StopPrompting();
			}
			
			promptingLeft = left;
			
			if (promptingLeft != null)
			{
				promptingLeft.StartPrompting(false);
			}
		}
		
		if (right != promptingRight)
		{
			if (promptingRight != null)
			{
				promptingRight.StopPrompting();
			}
			
			promptingRight = right;
			
			if (promptingRight != null)
			{
				promptingRight.StartPrompting(true);
			}
		}
	}
	
	static PartyGroupHungryState[] GetSortedGroups (Camera camera)
	{
		Vector3 mainCamPos = camera.transform.position;
		// Sorts a copy by squared distance to the camera, which gives the same order as true
		// distance without square roots.
		List<PartyGroupHungryState> sortedGroups = new List<PartyGroupHungryState>(s_availableStates);
		sortedGroups.Sort ((x, y) => {
			return (x.transform.position - mainCamPos).sqrMagnitude.CompareTo (
				(y.transform.position - mainCamPos).sqrMagnitude);
		});
		
		return sortedGroups.ToArray();
	}
	
	static void SplitGroups (Camera camera, PartyGroupHungryState[] states, List<PartyGroupHungryState> leftStates, List<PartyGroupHungryState> rightStates)
	{
		for (int i = 0; i < states.Length; ++i)
		{
			Vector3 viewPos = camera.transform.InverseTransformPoint (states[i].transform.position);
			// Uses the camera's local x: zero or less counts as left, so a group straight ahead
			// goes to the left side.
			if (viewPos.x <= 0.0f)
			{
				// Left-half screen
				leftStates.Add (states[i]);
			}
			else
			{
				// Right-half screen
				rightStates.Add (states[i]);
			}
		}
	}
	
	void NFCAction(ToyType actionType)
	{
		// A scan only activates the instance holding the slot of the scanned side, so a blue scan
		// ignores the green holder and the reverse.
		if (isActive && IsAvailable)
		{
			if (actionType == PartyLeftScan)
			{
				// Blue
				if (promptingLeft == this)
				{
					Activate(null);
				}
			}
			else if (actionType == PartyRightScan)
			{
				// Green
				if (promptingRight == this)
				{
					Activate(null);
				}
			}
		}
	}
	
	void OnIconPress(Button.Event ev)
	{
		// Same guard as NFCAction, without the side check.
		if (isActive && IsAvailable)
		{
			Activate();
		}
	}
	
	public void FakeActivate()
	{
		// Performs the same activation as an icon press, callable from outside the class.
		if (isActive && IsAvailable)
		{
			Activate();
		}
	}
}
