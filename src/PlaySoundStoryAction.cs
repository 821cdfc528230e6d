using System;
using UnityEngine;


/// <summary>
/// Plays one clip, picked at random, with optional looping that can hold the story for a set time
/// or until a condition is met.
/// </summary>
public class PlaySoundStoryAction : StoryAction
{
	// Private typedefs

	[System.Serializable]
	public class CharacterSpecificAudio {
		public Toys.ToyType toyType;
		public AudioClip[] audioClips;
	}


	// Public fields
	public CharacterSpecificAudio[] characterSpecificAudio;
	public AudioClip[] audioClips;
	public AudioSource source;
	public bool looping;
	public float pitch = 1.0f;
	public float volume = 1.0f;
	
	//Used for both delay if not looping, and duration if looping
	public float loopingTime;

	// If looping and waitForLoop is true, will loop until loopingTime is done
	public bool waitForLoop;
	public StoryCondition runUntilCondition;


	// State

	private bool playedSound;
	private bool loopingDone;
	private float loopTimer;


	// Private methods

	private void Start(){
		if ( source == null ){
			//Get the audioSource on our game object
			source = (AudioSource)GetComponent(typeof(AudioSource));
		}
	}


	// Public methods

	/// <summary>
	/// Gets ready the AudioSouce and initializes states.
	/// </summary>
	public override void InitializeAction(bool repeated)
	{
		playedSound = false;
		loopingDone = false;
		loopTimer = 0f;
	}

	AudioClip GetRandomClip(){

		// A matching character entry with at least one clip takes priority. An entry with no clips
		// falls through to the shared list.
		if (characterSpecificAudio.Length > 0){
			PlayerManager.SpawnedCharacterInfo characterInfo = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
			if (characterInfo != null){
				Toys.ToyType characterType = characterInfo.characterType;
				for (int i=0;i<characterSpecificAudio.Length;i++){
					if (characterSpecificAudio[i].toyType == characterType && characterSpecificAudio[i].audioClips.Length > 0){
				
						//Get random clip
						int clipIndex = UnityEngine.Random.Range(0, characterSpecificAudio[i].audioClips.Length);
						return characterSpecificAudio[i].audioClips[clipIndex];
					}
				}
			}
		}

		if (audioClips.Length > 0){
			//Choose a sound among the audio clip that are assigned
			if (audioClips.Length > 1){
				int clipIndex = UnityEngine.Random.Range(0, audioClips.Length);
				return audioClips[clipIndex];
			} 
			return audioClips[0];
		}

		return null;
	}

	/// <summary>
	/// Choose an audio clip from the list at random and play it, possibly playing as looping.
	/// </summary>
	public override void ExecuteAction()
	{
		AudioClip clip = GetRandomClip();

		// Done by default. It is only cleared below when a looping sound on a source has to be
		// waited on.
		loopingDone = true;

		if (clip != null) {
			if (source != null){
				source.loop = looping;
				source.pitch = pitch;
				source.volume = volume;

				// If looping, only change clip if not already playing so we don't interupt it each time action is run. If not looping, force clip change as the volume may have changed.
				if (source.clip != clip || !source.isPlaying) {
					source.clip = clip;
					source.Play();
				}

				if (looping && waitForLoop){
					loopingDone = false;
				}
			} else {
				// Play as global sound
				GlobalCustomSound.Play2DClip(clip,Vector3.zero,volume,"global");

				if (looping){
					Debug.LogWarning("Trying to play looping audio without audio source", this);
				}
			}
		}
		playedSound = true;
	}

	void Update(){
		// Waiting only happens when looping and waitForLoop are both set and a source exists.
		// Otherwise loopingDone is already true.
		if (playedSound && looping && !loopingDone && waitForLoop){
			// When a condition is set, it replaces the timer, and loopingTime is ignored.
			if ( runUntilCondition != null ) {
				//Check if runUntilCondition is true
				if( runUntilCondition.IsConditionMet() ) {
					loopingDone = true;
					if ( source != null ) {
						source.Stop();
					}
				}
			}
			else
			{
				loopTimer+=Time.deltaTime;
				if (loopTimer>=loopingTime){
					loopingDone = true;
					if ( source != null ){
						source.Stop();
					}
				}
			}
		}
	}

	/// <summary>
	/// Determines whether a looping sound will be done only if we wait for it.
	/// </summary>
	public override bool IsActionDone()
	{
		// Without waitForLoop, a looping sound keeps playing after the action reports done, until
		// DeinitializeAction stops it.
		return (playedSound && loopingDone);
	}

	/// <summary>
	/// Stop any looping sound and reset the action state.
	/// </summary>
	public override void DeinitializeAction(bool reset = false)
	{
		if ( source != null )
		{
			source.Stop();
		}
		loopTimer = 0;
		playedSound = false;
		loopingDone = false;
		base.DeinitializeAction (reset);
	}
}
