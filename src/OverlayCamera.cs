/*
 * Runs a single overlay camera that copies the main camera's position, rotation and field of view
 * while enabled. Callers switch it through the static Enable and Disable, which count votes, so
 * the camera stays on until every Enable has been matched by a Disable. The static camera and
 * isEnabled properties read the current instance.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class OverlayCamera : MonoBehaviour
{
    private Camera _camera;

    static OverlayCamera instance = null;
    public static bool isEnabled => instance != null ? instance._camera.enabled : false;

    static int enableVotes = 0;

    public static Camera camera => instance != null ? instance._camera : null;

    void Awake()
    {
        _camera = GetComponent<Camera>();
        // Starts off whatever its scene setting is; only votes turn it on.
        _camera.enabled = false;
    }

    void OnEnable()
    {
        if (instance != null)
        {
            Debug.LogError("Another instance of overlay camera already exists!", this);
        }
        instance = this;
        if (enableVotes > 0)
        {
            _camera.enabled = true;
        }
    }

    void OnDisable()
    {
        instance = null;
    }

    void LateUpdate()
    {
        Camera mainCam = Camera.main;

        if (mainCam != null && _camera.enabled)
        {
            this.transform.position = mainCam.transform.position;
            this.transform.rotation = mainCam.transform.rotation;
            _camera.fieldOfView = mainCam.fieldOfView;
        }
    }

    public static void Enable()
    {
        // The vote counts even with no instance; an instance that appears later applies it in
        // OnEnable.
        enableVotes += 1;

        if (instance != null)
        {
            if (instance._camera != null && enableVotes > 0)
            {
                instance._camera.enabled = true;
            }
        }
    }
    public static void Disable()
    {
        // With 2 votes, two Disable calls are needed before the camera turns off. Calling Disable
        // at 0 only logs a warning.
        if (enableVotes > 0)
        {
            enableVotes -= 1;

            if (instance != null)
            {
                // when at an unactive scene. we can disable
                if (instance._camera != null && enableVotes <= 0)
                {
                    instance._camera.enabled = false;

                    // Just to be sure!
                    enableVotes = 0;
                }
            }
        }
        else
        {
            Debug.LogWarning("One too many disables on the overlay camera!");
        }
    }
}
