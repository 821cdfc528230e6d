/*
 * Positions a GUI element on the overlay camera over a world target, and shows or hides the linked
 * renderer, object and GUI element as the target's visibility changes. UpdateTracked resolves
 * objectName to the active player character or to a registered ObjectTracker. LateUpdate follows
 * that target through MoveWithTransform, which projects with the main camera and maps the result
 * back through the GUI camera. With keepOnScreen the point stays inside a margin and can slide
 * toward fixed spots. DestroyObject hides the element, then destroys it once the hide animation
 * time has passed.
 */
using System.Collections;
using UnityEngine;

public class ObjectGUILocator : MonoBehaviour
{
    public string objectName;

    [System.Serializable]
    public class OutsideScreenFixed
    {
        public bool isFixed;
        public float viewportPos;
        public float pixelOffset;
    }

    public Vector3 objectOffset = Vector3.zero;
    public Vector3 guiOffset = Vector3.zero;

    public float depth = 10;

    public bool keepOnScreen;
    public bool marginInPixels = true;
    public Vector2 keepInsideMargin = Vector3.zero;
    /// <summary>
    /// Distance off screen, in viewport units, at which the marker sits fully on the fixed spot.
    /// </summary>
    public float maximumOutsideScreenDist = 0.1f;

    public OutsideScreenFixed outsideScreenFixedX;
    public OutsideScreenFixed outsideScreenFixedY;

    public Renderer disableRenderer;
    public GameObject disableObject;
    public GUIObject disableGUIObject;


    private ObjectTracker trackedObject;
    private Transform trackedTransform;

    Camera guiCamera;
    Camera mainCamera;

    bool wasVisible;

    /// <summary>
    /// The cameras are looked up on every enable and cleared on disable. The linked renderer,
    /// object and GUI element start hidden.
    /// </summary>
    void OnEnable()
    {
        UpdateTracked();
        GUICamera gui = GUICamera.Find("Overlay");
        if (gui != null)
        {
            guiCamera = gui.camera;
        }

        if (GlobalFarmManagers.instance != null)
        {
            mainCamera = GlobalFarmManagers.instance.farmCamera.camera;
        }
        if (disableRenderer != null)
        {
            disableRenderer.enabled = false;
        }
        if (disableObject != null)
        {
            disableObject.SetActive(false);
        }
        if (disableGUIObject != null)
        {
            disableGUIObject.Hide(false);
        }
    }

    void OnDisable()
    {
        trackedObject = null;

        guiCamera = null;
        mainCamera = null;
    }

    /// <summary>
    /// Clearing the tracker and running LateUpdate once hides the linked objects at once when no
    /// transform is tracked. WaitTime then destroys this object.
    /// </summary>
    public void DestroyObject()
    {
        trackedObject = null;

        LateUpdate();

        StartCoroutine("WaitTime");
    }

    void LateUpdate()
    {
        // if given a tracked object. ignore a tracked transform.
        if (trackedObject != null)
        {
            if (trackedObject.isVisible)
            {
                if (wasVisible == false)
                {
                    wasVisible = true;
                    if (disableRenderer != null)
                    {
                        disableRenderer.enabled = true;
                    }

                    if (disableObject != null)
                    {
                        disableObject.SetActive(true);
                    }

                    if (disableGUIObject != null)
                    {
                        disableGUIObject.Show(true, true);
                    }
                }
                MoveWithTransform(trackedObject.transform);
            }
            else
            {
                if (wasVisible)
                {
                    wasVisible = false;
                    if (disableRenderer != null)
                    {
                        disableRenderer.enabled = false;
                    }
                    if (disableObject != null)
                    {
                        disableObject.SetActive(false);
                    }
                    if (disableGUIObject != null)
                    {
                        disableGUIObject.Hide(true);
                    }
                }
                // An invisible tracker still moves the GUI element while that element is active,
                // for example while it plays its hide animation.
                if (disableGUIObject != null && disableGUIObject.gameObject.activeInHierarchy)
                {
                    MoveWithTransform(trackedObject.transform);
                }
            }
            return;
        }

        // otherwise move to the tracked transform.
        if (trackedTransform != null)
        {
            if (wasVisible == false)
            {
                wasVisible = true;
                if (disableRenderer != null)
                {
                    disableRenderer.enabled = true;
                }
                if (disableObject != null)
                {
                    disableObject.SetActive(true);
                }
                if (disableGUIObject != null)
                {
                    disableGUIObject.Show(true, true);
                }
            }
            MoveWithTransform(trackedTransform);
            return;
        }

        if (wasVisible)
        {
            wasVisible = false;
            if (disableRenderer != null)
            {
                disableRenderer.enabled = false;
            }
            if (disableObject != null)
            {
                disableObject.SetActive(false);
            }
            if (disableGUIObject != null)
            {
                disableGUIObject.Hide(true);
            }
        }
    }

