/*
 * Shows a pop-up with an optional icon and text for DisplayTime seconds, scaling it up from zero
 * on show and back down to zero on hide. The first instance to wake is published as the static
 * Notification and is cleared when destroyed; it starts inactive. DisplayNotification activates
 * the object, lays out the text and background, and starts the grow coroutine. Update counts the
 * timer and starts the shrink coroutine, which deactivates the object at the end.
 */
using System.Collections;
using UnityEngine;

public class NotificationController : MonoBehaviour
{
    public SpriteRenderer IconImage;
    public TextMesh DescriptionText;
    public Renderer Background;
    public Transform IconActiveTextPosition;
    public Transform IconInactiveTextPosition;

    public float DisplayTime = 2f;
    private float displayTimer;
    public static NotificationController Notification = null;

    private bool displayed;
    public string standardIconName = string.Empty;

    private Vector3 originalScale = Vector3.one;
    private Vector3 originalBackgroundScale = Vector3.one;

    void Awake()
    {
        if (Notification == null)
            Notification = this;

        gameObject.SetActive(false);
        originalScale = transform.localScale;

        if (Background != null)
            originalBackgroundScale = Background.transform.localScale;
    }

    void OnDestroy()
    {
        if (Notification == this)
            Notification = null;
    }

    void Update()
    {
        if (displayed)
        {
            if (displayTimer > DisplayTime)
            {
                StartCoroutine(HideNotification(.2f));
                // Resetting the timer keeps the hide from being started again on the following
                // frames while the pop-up shrinks over 0.2 seconds.
                displayTimer = 0f;
            }
            displayTimer += Time.deltaTime;
        }
    }

    IEnumerator ShowNotification(float time)
    {
        transform.localScale = Vector3.zero;
        float startTime = Time.time;
        float elapsedTime = 0f;
        while (elapsedTime < time)
        {
            elapsedTime = Time.time - startTime;
            // Scale grows linearly with elapsed time, so 0.1 s into a 0.2 s show is half size; the
            // final assignment snaps to the exact cached scale.
            float currentScale = elapsedTime / time;
            transform.localScale = new Vector3(currentScale * originalScale.x, currentScale * originalScale.y, currentScale * originalScale.z);
            yield return null;
        }
        transform.localScale = originalScale;
    }

    IEnumerator HideNotification(float time)
    {
        float startTime = Time.time;
        float elapsedTime = 0f;
        while (elapsedTime < time)
        {
            elapsedTime = Time.time - startTime;
            float currentScale = 1 - (elapsedTime / time);
            transform.localScale = new Vector3(currentScale * originalScale.x, currentScale * originalScale.y, currentScale * originalScale.z);
            yield return null;
        }
        displayed = false;
        transform.localScale = originalScale;
        // Deactivating the object also ends any coroutine still running on it.
        gameObject.SetActive(false);
    }

    void SetBackgroundSize(float width, float height)
    {
        if (Background != null)
        {
            Background.transform.localScale = new Vector3(width, height, 1f);
        }
    }

    public void DisplayNotification(Sprite icon, string text)
    {
        displayed = true;
        // Activated before anything else because a coroutine cannot be started on an inactive
        // object.
        gameObject.SetActive(true);

        //set text
        DescriptionText.text = text;

        //calc bounds of new text to figure out how big to make the background
        var bounds = DescriptionText.GetComponent<Renderer>().bounds;
        // Bounds are read after the text is set, so they reflect the new string.
        float width = bounds.size.x;
        float height = bounds.size.y;

        bool useIcon = false;

        //if we have an Icon, set it and move text backrgound
        if (icon != null)
        {
            IconImage.gameObject.SetActive(true);
            IconImage.sprite = icon;
            useIcon = true;
        }
        else
        {
            IconImage.gameObject.SetActive(false);
            IconImage.sprite = null;
            useIcon = false;
        }


        // Text placement and background sizing only happen when both position transforms are
        // assigned; otherwise the text keeps its previous position.
        if (IconActiveTextPosition != null && IconInactiveTextPosition != null)
        {
            if (useIcon)
            {
                DescriptionText.anchor = TextAnchor.UpperLeft;
                DescriptionText.transform.position = IconActiveTextPosition.position;

                SetBackgroundSize(originalBackgroundScale.x, originalBackgroundScale.y);
            }
            else
            {
                DescriptionText.anchor = TextAnchor.MiddleCenter;
                DescriptionText.transform.localPosition = new Vector3(0, 0, -1);

                // Without an icon, the background's scale is fitted to the text and padded by 15
                // horizontally and 5 vertically.
                SetBackgroundSize(width + 15f, height + 5f);
            }
        }

        displayTimer = 0f;
        StartCoroutine(ShowNotification(.2f));
    }
}
