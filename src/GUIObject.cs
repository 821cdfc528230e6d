using UnityEngine;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// A base class for objects that supports animated appearance/disappearance, grouping and several callbacks.
/// </summary>
public abstract class GUIObject : GUIBehaviour {
	#region Editor variables
    /// <summary>
    /// The message sent when GUIObjects are showing/hiding/disappeared etc.
    /// </summary>
    public string eventMessage;
    
    /// <summary>
    /// List of event receivers.
    /// </summary>
    public GameObject[] eventReceivers;
    
    /// <summary>
    /// How the object should appear.
    /// </summary>
    public GUIAppearAnimation appearAnimation;

    /// <summary>
    /// How the object should disappear.
    /// </summary>
    public GUIAppearAnimation disappearAnimation;

    /// <summary>
    /// Where appearing objects should translate from to arrive at their original positions.
    /// </summary>
    public GUIAnimSide appearTranslateSide = GUIAnimSide.Center;

    /// <summary>
    /// Where disappearing objects should go.
    /// </summary>
    public GUIAnimSide dissappearTranslateSide = GUIAnimSide.Center;

    /// <summary>
    /// How long time an appear or disappear animation lasts.
    /// </summary>
    public float animationTime = 0.4f;

    /// <summary>
    /// How many rotations should be made during animation.
    /// </summary>
    public int rotateSpinCount = 1;
    
    /// <summary>
    /// If set to <see langword="true"/>, the object is positioned and translated in local space instead of world space.
    /// </summary>
    public bool localAnimations = false;
    #endregion

	#region Internal variables
    /// <summary>
    /// The flags record that a target position and scale exist, so values set through awakePosition
    /// or awakeScale before Awake are not overwritten.
    /// </summary>
    bool hasDefaultPosition = false;
    Vector3 defaultPosition;
    
    bool hasDefaultScale = false;
    Vector3 defaultScale;

	/// <summary>
    /// True while the object is waiting for the hide animation to finish.
    /// </summary>
    protected bool isHiding = false;
    
    /// <summary>
    /// True while the object is waiting for the show animation to finish.
    /// </summary>
    protected bool isShowing = false;
	#endregion
	
	protected GUIObject() {
	}

    /// <summary>
    /// True if everything is shown (not hidden or currently hiding).
    /// When set to false, this object will be hidden.
    /// </summary>
    public bool isShown {
        get {
            // The null checks let this be read on a destroyed object; a hiding object already
            // counts as not shown.
            return this != null && gameObject != null && gameObject.activeSelf && !isHiding;
        }
        set {
            // Acts only when the wanted state differs from isShown, so setting true on an object
            // that is still hiding shows it again.
            if (value ^ isShown) {
                if (value) Show();
                else Hide();
            }
        }
    }

    /// <summary>
    /// True while the object is waiting for the hide or show animation to finish.
    /// </summary>
    public bool isTransitioning {
        get {
            return isHiding || isShowing;
        }
    }
    
    /// <summary>
    /// Initial position of the GUI object. Used as a target position when this object is displayed and as a reset when the object is displayed again.
    /// Can be changed run-time. Set to local space if <see cref="localAnimations"/> is set to <see langword="true"/>.
    /// </summary>
    public Vector3 awakePosition {
        get {
            return defaultPosition;
        }
        set {
            hasDefaultPosition = true;
            defaultPosition = value;
        }
    }

    /// <summary>
    /// Initial scale for the GUI object, it is used as the target scale when the object is showing.
    /// </summary>
    public Vector3 awakeScale {
        get {
            return defaultScale;
        }
        set {
            hasDefaultScale = true;
            defaultScale = value;
        }
    }
    
    /// <summary>
    /// Double checks that important data is initized. If Awake is overriden, call this from the new Awake.
    /// </summary>
    protected void Awake() {
        if (!hasDefaultPosition) {
            hasDefaultPosition = true;
            // Stored in local or world space depending on localAnimations, and the show and hide
            // code reads it in that same space.
            defaultPosition = localAnimations ? transform.localPosition : transform.position;
        }

        if (!hasDefaultScale) {
            hasDefaultScale = true;
            defaultScale = transform.localScale;
        }
    }

    /// <summary>
    /// Automatically sets the event message to OnScriptName when the script is first added. Note that for WindowEvents you should use OnEvent unless you overwrote OnTouch or OnMessage.
    /// </summary>
    protected void Reset() {
        // Runs when the component is first added in the editor, giving a default message of "On"
        // plus the class name.
        eventMessage = "On" + GetType().Name;
    }

    protected void OnEnable() {
    }