    /// <summary>
    /// Clears both targets before resolving, so a name that no longer matches leaves nothing
    /// tracked. The name player reads the active character from the player manager instead of the
    /// tracker registry.
    /// </summary>
    public void UpdateTracked()
    {
        trackedObject = null;
        trackedTransform = null;

        if (string.IsNullOrEmpty(objectName)) return;

        if (objectName == "player")
        {
            PlayerManager.SpawnedCharacterInfo info = GlobalFarmManagers.instance.playerManager.GetCurrentActiveCharacter();
            if (info != null)
            {
                trackedTransform = info.characterObject.transform;
                return;
            }
            else
            {
                Debug.LogWarning("Unable to find the current active player!", this);
                return;
            }
        }

        trackedObject = ObjectTracker.Find(objectName);

        if (trackedObject == null)
        {
            Debug.LogWarning("Unable to find ObjectTracker with name: " + objectName, this);
        }
    }

    private void MoveWithTransform(Transform followTransform)
    {
        // Viewport x and y run from 0 to 1 across the main camera's view, and z is the distance in
        // front of it. A negative z means the target is behind the camera.
        Vector3 viewportPosition = mainCamera.WorldToViewportPoint(followTransform.position + objectOffset);
        Vector3 finalGuiOffset = guiOffset;

        if (keepOnScreen)
        {
            // Size of the orthographic GUI camera's view in world units. For example,
            // orthographicSize 5 and aspect 1.6 give 10 high by 16 wide.
            float heightSize = guiCamera.orthographicSize * 2;
            float widthSize = heightSize * guiCamera.aspect;

            Vector2 margin = keepInsideMargin;
            if (marginInPixels)
            {
                // Dividing by the view size turns the margin into viewport units: 1.6 across a
                // width of 16 becomes 0.1.
                margin = new Vector2(margin.x / widthSize, margin.y / heightSize);
            }

            // Each axis is clamped to stay the margin away from both edges. The amount cut off on
            // each axis is added into totalLeftOver.
            float totalLeftOver = 0;
            bool overflow = false;

            if (viewportPosition.x < (1f * margin.x))
            {
                overflow = true;
                totalLeftOver += margin.x - viewportPosition.x;
                viewportPosition.x = margin.x;
            }
            else if (viewportPosition.x > (1f - (1f * margin.x)))
            {
                overflow = true;
                totalLeftOver += viewportPosition.x - (1f - margin.x);
                viewportPosition.x = 1f - margin.x;
            }
            if (viewportPosition.y < (1f * margin.y))
            {
                overflow = true;
                totalLeftOver += margin.y - viewportPosition.y;
                viewportPosition.y = margin.y;
            }
            else if (viewportPosition.y > (1f - (1f * margin.y)))
            {
                overflow = true;
                totalLeftOver += viewportPosition.y - (1f - margin.y);
                viewportPosition.y = 1f - margin.y;
            }

            // A target behind the camera adds its depth behind to the overflow, but z itself is
            // kept.
            if (viewportPosition.z < 0)
            {
                overflow = true;
                totalLeftOver += -viewportPosition.z;
            }

            if (overflow)
            {
                if (outsideScreenFixedX.isFixed || outsideScreenFixedY.isFixed)
                {
                    // Example: x at -0.2 with margin 0.1 is clamped to 0.1, leaving 0.3 over. With
                    // a maximum of 0.1 the factor clamps to 1, so the marker sits fully at the
                    // fixed spot and guiOffset drops to zero.
                    float fixedFac = Mathf.Clamp01(totalLeftOver / maximumOutsideScreenDist);

                    if (outsideScreenFixedX.isFixed)
                    {
                        float fXDest = outsideScreenFixedX.viewportPos;
                        fXDest += outsideScreenFixedX.pixelOffset / widthSize;

                        viewportPosition.x = Mathf.Lerp(viewportPosition.x, fXDest, fixedFac);
                    }
                    if (outsideScreenFixedY.isFixed)
                    {
                        float fYDest = outsideScreenFixedY.viewportPos;
                        fYDest += outsideScreenFixedY.pixelOffset / heightSize;

                        viewportPosition.y = Mathf.Lerp(viewportPosition.y, fYDest, fixedFac);
                    }

                    finalGuiOffset = Vector3.Lerp(finalGuiOffset, Vector3.zero, fixedFac);
                }
            }
        }
        Vector3 overlayPoint = guiCamera.ViewportToWorldPoint(viewportPosition);

        // The projected depth is replaced, so the element always lies at the GUI camera's z plus
        // depth.
        overlayPoint.z = guiCamera.transform.position.z + depth;

        transform.position = overlayPoint + finalGuiOffset;
    }
    /// <summary>
    /// Waits for the GUI element's animationTime, when one is linked, so its hide animation can
    /// finish before destruction.
    /// </summary>
    private IEnumerator WaitTime()
    {
        if (disableGUIObject != null)
        {
            yield return new WaitForSeconds(disableGUIObject.animationTime);
        }
        guiCamera = null;
        mainCamera = null;
        Destroy(this.gameObject);
    }
}
