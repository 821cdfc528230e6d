using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Plays character voice clips and animations on interaction, choosing from a set of events and
/// blocking repeats for busyTime.
/// </summary>
public class UnitInteraction : MonoBehaviour
{
    // Sound controller index
	public enum SoundIDs
    {
        Hi,
        Bye,

        Cool,
        Fun,
        Good,
        Haha,
        How_Are_You,
        I_Did_It,
        I_Like_You,
        Yes,
        No,
        Please,
        Thank_You,

        Good_Morning,
        Good_Night,

        Hungry,
        Yummy,

        // Custom
        Custom1 = 50,
        Custom2,
        Custom3,
        Custom4,
        Custom5,
        Custom6,
        Custom7,
        Custom8,
        Custom9,
        Custom10,
    }

    [Serializable]
    public class Sound
    {
        public SoundIDs soundID;
        public AudioClip clip;
    }

    [Serializable]
    public class InteractSound
    {
        public SoundIDs soundID;
        public float startOffset;
    }

    [Serializable]
    public class InteractEvent
    {
        /// <summary>
        /// The audio clip to play
        /// </summary>
        public InteractSound[] audioClips;

        /// <summary>
        /// Triggers an animation in the animation animator (Each world unit prefab)
        /// </summary>
        public string animTriggerName = string.Empty;

        /// <summary>
        /// Performs an emote animation
        /// </summary>
        public EmoteIDs animEmote = EmoteIDs.Undefined;

        /// <summary>
        /// The busy time (For player interaction)
        /// </summary>
        public float busyTime = 1.5f;
    }

    // The character type to auto find
	public string unitType = "bada";

    // If it should auto find clips
    public bool autoFind = true;

    // Sounds to play (clips)
    public List<Sound> sounds;

    private InteractEvent[] interactEvents;
    
    // If interaction is allowed (Not busy)
    private bool isInteractionAllowed = true;

    // Last played event
    private int lastPlayedEvent = -1;
    // The last child transform count (For detecting unit prefab changes)
    private int lastChildCount = -1;

    // References to animators
    private Animator animator;
    private PlayerAnimationControl playerAnim;

    /// <summary>
    /// Clips load in Awake, so autoFind and unitType must be set before then.
    /// </summary>
    private void Awake()
	{
        animator = GetComponentInChildren<Animator>();
        playerAnim = GetComponentInChildren<PlayerAnimationControl>();

        lastChildCount = transform.childCount;

        if (autoFind)
            FindClips();
	}

    private void Update()
    {
        // Rescan happens only while no animator is known and the child count changes.
        if(animator == null)
        {
            // If the child count changes, the prefab probably changed, rescan animator
            if (lastChildCount != transform.childCount)
            {
                lastChildCount = transform.childCount;
                
                // Find current avatar animator, by child
                animator = GetComponentInChildren<Animator>();
                playerAnim = GetComponentInChildren<PlayerAnimationControl>();
            }
        }
    }

    private void FindClips()
    {
        var sndArray = Enum.GetValues(typeof(SoundIDs));
        foreach (SoundIDs soundID in sndArray)
        {
            var clip = FindAudioClip(soundID);
            if (clip != null)
            {
                Sound sound = new Sound();
                sound.soundID = soundID;
                sound.clip = clip;

                // Appends to the serialized list, so clips assigned in the inspector stay and are
                // searched first.
                sounds.Add(sound);
            }
            else
            {
                // If the string index is more than 50, assume it's a custom clip so we don't care about a warning
                if (soundID < SoundIDs.Custom1)
                {
                    // Missing clip, print warning
                    Debug.LogWarning("Unable to find audio [" + soundID + "] for character [" + unitType + "].");
                }
            }
        }
    }

    private AudioClip FindAudioClip(SoundIDs soundID)
    {
        // Load resources
        var name = soundID.ToString().ToLower();
        // For Hi with unitType bada this loads Resources path Sounds/MC/bada/mc_bada_hi.
        var str_target = string.Format("mc_{0}_{1}", unitType, name);
        return (Resources.Load("Sounds/MC/" + unitType + "/" + str_target, typeof(AudioClip))) as AudioClip;
    }

