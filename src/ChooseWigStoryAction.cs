/*
 * Offers a choice of wig objects already in the scene. On selection it reparents the chosen one to
 * a bone on the actor and flies it there along a raised spline over attachTime seconds.
 * InitializeAction resolves the actor, which is the active player when actorIsPlayer is set, and
 * the bone, and unequips items of type "hat" from the actor's CharacterEquip. ExecuteAction builds
 * the offered list from the optional mask and shows it at the bone. WigChoosen records the pick
 * and calls AttachWig to capture the start pose. LateUpdate then animates each frame until the
 * timer reaches attachTime and snaps the wig to its final local pose.
 */
using UnityEngine;

public class ChooseWigStoryAction : StoryAction {
	public bool actorIsPlayer;
	public Transform actor;
	public string attachBoneName = string.Empty;
	public float attachTime = 1f;
	public float interpolationHeight = 1f;
	public Vector2 promptScreenSpaceOffset = Vector2.zero;
	public Vector2 promptViewportOffset = Vector2.zero;
	public AudioClip choiceSound;
	
	public Choice[] choices;
	
	public IntStoryVariable returnVariable;
	public IntStoryVariable maskVariable;
	
	private bool hasChosen;
	private int[] usedChoices;
	private Transform attachTo;
	/// <summary>
	/// Start and target pose for the flight, captured in AttachWig and read by LateUpdate.
	/// </summary>
	private Quaternion startRotation = Quaternion.identity;
	private Vector3 startScale = Vector3.zero;
	private Vector3 targetScale = Vector3.zero;
	private Choice chosen;
	private Transform chosenItem;
	private float timer;
	private bool isDone;
	private Spline spline;
	private Vector3[] splinePoints;
	
	public override void InitializeAction(bool repeated) {
		hasChosen = false;
		isDone = false;
		
		if(actorIsPlayer) {
			PlayerManager.SpawnedCharacterInfo playerInfo = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
			actor = playerInfo.characterObject.transform;
		}
		if(actor != null) {
			// When the bone is not found, the actor root is used so the wig still has somewhere to
			// go.
			attachTo = actor.Search(attachBoneName);
			if(attachTo == null) {
				attachTo = actor;
				Debug.LogWarning("ChooseWigStoryAction could not found bone: " + attachBoneName, this);
			}
			
			CharacterEquip characterEquip = actor.GetComponentInChildren<CharacterEquip>();
			if(characterEquip != null && characterEquip.ToyCustomize != null) {
				characterEquip.ToyCustomize.UnequipItemsWithType("hat", int.MaxValue);
				characterEquip.Reload();
			}
		} else {
			Debug.LogError("ChooseWigStoryAction doesn't have an actor set.", this);
		}
		
		// A null choice transform would fail in AttachWig when that choice is picked.
		for(int i = 0; i < choices.Length; i++) {
			if(choices[i].transform == null) {
				Debug.LogError("ChooseWigStoryAction missing choice transform at index " + i, this);
			}
			if(choices[i].icon == null) {
				Debug.LogError("ChooseWigStoryAction missing choice icon at index " + i, this);
			}
		}
	}
	
	public override void ExecuteAction() {
		hasChosen = false;
		isDone = false;
		// Clearing the timer here restarts the flight on each run.
		timer = 0f;
		ChoicesHudGUIController hud = FarmGUIController.instance.ChoicesHud;
		// Bit i enables choices[i]; mask 3 with three choices offers {0, 1}.
		if(maskVariable != null) {
			int mask = maskVariable.value;
			int maskCount = 0;
			for(int i = 0; i < choices.Length; i++) {
				if((mask & (1 << i)) != 0) {
					maskCount++;
				}
			}
			usedChoices = new int[maskCount];
			int maskIndex = 0;
			for(int i = 0; i < choices.Length; i++) {
				if((mask & (1 << i)) != 0) {
					usedChoices[maskIndex++] = i;
				}
			}
		} else {
			usedChoices = new int[choices.Length];
			for(int i = 0; i < choices.Length; i++) {
				usedChoices[i] = i;
			}
		}
		
		Sprite[] icons = new Sprite[usedChoices.Length];
		string[] analyticEventNames = new string[usedChoices.Length];
		for(int i = 0; i < usedChoices.Length; i++) {
			int index = usedChoices[i];
			icons[i] = choices[index].icon;
			analyticEventNames[i] = choices[index].analyticEventName;
		}
		hud.SetIcons(icons, null, analyticEventNames);
		// Needs attachTo from InitializeAction; without an actor it is null here.
		hud.SetPosition(attachTo.position, promptScreenSpaceOffset, promptViewportOffset);
		hud.DisplayChoices(WigChoosen);
	}
	
