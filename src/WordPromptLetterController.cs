/*
 * Drives one letter slot of the word prompt. SetLetter loads its sprites, sound and glyph rules;
 * SetFull and SetEmpty swap the slot between states; Update eases the scale toward whichever of
 * original, highlight or prompting scale was last requested and runs a repeating sound cycle while
 * PlayLetterSound is on. A tap plays the sound and, with completeOnTouch, guesses the letter
 * against the active word, completing the slot and sending an analytics event when the guess is
 * accepted.
 */
using UnityEngine;
using Analytics;

public class WordPromptLetterController : MonoBehaviour {

    // Controller for a single letter within a word

    private const string AnalyticLetterId = "Letter";

    // A letter will always have two sets of sprites. One for being hidden (prompting), the other for completion.
    public SpriteRenderer spriteRenderer;
    /// <summary>
    /// The glyph drawn over the slot; it shows or hides with the state, by the rules SetLetter
    /// reads.
    /// </summary>
    public SpriteRenderer letterRenderer;

    /// <summary>
    /// The word position from SetLetter, passed to GuessLetter on a tap.
    /// </summary>
    private int letterSlotIndex = 0;
    private Sprite emptySprite;
    private Sprite fullSprite;
    private Sprite letterSprite;

    //for tapping
    public BoxCollider hitbox;
    public AudioSource letterAudioSource;
    public ParticleSystem promptEffect;

    public ParticleSystem completionEffectLetter;
    public ParticleSystem completionEffectWord;

    public AudioClip slotCompleteSound;

    // The state that the display is currently in.
    public enum SpriteState
    {
        notset,
        empty,
        full
       
    }
    public SpriteState state = SpriteState.notset;

    // The letter
    private char letter = 'A';

    // The original scaling of the letter's gameobject.
    public Vector3 originalScale = Vector3.one;
    /// <summary>
    /// Update eases the scale toward desiredScale. highlightScale and promptingScale come from
    /// originalScale in Start and are one until then; original (2, 2, 2) with modifiers 1.1 and 1.2
    /// gives 2.2 and 2.4 on each axis.
    /// </summary>
    private Vector3 currentScale = Vector3.one;
    private Vector3 desiredScale = Vector3.one;
    private Vector3 highlightScale = Vector3.one;
    private Vector3 promptingScale = Vector3.one;
    public float highlightScaleModifier = 1.1f;
    public float promptingScaleModifier = 1.2f;

    private bool playLetterSound = false;
    private bool pauseLetterSound = false;
    private float letterSoundTimer = 0f;
    /// <summary>
    /// Seconds between plays while the cycle runs; set from PlayLetterSound.
    /// </summary>
    private float letterSoundTime = 1.0f;
    private float letterSoundRepeatDelay = 5.0f;
    private float letterSoundRepeatTimer = 0f;
    /// <summary>
    /// After this much playing time the cycle pauses for letterSoundRepeatDelay seconds, then
    /// resumes.
    /// </summary>
    private float letterSoundPauseDelay = 3.0f;
    private float letterSoundPauseTimer = 0f;

    private bool letterGlyphVisibleAfterCompleted = false;
    private bool letterGlyphVisibleBeforeCompleted = true;
    
    // Use this for initialization
    void Start () {
        transform.localScale = originalScale;
        desiredScale = originalScale;
        highlightScale  = originalScale * highlightScaleModifier;
        promptingScale = originalScale * promptingScaleModifier;
    }

    private bool scalingInProgress = true;

    /// <summary>
    /// Length of one scale ease, in seconds.
    /// </summary>
    private float maxTime = 0.05f;

    private float startTime;
    private float elapsedTime;
    
