/*
 * Shows localized story text and runs a voice-over plus a word-highlight sequence for it, all
 * driven frame by frame in Update. Execute sets the text, queues the narrator clips and resets the
 * timers. Update then plays each clip after its pause, colours words one at a time and optionally
 * hides the text after a timer. The action counts as done only when the timer, the highlights and
 * the clip queue have all finished. RepeatNarrator restarts the voice and highlights without
 * setting the text again.
 */
using UnityEngine;
using System.Collections.Generic;

public class DisplayTextStoryAction : StoryAction {
	//Display text
	public string textID = string.Empty;
	public float textDisplayTime = 3f;
	public bool useTimer;

	private string text = string.Empty;
	
	//Highlight text
	public float[] HighlightTimes;
	
	private float highlightTimer;
	private int highlightIndex;

	private float textDisplayTimer;
	private bool runningTimer;
	
	/// <summary>
	/// -1 means no keyword. Any other value is a word index that is highlighted at execute and
	/// sparkles when the sequence reaches it.
	/// </summary>
	public int keywordIndex = -1;
	
	public enum ParameterType {
		CurrentCharacter,
		Other,
		OtherCharacter
	}
	
	[System.Serializable]
	public class CharacterSpecificAudio {
		public Toys.ToyType toyType;
		public AudioClip[] audioClip;
		public float[] timeBetweenClips;
	}

	[System.Serializable]
	public class ParameterAudio{
		public ParameterType paramType;
		public string typeString;
		/// <summary>
		/// The position in the clip list where this clip is inserted. An index at or past the end
		/// appends the clip instead.
		/// </summary>
		public int insertAtIndex;
		public AudioClip audioClip;
		public float timeBeforeClip;
	}
	
	//Narrative voice-over
	private const string SoundGroupName = "narrator";

	public bool moveDownWhenNoPrompt;
	public bool moveUpWhenPrompt;
	public float moveAnimTime = 1f;
	
	public CharacterSpecificAudio[] characterSpecificNarrativeVoice;
	public AudioClip[] narrativeVoice;
	public float[] timeBetweenClips;
	public ParameterAudio[] parameterClips;

	private AudioClip[] playingClips;
	private float[] playingPauseTimes;
	/// <summary>
	/// -1 means no voice-over is running. IsActionDone waits for it to return to -1.
	/// </summary>
	private int playingClipIndex = -1;
	private float playingTimer;
	private string playingSoundGroup;

	/// <summary>
	/// Static, so the value is shared by every instance. It fills the second text parameter and
	/// selects the non-character parameter clips.
	/// </summary>
	public static string OtherTextString{
		get;
		set;
	}

	public override Color SchemeColor{
		get{
			return new Color (0.3f, 0.5f, 1.0f);
		}
	}

	private string GetCurrentCharacterName(){
		PlayerManager.SpawnedCharacterInfo currentSpawnedCharacter = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter ();
		if (currentSpawnedCharacter == null) {
			return string.Empty;
		}
		// The enum name is lowercased and then its first letter is raised, so a name such as ABC
		// becomes Abc. An empty name passes through unchanged.
		string lowerCase = currentSpawnedCharacter.characterType.ToString (). ToLower ();
		if (lowerCase.Length > 0) {
			char[] charArray = lowerCase.ToCharArray ();
			charArray[0] = char.ToUpper(charArray[0]);
			lowerCase = new string(charArray);
		}
		return lowerCase;
	}

	/// <summary>
	/// Clears all playback and timer state so that a repeated run starts from scratch.
	/// </summary>
	public override void InitializeAction (bool repeated) {
		highlightIndex = 0;
		highlightTimer = 0f;
		
		playingClipIndex = -1;
		playingClips = null;
		playingPauseTimes = null;
		playingTimer = 0f;
		
		textDisplayTimer = 0f;
		runningTimer = false;
	}

