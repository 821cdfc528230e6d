using System.Collections.Generic;
using UnityEngine;

public class WordPromptStoryAction : StoryAction
{
	public enum AudioType
	{
		letter = 0,
		word = 1,
		effect = 2,
	}

	[System.Serializable]
	public class AudioSettings
	{
		public AudioClip clip;
		public AudioType clipType;
		public int index;
	}

	/// <summary>
	/// Gets a value indicating whether this instance has an active WordPrompt.
	/// </summary>
	public static bool IsAnyActive { get { return ActiveWordPrompt != null; } }
	/// <summary>
	/// The WordPromptStoryAction that is currently being active in the world. Note that there should only
	/// be a single active at a time.
	/// </summary>
	public static WordPromptStoryAction ActiveWordPrompt { get; private set; }
	/// <summary>
	/// The actual StageWord that is currently being active in the world. Note that there should only
	/// be a single active at a time. And also this returns null if there is no active WordPrompt!
	/// </summary>
	public static StoryActionArea.StageWord ActiveWord { get { WordPromptStoryAction a = ActiveWordPrompt; return a != null ? a.word : null; } }

	/// <summary>
	/// Gets the Satchel prompt letter, meaning the letter that is needed to be caught next in Satchel.
	/// </summary>
	public static char ActivePromptLetter
	{
		get {
			WordPromptStoryAction a = ActiveWordPrompt;
			// Only yields a letter while a search is running and the word is unfinished, so the
			// index set by Update is expected to lie within the word's letters.
			if (a != null && a.word != null && !a.word.IsWordCompleted() && !a.allNemiesFound && a.searchingForNemies)
			{
				int index = a.currentSearchingIndex;
				return a.word.Letters[index];
			}
			// The null character means no letter is being prompted, including when no word prompt
			// is active.
			return '\0';
		}
	}

	/// <summary>
	/// The name of the sound group that will be used when letters are being played related to
	/// this word prompt.
	/// </summary>
	private const string SoundGroupName = "letters";
	/// <summary>
	/// Unused in this class.
	/// </summary>
	private const float OtherGroupsSound = 0.2f;

	public string wordID = string.Empty;
	public bool completeOnGuiTouch = false;
	public bool hideGlyhpsBeforeCompleted = false;
	public bool alwaysPromptForLetters = false;
	public bool blockForAudio = true;
	public float firstClipPause = 0.5f;
	public float pauseBetweenClips = 0.4f;
	public bool endWithTextAudio = true;
	public AudioSettings[] audioSettings;

	private int currentAudioClip = -1;
	private float nextAudioClip = 0;
	private bool playedCompletionEffect = false;
	private bool hasPlayedEndTextAudio = false;
	private bool wordIsComplete = false; // Used for the end sound and etc. effects.
	private bool autoCatchAllNemies = false;
	private bool allNemiesFound = false;
	private bool autoCatchOne = false;
	private const float promptSoundTime = 10f;
	private bool searchingForNemies = false;
	private bool allowCompletingNemies = false;
	private int currentSearchingIndex = -1;

	/// <summary>
	/// The StageWord this word prompt is using.
	/// </summary>
	private StoryActionArea.StageWord word;
	private int failedAttempts;
	private List<Nemie> nemies = new List<Nemie>();

	/// <summary>
	/// Gets the StageWord instance that this WordPromptStoryAction is using. This is the word that is
	/// being shown to the player.
	/// </summary>
	public StoryActionArea.StageWord Word { get { return word; } }
	/// <summary>
	/// Gets or sets if one Nemie related to this word prompt should be caught. This must be called multiple times
	/// per frame to make sure more than one Nemie is caught automatically.
	/// </summary>
	/// <value><c>true</c> if auto catch one; otherwise, <c>false</c>.</value>
	public bool AutoCatchOne { get { return autoCatchOne; } set { autoCatchOne = value; } }

	public int FailedAttempts
	{
		get { return failedAttempts; }
		set { failedAttempts = value; }
	}

