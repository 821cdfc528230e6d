/*
 * Replaces the system pointer with a scene object. Enabling shows the object and hides the OS
 * cursor, and disabling does the reverse. Each frame the object follows the mouse, converted
 * through guiCamera into world space at the object's own depth when that camera is set.
 */
using UnityEngine;

public class FarmCursor : MonoBehaviour
{
    public Camera guiCamera = null;
    public GameObject cursorObject = null;

    void Start()
    {
        DisableCursor();
    }

    public void EnableCursor()
    {
        cursorObject.SetActive(true);
        Cursor.visible = false;
    }

    public void DisableCursor()
    {
        cursorObject.SetActive(false);
        Cursor.visible = true;
    }

    void Update()
    {
        Vector3 mousePosition = Input.mousePosition;

        if (guiCamera != null)
        {
            // Screen x and y are converted at the screen-space z from Input.mousePosition; the
            // object's depth then replaces the result's z.
            mousePosition = guiCamera.ScreenToWorldPoint(mousePosition);
            mousePosition.z = cursorObject.transform.position.z;
        }

        cursorObject.transform.position = mousePosition;
    }
}
