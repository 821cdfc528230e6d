/*
 * Shows a word as a row of letter slots: one clone of rendererObject per character that has a
 * sprite, centred under this object. Callers address letters by their position in the word, and
 * slotIndices turns that into a slot, so highlight, prompting, ripple and completion pass over
 * characters without a sprite. CheckCollision maps a point through the overlay GUI camera to the
 * word position of the letter under it. The object starts inactive; NewWord activates and scales
 * it in, RemoveGUI scales it out and deactivates it, and both tell StoryTextController so the
 * sentence can move.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WordPromptController : MonoBehaviour {

    //controls complete of a single word
    public static WordPromptController instance = null;

    //character set to know what characters are valid
    public char[] letters;

    /// <summary>
    /// Slots in word order, holding only the characters with a sprite.
    /// </summary>
    private List<WordPromptLetterController> letterControllers;
    // Slot index of each position in the word, -1 where the letter has no slot.
    private int[] slotIndices;

    public Transform IconActiveTextPosition;
    public Transform IconInactiveTextPosition;

    public GameObject rendererObject;

    // Materials for the sprites in the word
    public Material defaultSpriteMaterial;
    public Material rippleSpriteMaterial;

    // Whether the word prompt if currently displayed.
    public bool displayed = false;

    public float letterSeparation;
    private float totalWidth;

    /// <summary>
    /// Looked up in Start, which first runs once NewWord activates the object; CheckCollision
    /// returns false while it is null.
    /// </summary>
    Camera guiCam = null;

    /// <summary>
    /// Shared by ShowGUI and HideGUI: setting it cancels a running show, clearing it cancels a
    /// running hide.
    /// </summary>
    bool isHiding = false;

    /// <summary>
    /// Taken in Awake before any scaling; both coroutines scale relative to it.
    /// </summary>
    private Vector3 originalScale = Vector3.one;
    
    // Use this for initialization
    void Start () {

        guiCam = GUICamera.Find("Overlay").camera;
        HideGUI(0.0f);
	}

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        // Hidden from the start; NewWord is what makes it visible.
        this.gameObject.SetActive(false);

        originalScale = this.transform.localScale;
    }

    void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }
    
    // Update is called once per frame
    void Update () {
	    
	}

    public float GetWidth()
    {
        return totalWidth;
    }

    /// <summary>
    /// Builds a new word and scales it in over 0.2 seconds. For "a-b" where '-' has no sprite,
    /// slotIndices becomes [0, -1, 1] and two slots are laid out.
    /// </summary>
    public void NewWord(string word, bool completeOnTouch, bool hideGlyphs)
    {
        //if we are currently hiding - stop it
        if (isHiding == true)
        {
            // Clearing the flag makes a running HideGUI stop without deactivating the object.
            isHiding = false;
        }

        // Activated before the StartCoroutine at the end, which Unity refuses on an inactive
        // object.
        this.gameObject.SetActive(true);

        if (StoryTextController.instance != null)
        {
            StoryTextController.instance.OnWordPromptShown();
        }
        
        DestroyOldWord();

        // Letters that have no sprite are skipped; callers still address letters by their position
        // in the word, which slotIndices maps to the slot.
        this.letterControllers = new List<WordPromptLetterController>(word.Length);
        this.slotIndices = new int[word.Length];


        totalWidth = 0f;
        //create a new renderer of the letter
        for (int i = 0; i < word.Length; i++)
        {
            slotIndices[i] = -1;
            if (GetSprite.getSprite.LetterExists(word[i]))
            {
                //place as clone
                GameObject sprite = (GameObject)Instantiate(rendererObject, transform.position, transform.rotation);
                sprite.transform.parent = transform;

                //get the pre-placed controller and set the letter
                WordPromptLetterController newLetter = sprite.GetComponent<WordPromptLetterController>();
                if (newLetter != null)
                {
                    this.letterControllers.Add(newLetter);
                    // The slot just added; positions without a slot keep -1.
                    slotIndices[i] = letterControllers.Count - 1;
                    // The character position i is what the letter is guessed at in the word.
                    newLetter.SetLetter(word[i], i, hideGlyphs);
                    newLetter.SetCompleteOnTouch(completeOnTouch);
                    // Each slot adds its rendered width plus one letterSeparation.
                    totalWidth += sprite.GetComponent<Renderer>().bounds.size.x + letterSeparation;
                }
                else
                {
                    //cleanup
                    Destroy(sprite);
                }
            }
        }

        if (letterControllers.Count > 0)
        {
            for (int i = 0; i < letterControllers.Count; i++)
            {
                float letterSize = letterControllers[i].GetComponent<Renderer>().bounds.size.x + letterSeparation;
                // Centre of slot i is half a slot, plus i slots, minus half the total. With three
                // letters 30 wide and separation 10, each size is 40, the total 120, and the
                // centres fall at -40, 0 and 40.
                Vector3 currentLetterLocalPosition = new Vector3((letterSize * .5f) + (letterSize * i) - (totalWidth * .5f), 0.0f, -5.0f);

                letterControllers[i].transform.localPosition = currentLetterLocalPosition;
            }
        }

        StartCoroutine(ShowGUI(0.2f));
    }

    /// <summary>
    /// Does nothing until ShowGUI has finished, since displayed is set only at its end, so a call
    /// during the 0.2-second scale-in is dropped.
    /// </summary>
    public void RemoveGUI()
    {
        if (displayed)
        {
            foreach (WordPromptLetterController letterController in letterControllers)
            {
                letterController.StopParticles();
            }
            StartCoroutine(HideGUI(0.2f));

            if (StoryTextController.instance != null)
            {
                StoryTextController.instance.OnWordPromptHidden();
            }
        }        
    }

    /// <summary>
    /// Word position to slot, or -1 when no word is built, the position is out of range or the
    /// character has no sprite; callers treat -1 as no letter.
    /// </summary>
    private int SlotIndex(int wordPosition)
    {
        return (slotIndices != null && wordPosition >= 0 && wordPosition < slotIndices.Length) ? slotIndices[wordPosition] : -1;
    }

    /// <summary>
    /// Null when the position has no slot.
    /// </summary>
    public Transform GetLetterTransform(int index)
    {
        index = SlotIndex(index);
        if (this.letterControllers != null
         && index >= 0
         && index < letterControllers.Count)
            return this.letterControllers[index].transform;

        return null;
    }

    public bool CheckCollision(Vector3 worldPosition, out int index)
    {
        float distance;
        return CheckCollision(worldPosition, out index, out distance);
    }

    /// <summary>
    /// Returns the first slot whose collider, projected to a screen rectangle, contains the point.
    /// On a hit, index is the word position and distance is pixels from the rectangle's centre; on
    /// a miss both stay 0, so callers must check the result first.
    /// </summary>
    public bool CheckCollision(Vector3 worldPosition, out int index, out float distance)
    {
        index = 0;
        distance = 0.0f;

        if (this.letterControllers != null)
        {
            if (guiCam == null)
            {
                return false;
            }
            // Converted to screen pixels with the GUI camera; Rect.Contains then looks only at x
            // and y.
            Vector3 clickPoint = guiCam.WorldToScreenPoint(worldPosition);

            for (int i = 0; i < this.letterControllers.Count; i++)
            {
                BoxCollider currentLetterCollider = letterControllers[i].gameObject.GetComponent<BoxCollider>();
                Bounds bounds = currentLetterCollider.bounds;
                Rect screenRect = BoundsToScreenRect(bounds);

                if (screenRect.Contains(clickPoint))
                {
                    // Each slot is assigned to exactly one position, so IndexOf returns that
                    // character's word position.
                    index = System.Array.IndexOf(slotIndices, i);
                    distance = (screenRect.center - new Vector2(clickPoint.x, clickPoint.y)).magnitude;

                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Projects the bottom-left and top-right corners at the bounds' centre depth, giving a
    /// rectangle in screen pixels.
    /// </summary>
    private Rect BoundsToScreenRect(Bounds bounds)
    {
        // Get mesh origin and farthest extent (this works best with simple mesh)
        Vector3 boundsExtent = bounds.extents;
        Vector3 vert_min = guiCam.WorldToScreenPoint(bounds.center + new Vector3(-boundsExtent.x, -boundsExtent.y, 0.0f));
        Vector3 vert_max = guiCam.WorldToScreenPoint(bounds.center + new Vector3(boundsExtent.x, boundsExtent.y, 0.0f));
        // Create rect in screen space and return - does not account for camera perspective
        return new Rect(vert_min.x, vert_min.y, vert_max.x - vert_min.x, vert_max.y - vert_min.y);
    }

    /// <summary>
    /// Enlarges the given letter and returns every other letter to its original scale; a position
    /// without a slot shrinks them all.
    /// </summary>
    public void HighlightIndex(int index)
    {
        index = SlotIndex(index);
        if (this.letterControllers != null)
        {
            for (int i = 0; i < this.letterControllers.Count; i++)
            {
                if (index == i)
                {
                    letterControllers[i].ScaleUp();
                }
                else
                {
                    letterControllers[i].ScaleDown();
                }
            }
        }
    }

    /// <summary>
    /// Shrinks only the given letter; the others keep their scale.
    /// </summary>
    public void TurnOffHighlight(int index)
    {
        index = SlotIndex(index);
        if (this.letterControllers != null)
        {
            for (int i = 0; i < this.letterControllers.Count; i++)
            {
                if (index == i)
                {
                    letterControllers[i].ScaleDown();
                    break;
                }
            }
        }
    }

    /// <summary>
    /// One slot prompts and repeats its sound every soundRepeatDelay seconds; all others stop
    /// prompting and their sound cycle. A position without a slot stops every letter.
    /// </summary>
    public void PromptIndex(int index, float soundRepeatDelay)
    {
        index = SlotIndex(index);
        if (this.letterControllers != null)
        {
            for (int i = 0; i < this.letterControllers.Count; i++)
            {
                WordPromptLetterController letter = letterControllers[i];
                if (letter != null)
                {
                    bool isPrompting = (index == i);
                    letterControllers[i].SetPromptingState(isPrompting);

                    if (isPrompting)
                    {
                        letterControllers[i].PlayLetterSound(soundRepeatDelay);
                    }
                    else
                    {
                        letterControllers[i].StopLetterSound();
                    }
                }
            }
        }
    }

    public void ToggleHighlightAll(bool b)
    {
        if (letterControllers != null)
        {
            foreach (WordPromptLetterController letter in letterControllers)
            {
                if (b)
                {
                    letter.ScaleUp();
                }
                else
                {
                    letter.ScaleDown();
                }
            }
        }
    }

    public void SetLetterRipple(int index, bool enabled)
    {
        index = SlotIndex(index);
        if (index >= 0 && index < letterControllers.Count)
        {
            WordPromptLetterController letterController = letterControllers[index];
            if (letterController != null)
            {
                // Assigns sharedMaterial, so the material asset is set rather than copied per
                // renderer.
                letterController.SetMaterial(enabled ? rippleSpriteMaterial : defaultSpriteMaterial);
            }
        }
    }

    public void SetLetterComplete(int index)
    {
        index = SlotIndex(index);
        if (letterControllers != null
         && index >= 0
         && index < letterControllers.Count)
        {
            letterControllers[index].SetFull();
            letterControllers[index].CompleteLetterEffect();
        }
        else
        {
            // Also reached for a character without a sprite, since SlotIndex gives -1 there.
            Debug.LogWarning("LetterGUI: Letter out of range.");
        }

    }

    public void PlayWordCompleteEffect()
    {
        if (letterControllers != null)
        {
            foreach (WordPromptLetterController letterController in letterControllers)
            {
                letterController.CompleteWordEffect();
            }
        }
    }

    /// <summary>
    /// slotIndices is left as it was; NewWord replaces it right after.
    /// </summary>
    private void DestroyOldWord()
    {
        if (letterControllers != null && letterControllers.Count > 0)
        {
            foreach (WordPromptLetterController letter in letterControllers)
            {
                Destroy(letter.gameObject);
            }
            letterControllers.Clear();
        }
    }

    /// <summary>
    /// Grows linearly from zero to originalScale; with time 0.2, after 0.1 seconds the scale is
    /// half.
    /// </summary>
    IEnumerator ShowGUI(float time)
    {
        transform.localScale = Vector3.zero;
        isHiding = false;
        float startTime = Time.time;
        float elapsedTime = 0f;
        while (elapsedTime < time)
        {
            //interrupt if we need to hide
            if (isHiding == true)
                yield break;
            elapsedTime = Time.time - startTime;
            float currentScale = elapsedTime / time;
            currentScale = Mathf.Clamp01(currentScale);
            transform.localScale = new Vector3(currentScale * originalScale.x, currentScale * originalScale.y, currentScale * originalScale.z);
            yield return null;
        }
        // Only from here on does RemoveGUI accept a call.
        displayed = true;
        transform.localScale = originalScale;
    }

    /// <summary>
    /// Shrinks linearly to zero, then restores originalScale before deactivating so the next
    /// activation does not start at zero size. If NewWord clears isHiding meanwhile, it stops and
    /// leaves the object active.
    /// </summary>
    IEnumerator HideGUI(float time)
    {
        isHiding = true;
        float startTime = Time.time;
        float elapsedTime = 0f;
        while (elapsedTime < time)
        {
            //interrupt if we need to hide
            if (isHiding == false)
                yield break;
            elapsedTime = Time.time - startTime;
            float currentScale = 1f - elapsedTime / time;
            currentScale = Mathf.Clamp01(currentScale);
            transform.localScale = new Vector3(currentScale * originalScale.x, currentScale * originalScale.y, currentScale * originalScale.z);
            yield return null;
        }
        if (isHiding == true)
        {
            isHiding = false;
            displayed = false;
            transform.localScale = originalScale;
            gameObject.SetActive(false);
        }
    }
}
