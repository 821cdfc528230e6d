/*
 * Sits on each word clone of StoryTextController: fades the TextMesh colour toward targetColor or
 * back to originalColor, swaps the target through Highlighted, plays sparkles, and on a tap asks
 * the active story action to repeat its narration.
 */
using UnityEngine;
using System.Collections;

public class TextMeshModifier : MonoBehaviour {

    public TextMesh textMesh;
    public BoxCollider hitbox;
    public Color originalColor;
    public Color targetColor;           //current target 
    public Color highlightColor;
    [SerializeField]
    TextOutline outline;
    /// <summary>
    /// Filled in Start from targetColor and restored as the target when the highlight is turned
    /// off.
    /// </summary>
    Color colorHolder;                  //used to hold the orig color while highlighted
    Color currentColor;                 //only used for revert and lerping

    public ParticleSystem highlightParticles;


    bool isHighlighted = false;
    /// <summary>
    /// Only the target changes; the visible colour follows at the next ColorWord fade.
    /// </summary>
    public bool Highlighted
    {
        get { return isHighlighted; }
        set
        {
            isHighlighted = value;
            if (isHighlighted)
            {
                targetColor = highlightColor;
            }
            else
            {
                targetColor = colorHolder;
            }
        }
    }

	// Use this for initialization
	void Start () {
        textMesh.color = originalColor;
        currentColor = originalColor;
        colorHolder = targetColor;
        currentText = textMesh.text;
	}

    void Awake()
    {

    }

    void OnDestroy()
    {

    }

    string currentText;

    /// <summary>
    /// Skipped when the text is unchanged, so the outline is not rebuilt.
    /// </summary>
    public void SetWord(string text)
    {

        if (text != currentText)
        {
            textMesh.text = text;
            outline.OnTextUpdated(text);
            currentText = text;
        }
    }

    public void TriggerParticle()
    {
        if (highlightParticles != null)
        {
            highlightParticles.Play();
        }
    }
    /// <summary>
    /// Only taps count; it needs a StoryTextController instance and does nothing while no story
    /// action is active.
    /// </summary>
    void OnTouch(TouchEvent ev)
    {
        if (ev.tap)
        {
            DisplayTextStoryAction heardActiveStoryAction = StoryTextController.instance.GetActiveTextStory();
            if (heardActiveStoryAction != null)
            {
                heardActiveStoryAction.RepeatNarrator();
            }
        }
    }

    /// <summary>
    /// Fades from currentColor rather than the mesh colour, so a fade that cuts in on another picks
    /// up where it stopped. With time 0 or less the loop never runs and the colour stays;
    /// Color.Lerp clamps t, so an overshooting last frame lands exactly on the target.
    /// </summary>
    public IEnumerator ColorWord(float time)
    {
        //save current color as start
        Color startColor = currentColor;
        float startTime = Time.time;
        float elapsedTime = 0f;
        while (elapsedTime < time
            && textMesh != null)
        {
            //Lerp the color
            elapsedTime = Time.time - startTime;
            float t = elapsedTime / time;
            currentColor = Color.Lerp(startColor, targetColor, t);
            textMesh.color = currentColor;
            yield return null;
        }
    }

    /// <summary>
    /// Always fades to originalColor, whatever Highlighted says.
    /// </summary>
    public IEnumerator RevertColorWord(float time)
    {
        //save current color as start
        Color startColor = currentColor;
        float startTime = Time.time;
        float elapsedTime = 0f;
        while (elapsedTime < time
            && textMesh != null)
        {
            //Lerp the color
            elapsedTime = Time.time - startTime;
            float t = elapsedTime / time;
            currentColor = Color.Lerp(startColor, originalColor, t);
            textMesh.color = currentColor;
            yield return null;
        }
    }
}