	/// <summary>
	/// The first character-specific entry whose toy type matches the active character and whose
	/// clip array is set wins, together with its own pause times. If there is no character or no
	/// match, the default clips and pauses are used. Either set then gets the parameter clips
	/// inserted.
	/// </summary>
	private AudioClip[] GetAudioClips (out float[] pauseTimes) {
		// Loop through character specific narrative voice stuff
		if (characterSpecificNarrativeVoice.Length > 0) {
			PlayerManager.SpawnedCharacterInfo currentSpawnedCharacter = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter ();
			if (currentSpawnedCharacter != null) {
				Toys.ToyType currentCharacterType = currentSpawnedCharacter.characterType;
				for (int i = 0; i < characterSpecificNarrativeVoice.Length; i++) {
					if (characterSpecificNarrativeVoice[i].toyType == currentCharacterType && characterSpecificNarrativeVoice[i].audioClip != null) {
						pauseTimes = characterSpecificNarrativeVoice[i].timeBetweenClips;
						return GetAudioClipsWithParam(characterSpecificNarrativeVoice[i].audioClip, ref pauseTimes);
					}
				}
			}
		}
		pauseTimes = timeBetweenClips;
		return GetAudioClipsWithParam(narrativeVoice, ref pauseTimes);
	}
	
	/// <summary>
	/// Example: clips [A,B] with pauses [0.5] are padded to pauses [0.5,0]. A matching entry with
	/// insertAtIndex 1 gives clips [A,P,B] and pauses [0.5,t,0]. Inserts shift the later items, so
	/// each entry's index refers to the list as already grown by the entries before it.
	/// </summary>
	private AudioClip[] GetAudioClipsWithParam(AudioClip[] clips, ref float[] pauseTimes){
		if (parameterClips == null || parameterClips.Length == 0) {
			return clips;
		}
		// With no active character the type stays at the enum's zero value, and its name is still
		// compared below.
		Toys.ToyType currentType = 0;
		PlayerManager.SpawnedCharacterInfo currentSpawnedCharacter = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter ();
		if (currentSpawnedCharacter != null) {
			currentType = currentSpawnedCharacter.characterType;
		}
		List<AudioClip> listClips = new List<AudioClip>(clips);
		List<float> listTimes = new List<float>(pauseTimes);
		// A missing pause entry means no pause before that clip.
		while (listTimes.Count < listClips.Count) {
			listTimes.Add(0f);
		}
		foreach (ParameterAudio pa in parameterClips) {
			if (pa.paramType == ParameterType.CurrentCharacter) {
				if (pa.typeString == currentType.ToString()){
					if (pa.insertAtIndex >= listClips.Count){
						listClips.Add(pa.audioClip);
						listTimes.Add(pa.timeBeforeClip);
					} else {
						listClips.Insert(pa.insertAtIndex, pa.audioClip);
						listTimes.Insert(pa.insertAtIndex, pa.timeBeforeClip);
					}
				}
			} else {
				// Non-character entries match OtherTextString case-insensitively.
				// Current-character entries above need the exact enum name.
				if (DisplayTextStoryAction.OtherTextString != null && pa.typeString.ToUpper() == OtherTextString.ToUpper()) {
					if (pa.insertAtIndex >= listClips.Count){
						listClips.Add(pa.audioClip);
						listTimes.Add(pa.timeBeforeClip);
					} else {
						listClips.Insert(pa.insertAtIndex, pa.audioClip);
						listTimes.Insert(pa.insertAtIndex, pa.timeBeforeClip);
					}
				}
			}
		}
		pauseTimes = listTimes.ToArray();
		return listClips.ToArray();
	}
	
	public override void ExecuteAction () {
		string currentCharacterName = GetCurrentCharacterName(); 
		// The character name and OtherTextString are passed to the localizer as text parameters.
		text=Localization.LT(textID, false, currentCharacterName, DisplayTextStoryAction.OtherTextString);

		StoryTextController.instance.SetActiveTextStory(this);
		StoryTextController.instance.SetText(text);
		StoryTextController.instance.SetWordPromptMoving(moveDownWhenNoPrompt, moveUpWhenPrompt, moveAnimTime);

		if (keywordIndex != -1) {
			StoryTextController.instance.HighlightIndex(keywordIndex, true);
		}
		
		StoryTextController.instance.ShowAll();

		textDisplayTimer = 0f;
		
		// Any narrator clips still playing are stopped before the new queue starts. With the voice
		// setting off, playingClipIndex stays -1, so the voice never holds up completion.
		if (GameSettings.UseNarrativeVoice) {
			SoundGroup.StopGroup(SoundGroupName);
			
			playingClips = GetAudioClips(out playingPauseTimes);
			playingClipIndex = 0;
			playingTimer = 0f;
			playingSoundGroup = SoundGroupName;
		}
		
		if (useTimer) {
			runningTimer = true;
		}
	}
	
