/*
 * Animates a bar toward a target fraction and shows that target as a whole percentage inside a
 * window. SetProgress clamps and stores the target and rebuilds the text only when the whole
 * percent changes; Update eases the bar's x scale toward the target every frame with SmoothDamp.
 */
using UnityEngine;

public class ProgressBar : MonoBehaviour
{
    [SerializeField]
    GUIWindow progressWindow;

    [SerializeField]
    GameObject progressBar;

    [SerializeField]
    BadaTextMesh progressText;

    float currentProgress;

    float targetProgress;

    float progressVelocity;

    [SerializeField]
    float progressSmoothTime = 0.8f;

    /// <summary>
    /// Starts at -1 so that the first SetProgress call, even with 0, writes the text.
    /// </summary>
    int lastProgressInt = -1;

    void Awake()
    {
        ResetProgress();
    }

    void Update()
    {
        currentProgress = Mathf.SmoothDamp(currentProgress, targetProgress, ref progressVelocity, progressSmoothTime);
        progressBar.transform.localScale = new Vector3(currentProgress, 1, 1);
    }

    public void ResetProgress()
    {
        SetProgress(0);

        currentProgress = 0;
        progressVelocity = 0;
        progressBar.transform.localScale = new Vector3(0, 1, 1);
    }

    public void SetProgress(float percentage)
    {
        percentage = Mathf.Clamp01(percentage);

        targetProgress = percentage;

        // E.g. 0.456 floors to 45, so the text reads "45 %" and is not rebuilt until the value
        // reaches 0.46.
        int progress = Mathf.FloorToInt(percentage * 100);
        if (progress != lastProgressInt)
        {
            lastProgressInt = progress;
            progressText.text = string.Format("{0} %", progress);
            progressText.RegenerateMesh();
        }
    }

    public void SetCurrentToTarget()
    {
        // Jumps the bar straight to the target; zeroing the velocity makes later easing start at
        // rest.
        currentProgress = targetProgress;
        progressVelocity = 0;

        Update();
    }

    public void Show()
    {
        progressWindow.SetOpen(true, true);
    }

    public void Hide()
    {
        progressWindow.SetOpen(false, true);
    }
}