	public bool AllowCompletion { get { return allowCompletingNemies; } }

	public bool AllowDroppingNemies { get { return true; } }

	public override Color SchemeColor { get { return Color.cyan; } }

	public override void InitializeAction(bool repeated)
	{
		// If the ID starts with a '*', pick the creative word
		bool isEnglish = this.wordID.Length == 0 || this.wordID[0] != '*';
		string id = isEnglish ? Localization.LT(this.wordID, false) : this.wordID.Substring(1);

		this.word = new StoryActionArea.StageWord(id);
		this.wordIsComplete = false;
		this.currentAudioClip = -1;
		this.playedCompletionEffect = false;
		this.hasPlayedEndTextAudio = false;
		this.autoCatchAllNemies = false;
		this.allNemiesFound = false;
		this.searchingForNemies = false;
		this.currentSearchingIndex = -1;
		this.failedAttempts = 0;
	}

	void Update()
	{
		if (ActionActive)
		{
			if (!wordIsComplete)
			{
				bool autoCatch = AutoCatchOne;
				// The wordIsComplete test is always true inside this branch, so autoCatchAllNemies
				// alone decides.
				autoCatch |= (this.autoCatchAllNemies && !wordIsComplete);

				WordPromptController promptController = WordPromptController.instance;
				int notFoundIndex = 0;
				// Kept so the alwaysPromptForLetters branch below reacts only on the frame the
				// last letter is found.
				bool wasAllNemiesFound = this.allNemiesFound;
				allNemiesFound = FoundAllNemies(out notFoundIndex);
				this.allowCompletingNemies = this.allNemiesFound;

				int notReadyIndex = 0;
				bool allNemiesReady = this.AllFoundNemiesReady(out notReadyIndex);
				// Compared with currentSearchingIndex to tell whether the first unready letter has
				// moved since the last prompt.
				bool searchingIndexChange = (currentSearchingIndex != notReadyIndex);

				// The continue button shows only when every letter is found, all are ready, none
				// is busy and no auto catch is running.
				if (this.allNemiesFound && allNemiesReady && !this.autoCatchAllNemies && !this.AnyFoundNemiesBusy())
				{
					AreaControlsGUIController.instance.continueButton = true;
					AreaControlsGUIController.instance.pulsateRightArrow = true;
				}
				else
				{
					AreaControlsGUIController.instance.continueButton = false;
					AreaControlsGUIController.instance.pulsateRightArrow = false;
				}

				if (!this.allNemiesFound)
				{
					// Starts a new prompt when idle, or when the first missing letter and the
					// first unready letter have both moved since the last prompt.
					if (!this.searchingForNemies || (this.currentSearchingIndex != notFoundIndex && this.searchingForNemies && searchingIndexChange))
					{
						// We are not searching for any nemie and thus we can start searching for the next letter. Otherwise we need
						// to stop the current prompt i.e. one nemie caught and status laptop count has been updated!
						searchingForNemies = true;
						currentSearchingIndex = notFoundIndex;
						promptController.PromptIndex(notFoundIndex, 1f);
						word.CurrentPromptedLetter = notFoundIndex;

						// And also start the sound.
						AudioClip clip = GetSprite.getSprite.GetLetterSound(word.Letters[currentSearchingIndex]);
						if (clip != null)
							GlobalCustomSound.Play2DClip(clip, Vector3.zero, 1f, "global");
						StoryActionArea area = Map.CurrentArea as StoryActionArea;
						if (area != null)
							area.PromptSpawnersForLetter(word.Letters[currentSearchingIndex]);
					}
					else if (!searchingIndexChange)
					{
						// Clears the prompt while the current letter is still being handled, so a
						// new prompt waits until the index changes.
						promptController.PromptIndex(-1, 1f);
						word.CurrentPromptedLetter = -1;
						StoryActionArea area = Map.CurrentArea as StoryActionArea;
						if (area != null)
							area.StopPromptingForLetter();
					}
				}
				else
				{
					// All of the Nemies were found, stop the prompt.
					if (this.searchingForNemies)
					{
						if (!this.alwaysPromptForLetters)
						{
							promptController.PromptIndex(-1, 1f);
							word.CurrentPromptedLetter = -1;
						}

						StoryActionArea area = Map.CurrentArea as StoryActionArea;
						if (area != null)
							area.StopPromptingForLetter();
					}
					else if (wasAllNemiesFound != this.allNemiesFound && this.alwaysPromptForLetters)
					{
						promptController.PromptIndex(0, 1f);
						word.CurrentPromptedLetter = 0;
					}
					searchingForNemies = false;
				}

				if (autoCatch && this.ActionWasExecuted)
				{
					// Catch ONE Nemie, note that the word might already be complete after we check it!
					int nextToCatchIndex = this.allNemiesFound ? word.Progress : notFoundIndex;
					if (nextToCatchIndex < word.Letters.Length)
					{
						Nemie nemie = Nemie.GetNemie(word.Letters[nextToCatchIndex], true);
						// A letter is caught only once every letter is found; otherwise the
						// spawner for the letter is poked instead.
						if (nemie != null && this.allNemiesFound)
						{
							// Note that we must wait for all Nemies to be ready!
							if (allNemiesReady)
								nemie.SimulateCaught(nextToCatchIndex);
						}

						// No need to catch a Nemie, it's empty but we must prompt the spawners as this is
						// needed for multicharacter areas.
						else if (allNemiesReady && parentActionArea != null)
						{
							var spawner = parentActionArea.GetSpawnerActivator(word.Letters[nextToCatchIndex]);
							if (spawner != null)
								spawner.FakeInteraction();
						}
					}
				}
				
				wordIsComplete = word.IsWordCompleted();
				if (wordIsComplete)
				{
					if (!playedCompletionEffect)
					{
						playedCompletionEffect = true;
						WordPromptController.instance.PlayWordCompleteEffect();
					}

					// Cleared on completion so ActivePromptLetter and IsAnyActive stop reporting
					// this prompt while its audio plays.
					if (ActiveWordPrompt == this)
						ActiveWordPrompt = null;
					currentAudioClip = -1;
					// The first clip waits firstClipPause seconds; with the default this is 0.5
					// seconds after completion.
					nextAudioClip = firstClipPause;
					AreaControlsGUIController.instance.continueButton = false;
					AreaControlsGUIController.instance.pulsateRightArrow = false;
				}

				// Reset every frame, so auto catching one needs the flag set again on each frame.
				AutoCatchOne = false;
			}
			else
			{
				// After completion the frames count down nextAudioClip and step through
				// audioSettings one clip at a time.
				nextAudioClip -= Time.deltaTime;
				if (nextAudioClip <= 0f)
					PlayNextClip();
			}
		}
		else if (wordIsComplete && (currentAudioClip < audioSettings.Length))
		{
			// This is an edge case where the action has finished playing the audio but AutoCatchAllNemies was used before the audio was finished.
			nextAudioClip -= Time.deltaTime;
			if (nextAudioClip <= 0f)
				PlayNextClip();
		}
	}

