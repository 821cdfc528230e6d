/*
 * Turns a sentence into one TextMesh clone per word, centred on sentenceParent, then colours,
 * highlights and sparkles those words by index and shows or hides the sentence.
 * WordPromptController reports when its prompt appears or leaves, and the sentence slides between
 * its resting position and one shifted by noWordPromptYoffset, as the two moving flags allow.
 * SetText must run before the index calls do anything. The active DisplayTextStoryAction is only
 * stored here, for word taps to replay narration.
 */
using UnityEngine;
using System;

public class StoryTextController : MonoBehaviour {

    public GameObject textMesh;

    /// <summary>
    /// Claimed by the first instance to Awake and cleared only by that same instance when
    /// destroyed, so a second controller never replaces it.
    /// </summary>
    public static StoryTextController instance = null;

    public GUIObject sentenceParent = null;

    /// <summary>
    /// Vertical shift of the sentence while no word prompt is shown; it only applies when the
    /// matching moving flag is set.
    /// </summary>
    public float noWordPromptYoffset = 0f;

	// Use this for initialization
	void Start () {
        sentenceParent.gameObject.SetActive(false);

        // Read after the parent is hidden; ShowAll and both prompt slides use it as the resting
        // world position.
        sentenceWakePos = sentenceParent.transform.position;
	}

    void Awake()
    {
        if (instance == null)
            instance = this;
    }

    void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    private bool wordPromptMoveDown = false;
    private bool wordPromptMoveUp = false;

    /// <summary>
    /// Passed to string.Split; with empty entries removed, separators in a row or at the ends yield
    /// no empty words.
    /// </summary>
    public string[] separators;
    private string[] words;
    private GameObject[] textMeshClones;
    private float totalWordsWidth;

    public float wordSeparation;
    /// <summary>
    /// True between SetText and DestroyOldWord; highlighting, colouring and destroying ignore the
    /// clones while it is false.
    /// </summary>
    private bool textReady = false;

    private Vector3 sentenceWakePos = Vector3.zero;

    private DisplayTextStoryAction activeTextStoryAction = null;

    private float wordPromptAnimTime = 1.0f;

    private bool isWordPromptShown = false;
    

    public float wordColorationTime = 0.1f;
    public bool colorOneWord = true;


    /// <summary>
    /// Builds the clones in two passes, measuring and summing widths first, then centring. With
    /// separation 10 and words 40 and 60 wide: total 120, start -60; the first centre is -60 + 25 =
    /// -35, start moves to -10, the second centre is -10 + 35 = 25, so the words span -60 to 60.
    /// </summary>
    public void SetText(string displayText)
    {
        DestroyOldWord();

        words = displayText.Split(separators, StringSplitOptions.RemoveEmptyEntries);
        textMeshClones = new GameObject[words.Length];
        totalWordsWidth = 0f;

        //interate over the words and calculate the total width 

        for (int i = 0; i < words.Length; i++)
        {
            GameObject textMeshClone = Instantiate(textMesh, transform.position, transform.rotation) as GameObject;
            textMeshClones[i] = textMeshClone;
            textMeshClones[i].transform.localScale = Vector3.one;

            textMeshClones[i].GetComponent<TextMesh>().text = words[i];

            // The hitbox adds one separation of width and 10 units of height, so a tap between or
            // just around words still lands on one.
            textMeshClones[i].GetComponent<TextMeshModifier>().hitbox.size = textMeshClones[i].GetComponent<Renderer>().bounds.size + new Vector3(wordSeparation, 10.0f, 0);
            totalWordsWidth += textMeshClones[i].GetComponent<Renderer>().bounds.size.x + wordSeparation;

        }

        //interate over the words for a second time and set the parent and calculate the position
        float start = totalWordsWidth * -0.5f;
        for (int i = 0; i < textMeshClones.Length; i++)
        {
            // Measured before this clone is reparented, so it matches the width summed in the
            // first pass.
            float wordSize = textMeshClones[i].GetComponent<Renderer>().bounds.size.x + wordSeparation;
            Vector3 currentWordLocalPosition = new Vector3(start + (wordSize * .5f), 0.0f, -5.0f);
            start += wordSize;
            textMeshClones[i].transform.parent = sentenceParent.transform;
            textMeshClones[i].transform.localScale = Vector3.one;
            textMeshClones[i].transform.localPosition = currentWordLocalPosition;
        }

        // The words stay hidden until ShowAll shows the parent.
        sentenceParent.gameObject.SetActive(false);

        textReady = true;
    }

    public void SetWordPromptMoving(bool enabledDown, bool enabledUp, float animTime)
    {
        wordPromptMoveDown = enabledDown;
        wordPromptMoveUp = enabledUp;
        wordPromptAnimTime = animTime;
    }

    /// <summary>
    /// Out-of-range indices and calls before a sentence is built are ignored.
    /// </summary>
    public void HighlightIndex(int index, bool activate)
    {
        if (textMeshClones != null
         && index >= 0
         && index < textMeshClones.Length
         && textReady == true)
        {
            textMeshClones[index].GetComponent<TextMeshModifier>().Highlighted = activate;
        }
    }