    /// <summary>
    /// Interrupt Hide or Show animations and complete any unfinished actions.
    /// </summary>
    protected void OnDisable() {
        // If the object is disabled mid-animation its coroutine stops, so the end state is applied
        // here instead of waiting for the animation.
        if (isHiding) {
            gameObject.SetActive(false);
            isHiding = false;
            OnHidden();
        }

        if (isShowing) {
            // Restores in the same space that defaultPosition is stored in.
            if (localAnimations) {
                transform.localPosition = defaultPosition;
            }
            else {
                transform.position = defaultPosition;
            }
            transform.localScale = defaultScale;
            isShowing = false;
        }
    }
    
    /// <summary>
    /// Override this to get a callback when the object is shown.
    /// </summary>
    protected virtual void OnShown() {
    }
    
    /// <summary>
    /// Override this to get a callback when the object is hidden.
    /// </summary>
    protected virtual void OnHidden() {
    }
    
    /// <summary>
    /// Tells this object to Show. Will enable the Rigidbody component, enable all children and eventually play animations.
    /// </summary>
    /// <param name="showAnimations">If set to <see langword="true"/> will perform animation, if <see langword="false"/> will just display the object without an animation.</param>
    public void Show(bool showAnimations = true, bool forced = false) {
        // forced lets a caller rerun the show even when the object already counts as shown.
        if (!forced && isShown) return;
        
        // Activated before the checks below so activeInHierarchy and coroutines reflect the new
        // state.
        gameObject.SetActive(true);
        
        // Just to be 200% sure that we have the correct values.
        if (!hasDefaultPosition) {
            hasDefaultPosition = true;
            defaultPosition = localAnimations ? transform.localPosition : transform.position;
        }
        if (!hasDefaultScale) {
            hasDefaultScale = true;
            defaultScale = transform.localScale;
        }
        
        bool fromCurrentState = false;
        
        // Reversing a hide midway: the hide coroutine is stopped and the show starts from the
        // current scale and position.
        if (isHiding) {
            StopCoroutine("HideAnim");
            isHiding = false;
            fromCurrentState = true;
        }
        
        // If we are not actually enabled, we just enable instantly and later disable all the children,
        // this allows this GUIObject to be used as a prefab, not spawning all enabled.
        if (showAnimations && !gameObject.activeInHierarchy) {
            showAnimations = false;
        }
        
        if (showAnimations) {
            isShowing = true;
            StartCoroutine("ShowAnim", fromCurrentState);
        }
        else {
            if (localAnimations) {
                transform.localPosition = defaultPosition;
            }
            else {
                transform.position = defaultPosition;
            }
            transform.localScale = defaultScale;
            OnShown();
        }
    }
    
    /// <summary>
    /// Tells this object to start performing a hide animation.
    /// </summary>
    /// <param name="showAnimations">If set to <see langword="true"/> will perform animation, if <see langword="false"/> will just hide the object without animation..</param>
    public void Hide(bool showAnimations = true) {
        // An object already hidden or hiding is left alone.
        if (!isShown) return;
        
        // Just to be 200% sure that we have the correct values.
        if (!hasDefaultPosition) {
            hasDefaultPosition = true;
            defaultPosition = localAnimations ? transform.localPosition : transform.position;
        }
        if (!hasDefaultScale) {
            hasDefaultScale = true;
            defaultScale = transform.localScale;
        }
        
        bool fromCurrentState = false;
        
        // Reversing a show midway so the hide continues from the current state.
        if (isShowing) {
            StopCoroutine("ShowAnim");
            isShowing = false;
            fromCurrentState = true;
        }
        
        // If we are not actually enabled, we just disable instantly,
        // this allows this GUIObject to be used as a prefab, not spawning all enabled.
        if (showAnimations && !gameObject.activeInHierarchy) {
            showAnimations = false;
        }
        
        if (showAnimations) {
            isHiding = true;
            StartCoroutine("HideAnim", fromCurrentState);
        }
        else {
            gameObject.SetActive(false);
            OnHidden();
        }
    }
    
    /// <summary>
    /// Ends a running show animation at once and still raises OnShown; does nothing if no show is
    /// running.
    /// </summary>
    public void SetAsShown() {
        if (isShowing) {
            isShowing = false;
            StopCoroutine("ShowAnim");
            OnShown();
        }
    }