	private bool FoundAllNemies(out int notFoundIndex)
	{
		notFoundIndex = -1;
		if (this.wordIsComplete)
			return true;
		return Nemie.HasAllNemies(this.nemies, this.word, out notFoundIndex);
	}

	private bool AllFoundNemiesReady(out int notReadyIndex)
	{
		notReadyIndex = -1;
		Nemie.GetAllNemies(this.nemies, this.word);

		bool allReady = true;
		for (int i = 0; i < this.nemies.Count; ++i)
		{
			if (this.nemies[i] != null && !this.nemies[i].IsReady)
			{
				allReady = false;
				// The nemies list starts at the word's current progress, so list position i maps
				// to letter Progress + i; with Progress 2 and i 1 this gives 3.
				notReadyIndex = this.word.Progress + i;
				break;
			}
		}

		return allReady;
	}

	private bool AnyFoundNemiesBusy()
	{
		Nemie.GetAllNemies(this.nemies, this.word);

		bool anyBusy = false;
		for (int i = 0; i < this.nemies.Count; ++i)
		{
			if (this.nemies[i] != null && this.nemies[i].IsBusy)
			{
				anyBusy = true;
				break;
			}
		}

		return anyBusy;
	}

	/// <summary>
	/// Plays the next clip. When the last clip is played, manages the hiding of the word prompt GUI to finish this story action.
	/// </summary>
	private void PlayNextClip()
	{
		// Starts at -1, so the first call plays entry 0.
		currentAudioClip += 1;
		if (currentAudioClip < audioSettings.Length)
		{
			AudioClip clip = audioSettings[currentAudioClip].clip;
			// An entry whose index equals the step replaces the clip at that array position and
			// sets the highlight; when several match, the last one wins.
			for (int i = 0; i < audioSettings.Length; ++i)
			{
				if (audioSettings[i].index == currentAudioClip)
				{
					clip = audioSettings[i].clip;
					if (audioSettings[i].clipType == AudioType.letter)
					{
						WordPromptController.instance.HighlightIndex(i);
					}
					else if (audioSettings[i].clipType == AudioType.word)
					{
						WordPromptController.instance.ToggleHighlightAll(false);
					}
					else if (audioSettings[i].clipType == AudioType.effect)
					{
						WordPromptController.instance.ToggleHighlightAll(true);
					}
				}
			}

			// The wait lasts as long as the clip; the pause between clips is added for every clip
			// except the last, e.g. a 1.2 second clip with the 0.4 default waits 1.6 seconds.
			nextAudioClip = clip.length;
			GlobalCustomSound.Play2DClip(clip, Vector3.zero, 1f, SoundGroupName);

			// If this wasn't the last clip, assign the next time to transition to the next character.
			if (currentAudioClip < audioSettings.Length - 1)
				nextAudioClip += pauseBetweenClips;
		}
		else
		{
			// We have played through all the clips now
			WordPromptController.instance.RemoveGUI();
		}
	}