    // Update is called once per frame
    void Update () {
        // Unity compares vectors within a small tolerance, and an ease ending on Lerp at 1 lands
        // exactly on the desired scale.
        if(transform.localScale != desiredScale)
        {
            if (!scalingInProgress)
            {
                scalingInProgress = true;
                // Captured once per ease; if desiredScale changes during an ease, the rest of it
                // runs from this start toward the new target.
                currentScale = transform.localScale;
                startTime = Time.time;
            }

            if (elapsedTime <= maxTime)
            {
                elapsedTime = Time.time - startTime;
                float currentScaleValue = elapsedTime / maxTime;
                currentScaleValue = Mathf.Clamp01(currentScaleValue);

                transform.localScale = Vector3.Lerp(currentScale, desiredScale, currentScaleValue);
            }
            else
            {
                // If the scale still differs after the window, the next frame starts a fresh ease
                // from the current scale.
                elapsedTime = 0f;
                scalingInProgress = false;
            }
        }

        // With PlayLetterSound(1) the clip plays at once and then about every second; once 3
        // seconds of playing time pass, it is silent for 5 seconds and the cycle resumes.
        if(playLetterSound == true)
        {
            if (pauseLetterSound == false)
            {
                letterSoundPauseTimer += Time.deltaTime;
                letterSoundTimer += Time.deltaTime;
                if (letterSoundTimer >= letterSoundTime)
                {
                    // Subtracting rather than zeroing keeps the leftover, so the interval does not
                    // drift with frame time.
                    letterSoundTimer -= letterSoundTime;

                    letterAudioSource.Play();

                }

                if (letterSoundPauseTimer >= letterSoundPauseDelay)
                {
                    pauseLetterSound = true;
                    letterSoundPauseTimer -= letterSoundPauseDelay;
                }
            }
            else
            {
                //pause; wait to repeat sound
                letterSoundRepeatTimer += Time.deltaTime;

                if (letterSoundRepeatTimer >= letterSoundRepeatDelay)
                {
                    letterSoundRepeatTimer = 0.0f;
                    pauseLetterSound = false;
                }
            }



              

        }
    }

    public void ScaleUp()
    {
        desiredScale = highlightScale;
    }

    public void ScaleDown()
    {
        desiredScale = originalScale;
    }

    // Get the letter which this controller has been given.
    public char GetLetter()
    {
        return letter;
    }

    // Get the current state of the sprites.
    public SpriteState GetState()
    {
        return state;
    }


    /// <summary>
    /// Any tap plays the letter sound unless it is already playing; only with completeOnTouch and
    /// an active word does it also count as a guess.
    /// </summary>
    void OnTouch(TouchEvent ev)
    {
        if (ev.tap)
        {
            if (letterAudioSource != null
                && !letterAudioSource.isPlaying)
            {
                letterAudioSource.Play();
            }

            if (completeOnTouch)
            {
                StoryActionArea.StageWord currentWord = WordPromptStoryAction.ActiveWord;
                if (currentWord != null)
                {
                    // The guess uses the letter's word position; the slot fills only when
                    // GuessLetter returns true.
                    if (currentWord.GuessLetter(letter, letterSlotIndex))
                    {
                        //complete this letter
                        SetFull();
                        CompleteLetterEffect();    
                        if (slotCompleteSound != null)
                        {
                            GlobalCustomSound.Play2DClip(slotCompleteSound);
                        }

                        var eventData = AnalyticsAPI.GetEvent();
                        eventData.Add("event", "Touch");
                        // Sent as the character's UTF-16 code number.
                        eventData.Add("letter", (int)letter);

                        AnalyticsAPI.SendEvent(AnalyticLetterId, eventData);
                    }
                }
                
            }
        }
    }
    
