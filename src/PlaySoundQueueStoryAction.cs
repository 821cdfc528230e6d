using System;
using UnityEngine;


/// <summary>
/// Plays a list of clips one after another. Entries for the current character type take priority
/// over the shared queue.
/// </summary>
public class PlaySoundQueueStoryAction : StoryAction
{
	// Private typedefs

	[System.Serializable]
	public class CharacterSpecificAudio
	{
		public Toys.ToyType toyType;
		/// <summary>
		/// Each character's queue is indexed the same way as the shared queue, one entry per step.
		/// </summary>
		public QueuedAudio[] audioQueue;
	}

	[System.Serializable]
	public class QueuedAudio
	{
		public AudioClip audioClip;
		/// <summary>
		/// Extra seconds waited after a clip ends before the next one starts. For a 2 s clip with
		/// 0.5 added, the next clip starts after 2.5 s.
		/// </summary>
		public float additionalTime = 0f;
	}


	// Public fields

	public CharacterSpecificAudio[] characterSpecificAudio;
	public QueuedAudio[] audioQueue;
	public AudioSource source;
	public float pitch = 1.0f;
	public float volume = 1.0f;
	public StoryCondition runUntilCondition;

	// State

	private bool startPlaying;
	private bool finishedPlaying;
	private float nextSoundTimer;
	private float nextSoundTime;
	private int currentSoundIndex;


	// Private methods

	void Start(){
		if ( source == null ){
			source = (AudioSource)GetComponent(typeof(AudioSource));
		}
	}

	// Public methods

	/// <summary>
	/// Gets ready the AudioSouce and initializes states.
	/// </summary>
	public override void InitializeAction(bool repeated)
	{
		startPlaying = false;
		finishedPlaying = false;
		currentSoundIndex = 0;
	}


	private QueuedAudio GetNextAudioClip(){
		int index = currentSoundIndex;

		// The first entry matching the character type that still has a clip at this index wins.
		// Once a character queue runs out, later indexes fall back to the shared queue.
		if (characterSpecificAudio.Length > 0){
			PlayerManager.SpawnedCharacterInfo characterInfo = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
			if (characterInfo != null){
				Toys.ToyType characterType = characterInfo.characterType;
				for (int i=0;i<characterSpecificAudio.Length;i++){
					if (characterSpecificAudio[i].toyType == characterType && index < characterSpecificAudio[i].audioQueue.Length){
						return characterSpecificAudio[i].audioQueue[index];
					}
				}
			}
		}

		if (audioQueue.Length > 0 && index < audioQueue.Length){
			return audioQueue[index];
		}
		// A null result means the queue is exhausted, and Update treats that as finished.
		return null;
	}

	/// <summary>
	/// Play the queued audio clips one after another through the AudioSource or through the global emitter.
	/// </summary>
	public override void ExecuteAction()
	{
		// Get first audioClip
		currentSoundIndex = 0;
		QueuedAudio nextAudio = GetNextAudioClip();

		if (nextAudio != null) {
			// The wait is the clip length plus the extra time, not the time the source actually
			// reports as playing.
			nextSoundTime = nextAudio.audioClip.length+nextAudio.additionalTime;

			if (source != null){
				source.loop = false;
				source.pitch = pitch;
				source.volume = volume;

				source.clip = nextAudio.audioClip;
				source.Play();
			} else {
				// With no source, clips go to the global emitter. Those clips can't be stopped by
				// DeinitializeAction.
				GlobalCustomSound.Play2DClip(nextAudio.audioClip,Vector3.zero,volume,"global");
			}
		}
		startPlaying = true;
	}

	void Update(){
		if (startPlaying && !finishedPlaying){
			// Check if we should switch to next clip
			nextSoundTimer+=Time.deltaTime; 
			// nextSoundTimer is not reset in ExecuteAction, so time left over from an earlier run
			// carries into the first wait.
			if ( nextSoundTimer >= nextSoundTime ) {
				currentSoundIndex++;
				nextSoundTimer = 0f;

				// get next sound
				QueuedAudio nextAudio = GetNextAudioClip();

				if (nextAudio != null){
					// Set next sound time as well
					nextSoundTime = nextAudio.audioClip.length+nextAudio.additionalTime;

					if (source != null){
						source.loop = false;
						source.pitch = pitch;
						source.volume = volume;

						source.clip = nextAudio.audioClip;
						source.Play();
					} else {
						GlobalCustomSound.Play2DClip(nextAudio.audioClip,Vector3.zero,volume,"global");
					}
				} else {
					finishedPlaying = true;
				}
			}

			// The condition only stops further clips from being queued. A clip that is already
			// playing keeps going.
			if ( runUntilCondition != null && runUntilCondition.IsConditionMet() ) {
				finishedPlaying = true;
			}
		}
	}

	/// <summary>
	/// Returns whether the queue has started playing.
	/// </summary>
	public override bool IsActionDone()
	{
		// The action reports done as soon as playback starts, so the story moves on while Update
		// keeps stepping through the queue.
		return startPlaying;
	}

	/// <summary>
	/// Stop any playing sound and reset the action state.
	/// </summary>
	public override void DeinitializeAction(bool reset = false)
	{
		if (source != null){
			source.Stop();
		}
		startPlaying = false;
		base.DeinitializeAction (reset);
	}
}