	public override void ExecuteAction()
	{
		autoCatchAllNemies = false;
		
		wordIsComplete = false;
		currentAudioClip = -1;
		WordPromptController controller = WordPromptController.instance;
		if (controller != null)
			controller.NewWord(word.ToString(), completeOnGuiTouch, hideGlyhpsBeforeCompleted);
		else
			Debug.LogWarning("Failed to find LetterGUI to display word: " + word.ToString());

		// Only one prompt is tracked; a second execute replaces the first as the active prompt and
		// logs a warning.
		if (ActiveWordPrompt != null)
			Debug.LogWarning("More than one word prompt story action is active at the same time!");

		ActiveWordPrompt = this;
		hasPlayedEndTextAudio = false;
		failedAttempts = 0;
	}

	public override bool IsActionDone()
	{
		if (wordIsComplete)
		{
			// With blockForAudio the action is done only after every configured clip has been
			// started; the narrator repeat happens once.
			bool read = !blockForAudio || !(currentAudioClip < audioSettings.Length);
			if (read && endWithTextAudio && !hasPlayedEndTextAudio)
			{
				hasPlayedEndTextAudio = true;
				DisplayTextStoryAction action = StoryTextController.instance.GetActiveTextStory();
				if (action != null)
				{
					action.RepeatNarrator(SoundGroupName);
				}
			}

			return read;
		}

		return false;
	}

	public override void DeinitializeAction(bool reset = false)
	{
		base.DeinitializeAction(reset);

		// Only the prompt that is still registered removes the display, so it does not clear one
		// owned by another prompt.
		if (ActiveWordPrompt == this)
		{
			WordPromptController.instance.RemoveGUI();
			ActiveWordPrompt = null;
		}

		failedAttempts = 0;
	}

	public void CatchAllLetters()
	{
		// Auto catching starts only after the action has run, since Update catches letters only
		// when ActionWasExecuted.
		if (!this.ActionWasExecuted)
			return;

		autoCatchAllNemies = true;
	}
}
