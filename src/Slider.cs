/*
 * A horizontal slider maps a pressed pointer's x offset from its parent's position to a value
 * between minValue and maxValue, moves itself along x to match, and raises an Event with each new
 * value. While pressed it follows the mouse every input update; otherwise the left and right arrow
 * keys step the value by one percent of the range. StateChanged switches the normal, on and
 * inactive objects on enable, disable and focus changes.
 */
using UnityEngine;
using System;

public class Slider : GUIInputObject
{
    public float maxAxisDeviation = 60;
    public float minValue = 0;
    public float maxValue = 100;
    public Camera guiCamera;

    float currentValue;

    public bool noNormalState = false;
    public GameObject stateNormal;
    public GameObject stateOn;
    public GameObject stateInactive;

    public AudioClip clickSound;
    public float volume = 1.0f;

    private bool mDown = false;
    /// <summary>
    /// The resting local position is captured once, by whichever of Awake and OnValueChanged runs
    /// first; all later offsets are added to it.
    /// </summary>
    bool hasDefaultPos = false;
    Vector3 defaultPos = Vector3.zero;

    public bool pressed
    {
		get { return mDown; }
    }

    bool mEnabled = true;

    public bool enabled
    {
		get { return mEnabled; }
		set
		{
			// The exclusive-or is true only when the new value differs, so repeated assignments do
			// nothing.
			if (value ^ mEnabled)
			{
				if (value) Enable();
				else Disable();
			}
		}
    }

    public float sliderValue
    {
        get { return currentValue; }
        set
        {
            float oldValue = currentValue;
            // Clamped before comparing, so pushing a value past a limit it already sits at raises
            // no event.
            currentValue = Mathf.Clamp(value, minValue, maxValue);
            if (oldValue != currentValue)
            {
                OnValueChanged();
            }
        }
    }

    public float sliderPercent
    {
        // E.g. with min 0, max 100 and value 25 this gives 0.25.
        get { return Mathf.Clamp01((currentValue - minValue) / valueRange); }
    }

    public float valueRange
    {
        get { return maxValue - minValue; }
    }

    new void Awake()
    {
        if (!hasDefaultPos)
        {
            hasDefaultPos = true;
            defaultPos = transform.localPosition;
        }

        base.Awake();

        if (!noNormalState && stateNormal == null)
            throw new Exception("No object to represent sliders's normal (enabled/unpressed) state");

        StateChanged();
    }

    // call to enable this slider
    public void Enable()
    {
        mEnabled = true;
        StateChanged();
    }

    // call to disable this slider
    public void Disable()
    {
        mEnabled = false;
        StateChanged();
    }

    protected override void UpdateInput()
    {
        if (!mEnabled)
            return;
        if (mDown)
        {
            Vector3 touchPos = guiCamera.ScreenToWorldPoint(Input.mousePosition);
            // Measured in world units from the parent's position, so the parent marks the middle
            // of the track and maxAxisDeviation is half its width.
            float xDirFromCenter = touchPos.x - transform.parent.position.x;
            float percent = Mathf.Clamp01((xDirFromCenter / maxAxisDeviation + 1) * 0.5f);// E.g. -45/30 = -1.5 + 1 = -0.5 * 0.5 = -0.25 => Clamp to 0
            sliderValue = minValue + percent * valueRange;
        }
        else if (Input.GetKey(KeyCode.LeftArrow))
            sliderValue -= (maxValue - minValue) * 0.01f;
        else if (Input.GetKey(KeyCode.RightArrow))
            sliderValue += (maxValue - minValue) * 0.01f;
    }

    protected override void OnPressed(TouchEvent ev)
    {
        if (ev.beginTouch)
        {
            mDown = true;
        }
        else if (ev.endTouch)
        {
            mDown = false;
            SetFocus(false);
        }
    }

    void OnValueChanged()
    {
        if (!hasDefaultPos)
        {
            hasDefaultPos = true;
            defaultPos = transform.localPosition;
        }

        // Inverse of the mapping in UpdateInput: percent 0 gives -maxAxisDeviation, 0.5 gives 0, 1
        // gives +maxAxisDeviation; with the default 60 and percent 0.75 the offset is 30.
        float additionOffset = (sliderPercent * 2 - 1) * maxAxisDeviation;
        transform.localPosition = defaultPos + new Vector3(additionOffset, 0, 0);
        RaiseEvent(new Event(this, currentValue));
    }

    protected override void OnFocusGained() { StateChanged(); }
    /// <summary>
    /// Losing focus also ends the drag, so the pointer stops moving the value.
    /// </summary>
    protected override void OnFocusLost() { mDown = false; StateChanged(); }

    void StateChanged()
    {
        if (!noNormalState)
            stateNormal.SetActive(false);
        if (stateOn != null)
            stateOn.SetActive(false);
        if (stateInactive != null)
            stateInactive.SetActive(false);
        // True unless the slider is disabled and has an inactive object; then focus shows stateOn
        // when present, otherwise stateNormal.
        if ((mEnabled && stateInactive != null) || stateInactive == null)
        {
            if (isFocused && stateOn != null)
                stateOn.SetActive(true);
            else if (!noNormalState)
                stateNormal.SetActive(true);
        }
        else
        {
            stateInactive.SetActive(true);
        }
    }

    public struct Event
    {
        public Slider slider; // Who generated this event
        public float val; // Newly selected val
        public Event(Slider s, float val) { slider = s; this.val = val; }
    }
}
