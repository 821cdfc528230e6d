/*
 * A warning window that the player dismisses with a quick tap, with flag buttons for changing the
 * language. DisplayInternetWarning opens it and restarts a timer. LateUpdate ignores input for the
 * first second, then hides the window on a press and release shorter than 0.2 seconds.
 * LanguageButtonPressed sets the language and calls UpdateFlagState to mark the matching flag.
 */
using UnityEngine;

public class InternetWarningWindow : GUIWindow
{
    protected new void Awake()
    {
        base.Awake();

        // Carries over whether the window starts visible, so a window already shown in the scene
        // also accepts a dismiss tap.
        promptActive = isShown;
        flagButtons = GetComponentsInChildren<Button>();
        UpdateFlagState();
    }

    /// <summary>
    /// Each button's buttonData is compared with the current language, ignoring case. Every child
    /// of a matching button is switched on, and every child of the other buttons is switched off.
    /// </summary>
    private void UpdateFlagState()
    {
        string lang = LocalizationHelper.CurrentLanguage;
        for (int i = 0; i < flagButtons.Length; i++)
        {
            if (flagButtons[i].buttonData.ToLower() == lang.ToLower())
            {
                for (int n = 0; n < flagButtons[i].transform.childCount; n++)
                {
                    Transform kid = flagButtons[i].transform.GetChild(n);
                    kid.gameObject.SetActive(true);
                }
            }
            else
            {
                for (int n = 0; n < flagButtons[i].transform.childCount; n++)
                {
                    Transform kid = flagButtons[i].transform.GetChild(n);
                    kid.gameObject.SetActive(false);
                }
            }
        }
    }

    private float openTime;
    private bool promptActive;

    private float tapTime;
    private bool tapActive;

    private Button[] flagButtons;

    public void DisplayInternetWarning()
    {
        openTime = 0;
        promptActive = true;
        Show(true, false);
    }
    void LateUpdate()
    {
        // openTime keeps counting while the window is hidden, so DisplayInternetWarning must reset
        // it for the one-second delay to apply.
        openTime += Time.deltaTime;
        if (promptActive && openTime > 1f)
        {
            if (Input.GetMouseButtonDown(0))
            {
                tapActive = true;
            }

            if (tapActive)
            {
                tapTime += Time.deltaTime;
            }

            if (Input.GetMouseButtonUp(0) && tapActive)
            {
                tapActive = false;
                if (tapTime < 0.2)
                {
                    promptActive = false;
                    Hide(true);
                }
                tapTime = 0f;
            }
        }
    }

    void LanguageButtonPressed(Button.Event ev)
    {
        LocalizationHelper.SetLanguage(ev.data);
        // Clearing the tap means a release seen after the flag press cannot also dismiss the
        // window.
        tapActive = false;
        tapTime = 0f;

        UpdateFlagState();
    }
}