    // Set the letter and populate the sprites required.
    public void SetLetter(char newLetter, int letterIndex, bool hideGlyphBeforeCompleted = false)
    {
        // The glyph shows before completion only when the letter data allows it and the caller did
        // not ask to hide it. With any of the three sprites missing, an error is logged and state
        // keeps its old value.
        letter  = newLetter;
        letterSlotIndex = letterIndex;

        var letterInfo = GetSprite.getSprite.GetLetterInfo(letter);
        this.emptySprite = letterInfo.spriteEmpty;
        this.fullSprite = letterInfo.spriteFull;
        this.letterSprite = letterInfo.spriteLetter;

        letterAudioSource.clip = letterInfo.letterSound;
        letterGlyphVisibleBeforeCompleted = letterInfo.showLetterGlyphWhenNotComplete && !hideGlyphBeforeCompleted;
        letterGlyphVisibleAfterCompleted = letterInfo.showLetterGlyphWhenComplete;

        if (emptySprite != null && fullSprite != null && letterSprite != null)
        {
            spriteRenderer.sprite = emptySprite;

            letterRenderer.sprite = letterSprite;
            letterRenderer.enabled = letterGlyphVisibleBeforeCompleted;

            state = SpriteState.empty;
        }
        else
        {
            Debug.LogError("Unknown letter used for word prompt: " + letter, this);
        }
    }

    public bool CheckLetter(char newLetter)
    {
        // The letter is stored even when it turns out to be unknown.
        letter = newLetter;
        Sprite temp = GetSprite.getSprite.GetLetter(letter);
        // Unity's object test: true when no sprite came back.
        if (!temp)
        {
            Debug.LogError("Unknown letter used for word prompt: " + letter, this);
            return false;
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// Prompting overrides any highlight scale; leaving prompting returns to originalScale, not to
    /// the highlight.
    /// </summary>
    public void SetPromptingState(bool prompting)
    {
        if (prompting)
        {
            promptEffect.Play(true);
            desiredScale = promptingScale; 
            
        }
        else
        {
            if (promptEffect.isPlaying)
            {
                promptEffect.Stop(true);
            }
            desiredScale = originalScale;
        }
    }

    private bool completeOnTouch = false;

    public void SetCompleteOnTouch(bool state)
    {
        completeOnTouch = state;
    }

    /// <summary>
    /// Resets only the interval timer; the pause flag and its timers carry over from an earlier
    /// cycle.
    /// </summary>
    public void PlayLetterSound(float delay)
    {
        playLetterSound = true;
        letterSoundTime = delay;
        letterSoundTimer = 0.0f;
        letterAudioSource.Play();
    }

    /// <summary>
    /// Ends the cycle but does not cut off a clip already playing.
    /// </summary>
    public void StopLetterSound()
    {
        playLetterSound = false;
    }

    public void SetMaterial(Material material)
    {
        spriteRenderer.sharedMaterial = material;
    }

    /// <summary>
    /// Does nothing without a full sprite; the glyph then follows the after-completion rule.
    /// </summary>
    public void SetFull()
    {
        if (fullSprite != null)
        {
            spriteRenderer.sprite = fullSprite;
            letterRenderer.enabled = letterGlyphVisibleAfterCompleted;

            state = SpriteState.full;
        }
    }

    public void SetEmpty()
    {
        if (emptySprite != null)
        {
            spriteRenderer.sprite = emptySprite;
            letterRenderer.enabled = letterGlyphVisibleBeforeCompleted;

            state = SpriteState.empty;
        }
    }

    /// <summary>
    /// A slot still notset is left alone.
    /// </summary>
    public void SwapSprite()
    {
        if (state == SpriteState.empty)
        {
            SetFull();
        }
        else if (state == SpriteState.full)
        {
            SetEmpty();
        }
    }

    public void CompleteLetterEffect()
    {
        if (completionEffectLetter != null)
        {
            completionEffectLetter.Play();
        }
    }

    public void CompleteWordEffect()
    {
        if (completionEffectWord != null)
        {
            completionEffectWord.Play();
        }
    }

    /// <summary>
    /// Each effect that is set is stopped; unset ones are skipped.
    /// </summary>
    public void StopParticles()
    {
        if (promptEffect != null)
        {
            promptEffect.Stop();
        }
        if (completionEffectWord != null)
        {
            completionEffectWord.Stop();
        }
        if (completionEffectLetter != null)
        {
            completionEffectLetter.Stop();
        }
    }
}