    IEnumerator ShowAnim(bool fromCurrentState) {
        float duration = animationTime;
        
        Vector3 startScale = Vector3.zero;
        Vector3 startPos = GUIAnimation.GetSidePosition(appearTranslateSide);
        
        if (fromCurrentState) {
            // Previous animation was a hide animation so we translate from the current values
            startScale = transform.localScale;
            // Scales the time by what is left to grow, e.g. 0.4 s at 25% of the default scale
            // leaves 0.3 s. Reads only the x axis and needs a nonzero defaultScale.x.
            duration *= 1 - startScale.x / defaultScale.x;
            startPos = localAnimations ? transform.localPosition : transform.position;
        }

        // Any running rotation is finished first so a new spin does not stack on a half-done one.
        guiAnimation.Finish(GUIAnimation.AnimationCategory.Rotation);
        
        GUIAnimation.BaseAnimation scaleAnim = null, translateAnim = null, rotateAnim = null;

        if (appearAnimation == GUIAppearAnimation.Scale || appearAnimation == GUIAppearAnimation.ScaleAndTranslate || appearAnimation == GUIAppearAnimation.ScaleAndRotate || appearAnimation == GUIAppearAnimation.ScaleRotateAndTranslate) {
            scaleAnim = guiAnimation.PlayScale(startScale, defaultScale, duration);
        }
        if (appearAnimation == GUIAppearAnimation.Translate || appearAnimation == GUIAppearAnimation.ScaleAndTranslate || appearAnimation == GUIAppearAnimation.ScaleRotateAndTranslate) {
            Vector3[] path = GUIAnimation.GetAnimPath(startPos, defaultPosition);
            translateAnim = guiAnimation.PlayTranslation(path, duration, localAnimations);
        }
        if (appearAnimation == GUIAppearAnimation.ScaleAndRotate || appearAnimation == GUIAppearAnimation.ScaleRotateAndTranslate) {
            rotateAnim = guiAnimation.PlaySpin(rotateSpinCount, duration);
        }
        
        // The three animations run together; waiting on each in turn ends once the longest is
        // done.
        if (scaleAnim != null) {
            yield return StartCoroutine(scaleAnim.WaitUntilFinished());
        }
        if (translateAnim != null) {
            yield return StartCoroutine(translateAnim.WaitUntilFinished());
        }
        if (rotateAnim != null) {
            yield return StartCoroutine(rotateAnim.WaitUntilFinished());
        }
        
        // Cleared before OnShown so callbacks see the object as fully shown.
        isShowing = false;
        OnShown();
    }

    IEnumerator HideAnim(bool fromCurrentState) {
        float duration = animationTime;
        
        Vector3 startScale = defaultScale;
        Vector3 startPos = defaultPosition;
        
        if (fromCurrentState) {
            // Previous animation was a show animation so we translate from the current values
            startScale = transform.localScale;
            // Hides in proportion to the current size, e.g. at 50% scale a 0.4 s hide takes 0.2 s.
            duration *= startScale.x / defaultScale.x;
            startPos = localAnimations ? transform.localPosition : transform.position;
        }
        
        guiAnimation.Finish(GUIAnimation.AnimationCategory.Rotation);
        
        GUIAnimation.BaseAnimation scaleAnim = null, translateAnim = null, rotateAnim = null;

        if (disappearAnimation == GUIAppearAnimation.Scale || disappearAnimation == GUIAppearAnimation.ScaleAndTranslate || disappearAnimation == GUIAppearAnimation.ScaleAndRotate || disappearAnimation == GUIAppearAnimation.ScaleRotateAndTranslate) {
            scaleAnim = guiAnimation.PlayScale(startScale, Vector3.zero, duration);
        }
        if (disappearAnimation == GUIAppearAnimation.Translate || disappearAnimation == GUIAppearAnimation.ScaleAndTranslate || disappearAnimation == GUIAppearAnimation.ScaleRotateAndTranslate) {
            Vector3[] path = GUIAnimation.GetAnimPath(startPos, dissappearTranslateSide);
            translateAnim = guiAnimation.PlayTranslation(path, duration, localAnimations);
        }
        if (disappearAnimation == GUIAppearAnimation.ScaleAndRotate || disappearAnimation == GUIAppearAnimation.ScaleRotateAndTranslate) {
            rotateAnim = guiAnimation.PlaySpin(rotateSpinCount, duration, true, true);
        }

        if (scaleAnim != null) {
            yield return StartCoroutine(scaleAnim.WaitUntilFinished());
        }
        if (translateAnim != null) {
            yield return StartCoroutine(translateAnim.WaitUntilFinished());
        }
        if (rotateAnim != null) {
            yield return StartCoroutine(rotateAnim.WaitUntilFinished());
        }
        
        isHiding = false;
        
        // Deactivated before OnHidden so handlers see the object as closed.
        gameObject.SetActive(false);
        OnHidden();
    }

	protected void RaiseEvent(object arg) {
		RaiseEvent(arg, true);
	}

	protected void RaiseEvent(object arg, bool requireReceiver) {
		if (string.IsNullOrEmpty(eventMessage)) {
			// Fills a blank message with the same default that Reset gives.
			eventMessage = "On" + GetType().Name;
		}

        foreach (GameObject go in eventReceivers) {
			// With requireReceiver set, Unity logs an error for a receiver that has no matching
			// method.
			go.SendMessage(eventMessage, arg, requireReceiver ? SendMessageOptions.RequireReceiver : SendMessageOptions.DontRequireReceiver);
        }
	}
}