	private void WigChoosen(int index) {
		hasChosen = true;
		isDone = false;
		if(index >= 0 && index < usedChoices.Length) {
			int choiceIndex = usedChoices[index];
			
			if(returnVariable != null) {
				returnVariable.value = choiceIndex;
			}
			if(maskVariable != null) {
				// Clears the picked wig's bit so it is not offered on a later run.
				maskVariable.value &= ~(1 << choiceIndex);
			}
			
			// Must be set before AttachWig, which reads chosen.useCustomTransform.
			chosen = choices[choiceIndex];
			
			AttachWig(choices[choiceIndex].transform);
			if(choiceSound != null) {
				GlobalCustomSound.Play2DClip(choiceSound);
			}
		} else {
			isDone = true; // No need for lerping to animate.
			Debug.LogError("A choice outside of the range was choosed: " + index);
		}
		
		ChoicesHudGUIController hud = FarmGUIController.instance.ChoicesHud;
		hud.UnregisterActionButtonListeners();
		hud.Hide();
	}
	
	private void AttachWig(Transform transform) {
		// Setting Transform.parent keeps the world pose, so the wig starts where it stood.
		// localScale is read after reparenting, so startScale is relative to the bone.
		transform.parent = attachTo;
		chosenItem = transform;
		startRotation = transform.rotation;
		startScale = transform.localScale;
		if(chosen.useCustomTransform) {
			targetScale = chosen.customScale;
		} else {
			targetScale = Utility.VectorMult(startScale, attachTo.localScale);
		}
		// Only an enabled TrackFollower is switched off and logged.
		TrackFollower follower = chosenItem.GetComponent<TrackFollower>();
		if(follower != null && follower.enabled) {
			Debug.Log("Disabled track follower for wig.", this);
			follower.enabled = false;
		}
		// Only point 0 is fixed here. LateUpdate fills points 1 to 3 of this array every frame
		// from the bone's current pose, so the target follows a moving bone.
		splinePoints = new Vector3[4];
		splinePoints[0] = transform.position;
		spline = new Spline(splinePoints, false);
	}
	
	protected void LateUpdate() {
		// chosenItem is null until a pick and is cleared on deinit, so no animation runs before or
		// after the action.
		if(ActionActive && chosenItem != null && !isDone) {
			timer += Time.deltaTime;
			// isDone flips on the frame the timer passes attachTime. That frame skips
			// interpolation and snaps to the final pose.
			isDone = timer >= attachTime;
			
			if(!isDone) {
				// For example, attachTime 1 and timer 0.25 give fraction 0.25 and a spline
				// parameter of 0.25 × 3 = 0.75.
				float fraction = timer / attachTime;
				Vector3 start = splinePoints[0];
				Vector3 target = attachTo.position;
				Quaternion rotation = attachTo.rotation;
				if(chosen.useCustomTransform) {
					target = (attachTo.TransformPoint(chosen.customPosition));
					rotation = attachTo.rotation * Quaternion.Euler(chosen.customRotation);
				}
				// The first control point sits 40% of the way across and 0.7 × interpolationHeight
				// above the mid height; the second sits 80% across at the full height. For start
				// (0,0,0), target (10,2,0) and height 1, this gives (4, 1.7, 0) and (8, 2, 0).
				splinePoints[1] = new Vector3((start.x * .6f + target.x * .4f), (start.y + target.y) * .5f + interpolationHeight * 0.7f, (start.z * .6f + target.z * .4f));
				splinePoints[2] = new Vector3((start.x * .2f + target.x * .8f), (start.y + target.y) * .5f + interpolationHeight, (start.z * .2f + target.z * .8f));
				splinePoints[3] = target;
				chosenItem.position = spline.GetPosition(fraction * (splinePoints.Length - 1));
				chosenItem.rotation = Quaternion.Lerp(startRotation, rotation, fraction);
				chosenItem.localScale = Vector3.Lerp(startScale, targetScale, fraction);
			} else {
				// The final pose is set in local space because the wig is now a child of attachTo.
				if(chosen.useCustomTransform) {
					chosenItem.localPosition = chosen.customPosition;
					chosenItem.localRotation = Quaternion.Euler(chosen.customRotation);
					chosenItem.localScale = targetScale;
				} else {
					chosenItem.localPosition = Vector3.zero;
					chosenItem.localRotation = Quaternion.identity;
					chosenItem.localScale = targetScale;
				}
			}
		}
	}
	
	public override bool IsActionDone() {
		// Both a pick and the finished flight are needed, so the story waits for the animation.
		return hasChosen && isDone;
	}
	
	public override void DeinitializeAction(bool reset = false) {
		ChoicesHudGUIController hud = FarmGUIController.instance.ChoicesHud;
		hud.Hide();
		timer = 0f;
		hasChosen = false;
		isDone = false;
		chosen = null;
		// Stops LateUpdate; the wig stays parented to the bone.
		chosenItem = null;
		
		base.DeinitializeAction(reset);
	}
	
	[System.Serializable]
	public class Choice {
		public Transform transform;
		public Sprite icon;
		public bool useCustomTransform;
		public Vector3 customRotation;
		public Vector3 customScale;
		public Vector3 customPosition;
		public string analyticEventName;
	}
}
