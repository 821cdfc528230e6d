/*
 * Plays a nemie's sounds through one AudioSource, with the volume set on a SoundGroup on the same
 * object. The looping clip fades between the min and max loop volumes through
 * currentLoopSoundVolume. The one-shot tap and spawn clips replace the source's clip. The
 * completion and scan sounds go through GlobalCustomSound and leave the source alone.
 */
using UnityEngine;

public class NemieSoundController : MonoBehaviour {
	//loop sounds
	public AudioClip nemieLoopSound;
	public float soundChangeSpeed = 2f;

	//minimum volume of the loop
	public float minLoopSoundVolume = 0f;
	//maximum volume of the loop
	public float maxLoopSoundVolume = 1f;

	//current volume
	private float currentLoopSoundVolume = 0f;

	//sound tap
	public AudioClip nemieTapSound;
	public float tapSoundVolume = 1f;

	//sound complete task
	public AudioClip nemieCompleteSound;

	//sound nfc
	public AudioClip nemieNFCScannedSound;

	//sound spawn
	public AudioClip nemieSpawnSound;

	//nemie sound group
	private SoundGroup soundGroup;

	void Awake()
	{
		soundGroup = GetComponent<SoundGroup>();
	}

	public void OnTapped()
	{
		if(nemieTapSound != null)
		{
			GetComponent<AudioSource>().clip = nemieTapSound;
			soundGroup.Volume = tapSoundVolume;
			GetComponent<AudioSource>().loop = false;
			GetComponent<AudioSource>().Play();
		}
	}

	public void OnDragged()
	{
		if(GetComponent<AudioSource>().clip == nemieLoopSound)
		{
			if(!GetComponent<AudioSource>().isPlaying)
			{
				GetComponent<AudioSource>().Play();
			}
			if(currentLoopSoundVolume < maxLoopSoundVolume)
			{
				currentLoopSoundVolume = maxLoopSoundVolume;
				soundGroup.Volume = currentLoopSoundVolume;
			}
		}
		else if(!GetComponent<AudioSource>().isPlaying)
		{
			GetComponent<AudioSource>().clip = nemieLoopSound;
			GetComponent<AudioSource>().loop = true;
			soundGroup.Volume = currentLoopSoundVolume;
			GetComponent<AudioSource>().Play();
		}
	}

	public void PlaySpawnSound()
	{
		// Raises the tracked loop volume to max first, so the spawn clip plays at
		// maxLoopSoundVolume and a later loop resumes at full volume.
		if(currentLoopSoundVolume < maxLoopSoundVolume)
		{
			currentLoopSoundVolume = maxLoopSoundVolume;
			soundGroup.Volume = currentLoopSoundVolume;
		}
		
		GetComponent<AudioSource>().clip = nemieSpawnSound;
		GetComponent<AudioSource>().loop = false;
		soundGroup.Volume = currentLoopSoundVolume;
		GetComponent<AudioSource>().Play();
	}

	public void OnIdle()
	{
		if(GetComponent<AudioSource>().clip == nemieLoopSound)
		{
			if(currentLoopSoundVolume > minLoopSoundVolume)
			{
				// The volume fades by soundChangeSpeed per second, so it only fades while OnIdle
				// is called every frame. For example, speed 2 from volume 1 reaches 0 after half a
				// second of calls.
				currentLoopSoundVolume -= soundChangeSpeed * Time.deltaTime;
				currentLoopSoundVolume = Mathf.Clamp(currentLoopSoundVolume, minLoopSoundVolume, maxLoopSoundVolume);
				soundGroup.Volume = currentLoopSoundVolume;
				
				if(currentLoopSoundVolume == minLoopSoundVolume)
				{
					GetComponent<AudioSource>().Stop();
				}
			}
		}
		else if(!GetComponent<AudioSource>().isPlaying)
		{
			GetComponent<AudioSource>().clip = nemieLoopSound;
			GetComponent<AudioSource>().loop = true;
			soundGroup.Volume = currentLoopSoundVolume;
			GetComponent<AudioSource>().Play();
		}
	}

	public void OnNemieSnapped()
	{
		if(nemieCompleteSound != null)
		{
			// Only the tracked value is zeroed, not the SoundGroup volume; the next loop start
			// uses this value.
			currentLoopSoundVolume = 0f;

			GlobalCustomSound.PlayClipAtPoint(nemieCompleteSound, transform.position, tapSoundVolume, 10f, 250f, 93f, 1f, "global");
		}
	}

	public void OnNFCScanned()
	{
		if(nemieNFCScannedSound != null)
		{
			GlobalCustomSound.PlayClipAtPoint(nemieNFCScannedSound, transform.position, tapSoundVolume, 10f, 250f, 93f, 1f, "global");
		}
	}
}
