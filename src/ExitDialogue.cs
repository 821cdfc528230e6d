/*
 * Quit confirmation window that can be opened, closed and toggled. It quits the application when
 * OnConfirm is called or when Escape is pressed while it is open.
 */
using UnityEngine;

public class ExitDialogue : MonoBehaviour
{
    public GUIWindow window;

    bool wasShownThisFrame = false;

    void Awake()
    {
        window.Hide(true);
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && window.isOpen && !wasShownThisFrame)
        {
            OnConfirm();
        }
        // Cleared at the end of every Update, so the Escape press that opened the window in this
        // frame is not taken as a confirm; pressing it again on a later frame quits.
        wasShownThisFrame = false;
    }

    public bool IsOpen
    {
        get { return window.isOpen; }
    }

    public void Toggle()
    {
        if (window.isOpen)
        {
            Hide();
        }
        else
        {
            Show();
        }
    }

    public void Show()
    {
        if (!window.isOpen)
        {
            // Set only when the window actually opens.
            wasShownThisFrame = true;
            window.SetOpen(true);
        }
    }

    /// <summary>
    /// Opens the quit confirmation from the back key; instant skips the opening animation.
    /// </summary>
    public void DisplayDialog(bool instant)
    {
        if (!window.isOpen)
        {
            wasShownThisFrame = true;
            window.SetOpen(true, !instant);
        }
    }

    public void Hide()
    {
        window.SetOpen(false);
    }

    public void OnCancel()
    {
        Hide();
    }

    public void OnConfirm()
    {
        Debug.Log("Exit Dialogue: Quitting qame");
        Application.Quit();
    }

}