	/// <summary>
	/// highlightIndex must pass HighlightTimes.Length. With two times, the index must reach 3,
	/// which includes the final revert step.
	/// </summary>
	public override bool IsActionDone () {
		return !(useTimer && runningTimer) && highlightIndex > HighlightTimes.Length && playingClipIndex == -1 && ActionWasExecuted;
	}
	
	public override void DeinitializeAction (bool reset=false) {
		StoryTextController.instance.HighlightIndex(keywordIndex, false);
		StoryTextController.instance.HideAll();
		runningTimer = false;
		
		base.DeinitializeAction (reset);
	}
	
	/// <summary>
	/// Restarts the voice and the highlights, and marks the action active again. The text and the
	/// display timer are left alone. A custom sound group only changes where the new clips play;
	/// the stop call still targets the narrator group.
	/// </summary>
	public void RepeatNarrator (string soundGroup=null) {
		highlightTimer = 0f;
		highlightIndex = 0;
		
		ActionActive = true;
		
		if (GameSettings.UseNarrativeVoice) {
			SoundGroup.StopGroup(SoundGroupName);
			
			playingClips = GetAudioClips(out playingPauseTimes);
			playingClipIndex = 0;
			playingTimer = 0f;
			
			playingSoundGroup = soundGroup!=null ? soundGroup : SoundGroupName;
		}
	}
	
	private void Update () {
		if (ActionActive) {
			//Playing narrative voice over
			if (playingClipIndex >= 0 && playingClips != null) {
				if (playingClipIndex < playingClips.Length) {
					// A missing pause entry counts as zero wait.
					float pauseTime = playingPauseTimes!=null && playingClipIndex < playingPauseTimes.Length ? playingPauseTimes[playingClipIndex] : 0f;
					playingTimer += Time.deltaTime;
					if (playingTimer >= pauseTime) {
						AudioClip clip = playingClips[playingClipIndex];
						if (clip != null) {
							GlobalCustomSound.Play2DClip(clip, Vector3.zero, GameSettings.NarrativeVoiceVolume, playingSoundGroup);
							// The timer is set to minus the clip's length, so the next pause is
							// counted from when this clip ends. For example, a 2 s clip followed
							// by a 0.5 s pause starts the next clip 2.5 s later.
							playingTimer = -clip.length;
						}
						else {
							playingTimer = 0f;
						}
						playingClipIndex++;
					}
				}
				else {
					playingClips = null;
					playingPauseTimes = null;
					playingClipIndex = -1;
					playingTimer = 0f;
					playingSoundGroup = null;
				}
			}
			//Play highlights
			if (highlightIndex <= HighlightTimes.Length) {
				highlightTimer += Time.deltaTime;
				
				float highlightTime = 0.4f;
				if (highlightIndex < HighlightTimes.Length) {
					highlightTime = HighlightTimes[highlightIndex];
				}
				if (highlightTimer > highlightTime) {
					//Highlight
					if (highlightIndex < HighlightTimes.Length) {
						StoryTextController.instance.ColorWordIndex(highlightIndex);
					}
					
					//Revert
					if (highlightIndex == HighlightTimes.Length) {
						StoryTextController.instance.RevertColorIndex(HighlightTimes.Length-1);
					}
					
					//Sparkle
					if (highlightIndex == keywordIndex) {
						StoryTextController.instance.PlaySparkels(keywordIndex);
					}
					
					highlightIndex++;
					highlightTimer = 0f;
				}
			}
		}
		
		// The display timer runs even while the action is inactive. It only hides the text;
		// completion is still decided by IsActionDone.
		if (useTimer && runningTimer) {
			textDisplayTimer += Time.deltaTime;
			if (textDisplayTimer >= textDisplayTime) {
				runningTimer = false;
				StoryTextController.instance.HideAll();
			}
		}
	}
}
