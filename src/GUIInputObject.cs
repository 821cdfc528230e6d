using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Common script for all kinds of input fields.
/// </summary>
public abstract class GUIInputObject : GUIObject {
    /// <summary>
    /// Determines if this object can tab to the next input object.
    /// </summary>
    public bool tabStop = false;
    
    /// <summary>
    /// The tab index.
    /// </summary>
    public int tabIndex = 0;

    /// <summary>
    /// Whether this is the currently selected input object.
    /// </summary>
    public bool isFocused { get; private set; }
    
    /// <summary>
    /// Set this to false to not be confined by the TouchHandler when using standalone
    /// </summary>
    public bool allowTouchOnStandalone = true;
    
    /// <summary>
    /// The one focused input across all instances; focusing another object takes focus from this
    /// one first.
    /// </summary>
    private static GUIInputObject currentInput = null;
    /// <summary>
    /// Kept sorted by SortByTabIndex on every enable, so tabbing can move to the next list entry.
    /// </summary>
    private static List<GUIInputObject> inputList = new List<GUIInputObject>();
    
    /// <summary>
    /// To not update the input immediatly after focused, to not allow for some animationframe glitches or something.
    /// </summary>
    private bool ignoreFirstUpdate = false;
    
    protected void OnEnable() {
        base.OnEnable();
        isFocused = false;

        inputList.Add(this);
        SortByTabIndex();
    }

    protected void OnDisable() {
        base.OnDisable();

        inputList.Remove(this);
        // Focus is dropped only when the object itself was deactivated, not when only a parent
        // went inactive.
        if (isFocused && !gameObject.activeSelf) {
            SetFocus(false);
        }
    }

    protected void Update() {
        // Skips the first frame after gaining focus so the touch that gave focus is not also read
        // as input.
        if (ignoreFirstUpdate) {
            ignoreFirstUpdate = false;
            return;
        }
        if (isFocused) {
            UpdateInput();
        }
    }

    void OnTouch(TouchEvent ev) {
        // Touches are ignored only when both the TouchHelper allows none and this object opts out.
        if (!TouchHelper.AllowTouch && !allowTouchOnStandalone) {
            return;
        }
        
        // Touches during a show or hide animation neither focus nor press the object.
        if (isHiding || isShowing) {
            return;
        }

        if (ev.tap || ev.beginTouch || ev.beginDrag) {
            SetFocus(true);
        }
        OnPressed(ev);
    }

    protected virtual void OnPressed(TouchEvent ev) {
    }
    
    /// <summary>
    /// Sets the focus on or off for this input object. Only one input object can be active at a time, so 
    /// activating focus on another will deactivate the previous one.
    /// 
    /// If focusing is set on your input object AFTER another object has called DeactivateFocus, your object
    /// may assume the keyboard input. Without calling this function, you must set focus directly on your 
    /// object.
    /// </summary>
    public void SetFocus(bool focused) {
        if (isFocused == focused) {
            return;
        }

        isFocused = focused;
        if (isFocused) {
            if (currentInput != null) {
                // The internal call updates only the previous object and does not recurse back
                // through SetFocus.
                currentInput.SetFocusInternal(false);
            }
            currentInput = this;
            // Delays UpdateInput by one frame, matching the skip in Update.
            ignoreFirstUpdate = true;

            OnFocusGained();
        }
        else {
            if (currentInput == this) {
                currentInput = null;
            }

            OnFocusLost();
        }
    }

    void SetFocusInternal(bool focused) {
        if (isFocused == focused) {
            return;
        }
        
        isFocused = focused;
        if (isFocused) {
            currentInput = this;
            ignoreFirstUpdate = true;
            
            OnFocusGained();
        }
        else {
            if (currentInput == this) {
                currentInput = null;
            }
            
            OnFocusLost();
        }
    }
    
    protected virtual void OnFocusGained() {
    }
    
    protected virtual void OnFocusLost() {
    }
    
    protected virtual void UpdateInput() {
    }
    
    /// <summary>
    /// Deactivates focus on all currently focused input objects.
    /// </summary>
    public static void DeactivateFocusOnAll() {
        foreach (var input in inputList) {
            input.SetFocusInternal(false);
        }
    }
    
    static void SortByTabIndex() {
        inputList.Sort(delegate(GUIInputObject x, GUIInputObject y) {
            // Objects without a tab stop sort after those with one; tab stops order by tabIndex,
            // lowest first. Two objects without a tab stop both return 1, so their relative order
            // is not fixed.
            return !x.tabStop ? 1 : (!y.tabStop ? -1 : x.tabIndex.CompareTo(y.tabIndex));
        });
    }

    /// <summary>
    /// Switches input object to the <see cref="GUIInputObject" /> with the next largest tab index. 
    /// Will not tab to a listener that is not enabled in the hierarchy, or has tabStop set to
    /// <see langword="false"/>. If the last listener is reached, will start back at the beginning.
    /// </summary>
	public static void TabToNextInputObject()
	{
	    if (currentInput == null) {
	        // With nothing focused, only the first list entry can be picked, and only when it has
	        // a tab stop; it is set current without being given focus.
	        if (inputList.Count > 0 && inputList[0].tabStop) {
	            currentInput = inputList[0];
	        }
	        return;
	    }
	    else {
            int currentIndex = inputList.IndexOf(currentInput);
	        // Focus is dropped before the bounds check, so an input no longer in the list still
	        // loses focus and nothing takes its place.
	        currentInput.SetFocusInternal(false);
	        
	        if (currentIndex == -1) {
	            return;
	        }
	        
	        // Wraps to the start after the last entry, e.g. index 4 of 5 goes to 0.
	        int next = (currentIndex + 1) % inputList.Count;
	        GUIInputObject newInput = inputList[next];
	        
            if(newInput != null) {
                if (newInput.tabStop) {
                    currentInput = newInput;
                    currentInput.SetFocusInternal(true);
                }     
                else if(next != 0 && inputList[0] != null && inputList[0].tabStop){
                    currentInput = inputList[0];
                    currentInput.SetFocusInternal(true);
                }
            }
    
            return;
	    }
	}
}
