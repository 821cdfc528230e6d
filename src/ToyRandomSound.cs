/*
 * Plays a random clip from clips through this object's AudioSource after a random delay between
 * minSoundDelay and maxSoundDelay, and repeats while enabled.
 */
using UnityEngine;


public class ToyRandomSound : MonoBehaviour {

	public AudioClip[] clips;
	public float minSoundDelay = 5F;
	public float maxSoundDelay = 15F;
	public float volume = 1F;
	public float pitch = 1F;




	private void OnEnable () {
		this.Invoke( "PlayClip", Random.Range( this.minSoundDelay, this.maxSoundDelay ) );
	}


	private void OnDisable () {
		this.CancelInvoke( "PlayClip" );
	}




	private void PlayClip () {
		// Skips playback without an AudioSource or clips, and a null clip skips only that round.
		if (this.clips.Length > 0 && this.GetComponent<AudioSource>() != null) {
			AudioClip clip = this.clips[ Random.Range( 0, this.clips.Length ) ];

			if (clip != null) {
				this.GetComponent<AudioSource>().clip = clip;
				this.GetComponent<AudioSource>().volume = this.volume;
				this.GetComponent<AudioSource>().pitch = this.pitch;
				this.GetComponent<AudioSource>().loop = false;
				this.GetComponent<AudioSource>().Play();
			}
		}

		
		// The next delay is drawn every time, whether or not a clip played.
		this.Invoke( "PlayClip", Random.Range( this.minSoundDelay, this.maxSoundDelay ) );
	}
}