    private void ResetInteraction()
    {
        isInteractionAllowed = true;
    }

    /// <summary>
    /// Called when an interaction occurs (For getting interaction events)
    /// </summary>
    public void OnInteraction()
    {
        // Do nothing if player can't interact
        if (!isInteractionAllowed)
            return;

        if (interactEvents != null && interactEvents.Length > 0)
        {
            if(interactEvents.Length == 1)
            {
                // Single event
                PerformEvent(interactEvents[0]);
            }
            else
            {
                if (lastPlayedEvent != -1)
                {
                    // Get next random event
                    var eventIndex = UnityEngine.Random.Range(0, interactEvents.Length - 1);
                    if (eventIndex >= lastPlayedEvent)
                        eventIndex++;

                    PerformEvent(interactEvents[eventIndex]);
                    lastPlayedEvent = eventIndex;
                }
                else
                {
                    // Get random event
                    var eventIndex = UnityEngine.Random.Range(0, interactEvents.Length);
                    PerformEvent(interactEvents[eventIndex]);
                    lastPlayedEvent = eventIndex;
                }
            }
        }
    }

    private void PerformEvent(InteractEvent ev)
    {
        // Performing a new interaction, lock until interact finishes
        isInteractionAllowed = false;
        // Interaction unlocks after busyTime through Invoke by method name; renaming
        // ResetInteraction breaks this silently.
        Invoke("ResetInteraction", ev.busyTime);

        // Perform animation
        if (animator != null && string.IsNullOrEmpty(ev.animTriggerName) == false)
        {
            animator.SetTrigger(ev.animTriggerName);
        }

        if (playerAnim != null && ev.animEmote != EmoteIDs.Undefined)
        {
            playerAnim.PerformEmote(ev.animEmote);
        }

        // Play audio clip(s)
        if (ev.audioClips != null && ev.audioClips.Length > 0)
        {
            if (ev.audioClips.Length == 1)
            {
                // Single clip
                PlaySound(ev.audioClips[0]);
            }
            else
            {
                // Pick a random clip
                var i = UnityEngine.Random.Range(0, ev.audioClips.Length);
                PlaySound(ev.audioClips[i]);
            }
        }
    }

    /// <summary>
    /// Sets the interaction events that are available for this unit
    /// </summary>
    public void SetInteractionEvents(InteractEvent[] events)
    {
        // Resetting lastPlayedEvent means the first pick after this may repeat any event.
        interactEvents = events;
        lastPlayedEvent = -1;
	}

	/// <summary>
	/// Finds sound with ID
	/// </summary>
	public AudioClip FindSound(SoundIDs soundID)
	{
        // The first matching ID wins, and a null sounds list throws here.
        foreach (var s in sounds)
        {
            if (s.soundID == soundID)
                return s.clip;
        }

        return null;
	}

    public void PlaySound(InteractSound sound)
    {
        PlaySound(sound.soundID, sound.startOffset);
    }

	public void PlaySound(SoundIDs soundID)
	{
		PlaySound (soundID, 0.0f);
	}
	
	public void PlaySound(SoundIDs soundID, float delay)
	{
        // Find audio index through sound ID and play audio
        var clip = FindSound(soundID);
        if (clip != null)
        {
            StartCoroutine(PlaySoundRoutine(clip, delay));
        }
        else
        {
            Debug.LogWarning("Unable to find audio clip with ID: " + soundID, this);
        }
	}
	
	/// <summary>
	/// The delay comes from startOffset; the position is read when the sound plays, not when it was
	/// requested.
	/// </summary>
	private IEnumerator PlaySoundRoutine(AudioClip clip, float delay)
	{
		yield return new WaitForSeconds(delay);
		
		// Play 3D sound on character's position
		GlobalCustomSound.PlayClipAtPoint(clip, transform.position, 1f, 10f, 250f, 93f, 1f, "global");
	}
}
