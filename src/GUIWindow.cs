using UnityEngine;

/// <summary>
/// GUIWindows are conceptual windows that can be fully animated. They can receive Touch events and perform different animations.
/// </summary>
public class GUIWindow : GUIObject {
    public AudioClip openingSound;
    public AudioClip closingSound;
    
	/// <summary>
	/// When true a tap on the window closes it.
	/// </summary>
	public bool closeOnTouch = false;
	
	[SerializeField]
	private bool stackableWindow = true;
	//! Closes the top most window on the stack when back is pressed. If this is false, then the background stuff will handle closing it.
	[SerializeField]
	private bool backCloseWindow = true;
    
    public enum EventPhase {
        OpenedWindow, ClosedWindow
    }

    public class Event {
        public GUIWindow window;
        public EventPhase phase;
        public Event(GUIWindow window, EventPhase phase) {
            this.window = window;
            this.phase = phase;
        }
    }
    
    class GUIWindowStack {
	    public GUIWindowStack previous;
	    public GUIWindow window;
	}

    /// <summary>
    /// A linked stack of windows, newest at the top; windows are added when fully shown and removed
    /// when hidden.
    /// </summary>
    static GUIWindowStack OpenWindowsStackTop = null;

	public static void CloseAllWindows() {
        // Pops the top entry only if hiding its window did not already remove it, so the loop always
        // ends with an empty stack.
        while (OpenWindowsStackTop != null) {
            var currentWindow = OpenWindowsStackTop;
            if (OpenWindowsStackTop.window != null) {
                OpenWindowsStackTop.window.Hide();
            }
            if (ReferenceEquals(OpenWindowsStackTop, currentWindow)) {
                OpenWindowsStackTop = OpenWindowsStackTop.previous;
            }
        }
    }

	public static void CloseTopWindow() {
        if (OpenWindowsStackTop != null) {
        	var currentWindow = OpenWindowsStackTop;
	        if (OpenWindowsStackTop.window != null) {
				OpenWindowsStackTop.window.Hide();
			}
	        // Not all windows automatically call RemoveWindowFromStack (when they are hidden),
	        // so to ensure we do not enter and endless loop here, we need to check that currentWindow  is not on the stack anymore.
	        if (ReferenceEquals(OpenWindowsStackTop, currentWindow))
	        {
		        OpenWindowsStackTop = OpenWindowsStackTop.previous;
	        }
        }
    }

	public bool isOpen {
		get {
			// A window that is still hiding already counts as closed.
			return gameObject.activeSelf && !isHiding;
		}
	}
	
	public bool isVisible {
		get {
			return gameObject.activeInHierarchy;
		}
	}
	
	void OnTouch(TouchEvent ev) {
		if (isHiding || isShowing){
			return;
		}

		if (ev.tap && closeOnTouch) {
			SetOpen(false);
		}
	}

	public void SetOpen(bool open, bool showAnimations = true) {
		if (open == isOpen) {
			return;
		}
		
		if (open) {
            if (openingSound != null) {
                GlobalCustomSound.Play2DClip(openingSound, Vector3.zero, 1f, "global");
            }

			// Forced, so the show runs even when the object already counts as shown.
			Show(showAnimations, true);  
		}
		else {
			if (closingSound != null)
			{
				GlobalCustomSound.Play2DClip(closingSound, Vector3.zero, 1f, "global");
			}
            
			Hide(showAnimations);			
		}
	}



    /// <summary>
    /// Pushes without checking for duplicates; a window shown twice gets two entries.
    /// </summary>
    public static void AddWindowToStack(GUIWindow window)
    {
        OpenWindowsStackTop = new GUIWindowStack()
        {
            window = window,
            previous = OpenWindowsStackTop
        };
    }

    public static bool TopWindowClosedByBack()
    {
	    var returnValue = false;
	    if (OpenWindowsStackTop != null && OpenWindowsStackTop.window != null)
	    {
		    // Returns whether the back button should close the top window; false on an empty stack
		    // or a destroyed window.
		    returnValue = OpenWindowsStackTop.window.backCloseWindow;
	    }

	    return returnValue;
    }


	public static bool IsWindowTop(GUIWindow window)
    {
        if( OpenWindowsStackTop != null)
        {
            return window == OpenWindowsStackTop.window;
        }
        return false;
    }


    public static void RemoveWindowFromStack( GUIWindow window )
    {
        GUIWindowStack lastStackFrame = null;
        
        // Removes only the topmost entry for the window; other entries for it stay.
        for( GUIWindowStack stackFrame = OpenWindowsStackTop; stackFrame != null; stackFrame = stackFrame.previous )
        {
            if( stackFrame.window == window )
            {
               //link us out
               if( lastStackFrame != null )
               {
                   lastStackFrame.previous = stackFrame.previous;
               }else
               {
                   OpenWindowsStackTop = stackFrame.previous;   
               }
               break;
            }
            lastStackFrame = stackFrame;
        }
    }
    
    public static int OpenWindowCount()
    {
		var number = 0;
    	for( GUIWindowStack stackFrame = OpenWindowsStackTop; stackFrame != null; stackFrame = stackFrame.previous )
        {
            // Destroyed or closing windows on the stack are not counted.
            if( stackFrame.window != null && stackFrame.window.isOpen)
            	number+=1;
        }
    	
		return number;
    }

    protected override void OnShown()
    {
        if(stackableWindow)
        {
            // Pushed only after the show has finished, so a window still animating in is not yet
            // the top window.
            AddWindowToStack(this);
        }

        RaiseEvent(new Event(this, EventPhase.OpenedWindow), false);
    }

    protected override void OnHidden()
    {
        RaiseEvent(new Event(this, EventPhase.ClosedWindow), false);

        if(stackableWindow)
        {
            RemoveWindowFromStack(this);
        }
    }
}