    public void PlaySparkels(int index)
    {
        if (textMeshClones != null
         && index >= 0
         && index < textMeshClones.Length)
        {
            textMeshClones[index].GetComponent<TextMeshModifier>().TriggerParticle();
        }
    }

    /// <summary>
    /// Afterwards textReady is false, so index calls wait for the next SetText and a repeated call
    /// does nothing.
    /// </summary>
    public void DestroyOldWord()
    {
        if (textMeshClones != null && textReady == true)
        {
            foreach (GameObject textMeshClone in textMeshClones)
            {
                Destroy(textMeshClone);
            }
            textReady = false;
        }
    }

    

    public void SetActiveTextStory(DisplayTextStoryAction currentAction)
    {
        activeTextStoryAction = currentAction;
    }

    public DisplayTextStoryAction GetActiveTextStory()
    {
        return activeTextStoryAction;
    }

    /// <summary>
    /// With colorOneWord the indexed word fades to its target while every other word fades back to
    /// its original colour; without it only the indexed word changes, so earlier coloured words
    /// stay coloured.
    /// </summary>
    public void ColorWordIndex(int index)
    {
        if (textMeshClones != null
            && textReady == true 
            && index < textMeshClones.Length)
        {
            if (colorOneWord)
            {
                //Check each word and color new followup index, then revert the others
                for (int i = 0; i < textMeshClones.Length; i++ )
                {
                    if (i == index)
                    {
                        StartCoroutine(textMeshClones[i].GetComponent<TextMeshModifier>().ColorWord(wordColorationTime));
                    }
                    else
                    {
                        // Highlighted words are skipped, since RevertColorWord fades to the
                        // original colour and would wipe the highlight.
                        if (!textMeshClones[i].GetComponent<TextMeshModifier>().Highlighted)
                            StartCoroutine(textMeshClones[i].GetComponent<TextMeshModifier>().RevertColorWord(wordColorationTime));
                    }
                }
            }
            else
            {
                StartCoroutine(textMeshClones[index].GetComponent<TextMeshModifier>().ColorWord(wordColorationTime));
            }

            
        }
    }

    public void RevertColorIndex(int index)
    {
        if (textMeshClones != null
            && index < textMeshClones.Length
            && index >= 0
            && !textMeshClones[index].GetComponent<TextMeshModifier>().Highlighted)
        {
            StartCoroutine(textMeshClones[index].GetComponent<TextMeshModifier>().RevertColorWord(wordColorationTime));
        }
    }
    

    /// <summary>
    /// With wordPromptMoveUp set and no prompt showing, the sentence appears shifted by
    /// noWordPromptYoffset so OnWordPromptShown can move it back to rest.
    /// </summary>
    public void ShowAll()
    {
        if (wordPromptMoveUp && !isWordPromptShown)
        {
            sentenceParent.awakePosition = sentenceWakePos + new Vector3(0, noWordPromptYoffset, 0);
        }
        else
        {
            sentenceParent.awakePosition = sentenceWakePos;
        }
        sentenceParent.Show();
    }

    public void HideAll()
    {
        sentenceParent.Hide();
    }


    /// <summary>
    /// The flag is recorded even while the sentence is hidden, so the next ShowAll picks the right
    /// start position.
    /// </summary>
    public void OnWordPromptShown()
    {
        isWordPromptShown = true;
        if (sentenceParent.isShown && wordPromptMoveUp)
        {
            Vector3 startPos = sentenceParent.transform.position;
            Vector3 endPos = sentenceWakePos;

            // With equal time per segment, keyframes at 20 and 80 percent cover the middle 60
            // percent of the way in the middle third of the time, so the move eases in and out.
            Vector3[] keyframes = 
            { 
                startPos, 
                Vector3.Lerp(startPos, endPos, 0.2f), 
                Vector3.Lerp(startPos, endPos, 0.8f),
                endPos 
            };

            sentenceParent.guiAnimation.PlayTranslation(keyframes, wordPromptAnimTime);
        }
    }

    /// <summary>
    /// Mirror of OnWordPromptShown: with wordPromptMoveDown set, the shown sentence slides from
    /// where it is to the shifted position.
    /// </summary>
    public void OnWordPromptHidden()
    {
        isWordPromptShown = false;
        if (sentenceParent.isShown && wordPromptMoveDown)
        {
            Vector3 startPos = sentenceParent.transform.position;
            Vector3 endPos = sentenceWakePos + new Vector3(0, noWordPromptYoffset, 0);

            Vector3[] keyframes =
            {
                startPos,
                Vector3.Lerp(startPos, endPos, 0.2f),
                Vector3.Lerp(startPos, endPos, 0.8f),
                endPos
            };

            sentenceParent.guiAnimation.PlayTranslation(keyframes, wordPromptAnimTime);
        }
    }
	
}
