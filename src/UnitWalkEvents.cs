/*
 * Plays footstep and landing effects and sounds for a unit from animation events. OnWalkStep and
 * OnLand pick the WalkEvents entry for the ground groundTracker reports, using defaultGround when
 * that is Unknown or the tracker is missing. They spawn the entry's effect prefab and play a
 * random clip on walkAudio, pitched between 0.95 and 1.05. OnLand also starts sliding particles
 * and a looping slide sound from the parent FarmPlayer when its animation controller has
 * slidingSmoke set.
 */
using UnityEngine;

public class UnitWalkEvents : MonoBehaviour {
	[System.Serializable]
	public class WalkEvents {
		public GroundTypes groundType;
		
		public GameObject stepEffect;
		public GameObject landEffect;
		
		public AudioClip[] leftFootSounds;
		public AudioClip[] rightFootSounds;
		public AudioClip[] landingSounds;
		
		public AudioClip GetStepSound (bool left) {
			if (left) {
				return GetRandomSound (leftFootSounds);
			} else {
				return GetRandomSound (rightFootSounds);
			}
		}
		
		public AudioClip GetLandingSound () {
			return GetRandomSound (landingSounds);
		}
		
		/// <summary>
		/// Returns null for a null or empty array, and callers then play no sound.
		/// </summary>
		private AudioClip GetRandomSound (AudioClip[] sounds) {
			return (sounds != null && sounds.Length > 0) ?
				sounds[Random.Range (0, sounds.Length)] : null;
		}
	}
	
	public AudioSource walkAudio;
	
	public GroundTracker groundTracker;
	public GroundTypes defaultGround;
	
	public Transform[] feetTransforms;
	
	public WalkEvents[] walkEvents;
	
	GroundTypes WalkGroundType {
		get {
			return groundTracker != null ? groundTracker.GroundType : GroundTypes.Unknown;
		}
	}
	
	void Start () {
		if (walkAudio == null) {
			walkAudio = GetComponentInChildren<AudioSource> ();
		}
	}
	
	/// <summary>
	/// Returns the first entry for the ground type, or null when none matches.
	/// </summary>
	WalkEvents GetWalkEvents (GroundTypes groundType) {
		for (int i = 0; i < walkEvents.Length; i++) {
			if (walkEvents[i].groundType == groundType) {
				return walkEvents[i];
			}
		}
		return null;
	}
	
	//called by the animation
	void OnWalkStep (AnimationEvent ev) {
		// Below 10, the value is a foot index whose low two bits become a one-bit mask, so 2 gives
		// 4. From 10 up, subtracting 10 gives the mask itself, so 13 gives 3, meaning feet 0 and
		// 1. A value of 10 gives 0 and only logs a warning.
		int footData = ev.intParameter;
		
		if (footData < 10) {
			footData = 0x1 << (footData & 3);
		} else {
			footData -= 10;
		}
		
		if(footData == 0) {
			Debug.LogWarning("Received OnWalkStep event without any foot data!");
			return;
		}
		
		GroundTypes groundType = WalkGroundType;
		if (groundType == GroundTypes.Unknown) {
			groundType = defaultGround;
		}
		
		WalkEvents walkEvent = GetWalkEvents (groundType);
		if (walkEvent == null) {
			return;
		}
		
		// Bit i selects feetTransforms[i]; odd indices draw from leftFootSounds and even ones from
		// rightFootSounds.
		for (int i = 0; i < feetTransforms.Length; i++) {
			if ((footData & (0x1 << i)) != 0) {
				Transform feet = feetTransforms[i];
				if (walkEvent.stepEffect != null) {
					Instantiate (walkEvent.stepEffect, feet.position, Quaternion.identity);
				}
				
				AudioClip clip = walkEvent.GetStepSound (i % 2 == 1);
				if (clip != null) {
					walkAudio.pitch = Random.Range (0.95f, 1.05f);
					walkAudio.PlayOneShot (clip);
				}
			}
		}
	}

	void OnSoftLand (AnimationEvent ev) {
	}

	//called by the animation
	void OnLand (AnimationEvent ev) {
		// Runs before the ground lookup, so the slide effect starts even when no WalkEvents entry
		// matches.
		PlaySlideParticles();
		
		GroundTypes groundType = WalkGroundType;
		if (groundType == GroundTypes.Unknown) {
			groundType = defaultGround;
		}
		
		WalkEvents walkEvent = GetWalkEvents (groundType);
		if (walkEvent == null) {
			return;
		}
		
		if (walkEvent.landEffect != null) {
			// The landing effect spawns at the unit's position, not at a foot.
			Instantiate (walkEvent.landEffect, transform.position, Quaternion.identity);
		}
		
		AudioClip clip = walkEvent.GetLandingSound ();
		if (clip != null) {
			walkAudio.pitch = Random.Range (0.95f, 1.05f);
			walkAudio.PlayOneShot (clip);
		}
	}
	
	void PlaySlideParticles() {
		FarmPlayer player = GetComponentInParent<FarmPlayer>();
		
		if (player != null && player.animationController != null && player.animationController.slidingSmoke) {
			if (player.SlidingParticles != null) player.SlidingParticles.Play(true);
			if (walkAudio != null && player.SlidingSound != null)
			{
				// Replaces walkAudio's clip and makes it loop; the PlayOneShot calls elsewhere
				// pass their own clips.
				walkAudio.clip = player.SlidingSound;
				walkAudio.loop = true;
				walkAudio.Play();
			}
		}
	}
}
