using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// This type represents a panel with vertical scrolling text.
/// Taken from Framework 0.9.
/// </summary>
public class GUITextPanel : SwipeControl {
    private string[] mLines;
    private float currentLine;
    private float lastSwipeLength;
    private float swipeVelocity;
    private float swipeAcceleration;
    private string mText = string.Empty;

    #region Editor variables
    /// <summary>
    /// Contains the text of the panel.
    /// </summary>
    public TextMesh textMesh;
    
    public float maxLineWidth;
    
    /// <summary>
    /// The maximum amount of lines that will be visible at once.
    /// </summary>
    public int maxVisibleLines = 10;

    /// <summary>
    /// The amount of pixels that one swipe needs to travel to be
    /// interpreted as one line of swipe.
    /// </summary>
    public float swipePixelsPerLine = 20;

    /// <summary>
    /// Any given text asset that will be launched as the wanted text.
    /// </summary>
    public TextAsset textContents;
    #endregion

    /// <summary>
    /// Gets or sets the text to display.
    /// </summary>
    public string text {
        get {
            return mText;
        }
        set {
            SetText(value);
        }
    }
    
    /// <summary>
    /// Loads the contents of the TextAsset, if any.
    /// </summary>
    protected void OnEnable() {
        base.OnEnable();

        if (textContents != null) {
            SetText(textContents.text);
        }
    }
    
    /// <summary>
    /// Updates the panel with swipe velocity.
    /// </summary>
    protected void Update() {
        base.Update();

        if (swipeVelocity != 0) {
            // Slows the scrolling toward zero over about one second after a fling.
            swipeVelocity = Mathf.SmoothDamp(swipeVelocity, 0, ref swipeAcceleration, 1);

            int prevLine = Mathf.FloorToInt(currentLine);
            currentLine += swipeVelocity;
            // The text is rebuilt only when the first whole line changes, not every frame.
            if (prevLine != Mathf.FloorToInt(currentLine)) {
                UpdateVisibleText();
            }
        }
    }
    
    /// <summary>
    /// Splits the text into several lines.
    /// </summary>
    /// <param name="text">
    /// The text to split.
    /// </param>
    void SetText(string text) {

        // The text is wrapped to maxLineWidth with the mesh's font before it is split into lines;
        // textMesh must be set.
        mText = TextUtility.GetSafeMessage(textMesh.font, maxLineWidth, text);
        mLines = mText.Split('\n');

        UpdateVisibleText();
    }

    /// <summary>
    /// Updates the current text to include only visible text.
    /// </summary>
    void UpdateVisibleText() {
        // Keeps the top line from going past the point where the last maxVisibleLines lines fill
        // the panel; with fewer lines than that it stays at 0.
        currentLine = Mathf.Clamp(currentLine, 0, Mathf.Max(0, mLines.Length - maxVisibleLines));

        int firstLine = Mathf.FloorToInt(currentLine);
        // E.g. 25 lines, 10 visible, top line 12: shows lines 12 to 21.
        string tmp = String.Join("\n", mLines, firstLine, Mathf.Min(maxVisibleLines, mLines.Length - firstLine));

        // Cutting out a window of lines can leave markup tags open, so they are closed before
        // display.
        tmp = TextUtility.CloseOpenTags(tmp);

        textMesh.text = tmp; // set the text to display.
    }
    
    /// <summary>
    /// Scrolls the panel on swipe.
    /// </summary>
    /// <param name="swipe">
    /// The source of the scroll.
    /// </param>
    protected override void OnSwipeMotion(SwipeData swipe) {
        if (mLines == null) return;

        // Swipe length adds up over a gesture, so only the growth since the last call is applied;
        // a shrinking length counts as zero.
        var diff = Mathf.Max(0, swipe.swipeLength - lastSwipeLength);
        // Reset to 0 when the swipe ends so the next gesture starts from zero.
        lastSwipeLength = swipe.ended ? 0 : swipe.swipeLength;
        // Each finger adds the same amount, e.g. 40 px with two fingers at 20 px per line scrolls
        // 4 lines.
        float change =  swipe.numFingers * (diff / swipePixelsPerLine);


        if (swipe.swipeType == SwipeType.Up) {
            currentLine += change;
            UpdateVisibleText();
            
            if (swipe.ended) {
                // A fling keeps scrolling only when the final step moved more than 20 px;
                // otherwise the scrolling stops.
                if (diff > 20) {
                    swipeVelocity = (swipe.swipeLength / swipe.swipeTime / swipePixelsPerLine) * 0.002f;
                }
                else {
                    swipeVelocity = 0f;
                }
            }
        }
        else if (swipe.swipeType == SwipeType.Down) {
            currentLine -= change;
            UpdateVisibleText();
            
            if (swipe.ended) {
                if (diff > 20) {
                    swipeVelocity = -(swipe.swipeLength / swipe.swipeTime / swipePixelsPerLine) * 0.002f;
                }
                else {
                    swipeVelocity = 0f;
                }
            }
        }
    }
}
