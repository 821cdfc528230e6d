/*
 * Opens and closes a group of GUI elements as one screen. SetOpen flips isOpen, sends an Event to
 * every receiver through SendMessage, then runs either openEvents or closeEvents. Each ScreenEvent
 * shows or hides its window, nested screen and GUIObjects and toggles its GameObjects. On close,
 * deactivation of this object waits for the longest close animation unless
 * instantDeactivateOnClose is set or the object is already inactive in the hierarchy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A screen that contains a collection of GUIWindows, GUIObjects, other screens and GameObjects that will all be shown or hidden
/// together when the screen is opened or closed.
/// </summary>
public class GUIScreenNew : MonoBehaviour {

	public string eventMessage;
	public GameObject[] eventReceivers;

    public bool instantDeactivateOnClose = false;

    public ScreenEvent[] openEvents;
    public ScreenEvent[] closeEvents;

	public enum EventPhase {
		OpenedScreen, ClosedScreen
	}
	
	public class Event {
		public GUIScreenNew screen;
		public EventPhase phase;
		public Event(GUIScreenNew screen, EventPhase phase) {
			this.screen = screen;
			this.phase = phase;
		}
	}

	[System.Serializable]
	public class ScreenEvent {
		public GUIWindow window;
		public GUIScreenNew screen;
		public GUIObject[] guiObjects;
        public GameObject[] gameObjects;
        public bool notAnimated = false;
        public bool onlyOnConditional = false;
		public bool show = true;
		/// <summary>
		/// Longest animation among the window, the nested screen and the non-null guiObjects, or 0
		/// if none are set; plain gameObjects never count. Example: window 0.4 and objects 0.3 and
		/// 0.6 give 0.6.
		/// </summary>
		public float animationTime {
			get {
				float max = 0;
				if (window != null) {
					max = window.animationTime;
				}
				if (screen != null) {
					float t = screen.animationTime;
					if (t > max) {
						max = t;
					}
				}
				foreach (GUIObject obj in guiObjects) {
					if (obj != null && obj.animationTime > max) {
						max = obj.animationTime;
                    }
                }

                return max;
			}
		}
	}
	
	public bool isOpen { get; private set;}
	
	public bool isVisible {
		get {
			return gameObject.activeInHierarchy;
		}
	}
	
	public float animationTime {
		get {
			return GetAnimationTime();
		}
	}

    public bool conditionalValue { get; set; }
	
	/// <summary>
	/// Enabling a closed screen runs its open events forced and without animation.
	/// </summary>
	void OnEnable() {
		if (!isOpen) {
			SetOpen(true, false, true);
		}
	}

    /// <summary>
    /// activeSelf is false only when this object itself was deactivated; if just a parent went
    /// inactive, isOpen stays true so re-enabling does not replay the open events.
    /// </summary>
    void OnDisable() {
        if (!gameObject.activeSelf) {
            isOpen = false;
        }
        // Also cancels a pending DeactivateCoroutine.
        StopAllCoroutines();
    }

	/// <summary>
	/// Only closeEvents count, because this value only sets the deactivation delay on close.
	/// </summary>
	public float GetAnimationTime() {
		float max = 0;
        foreach (ScreenEvent e in closeEvents) {
			float time = e.animationTime;
			if (time > max) {
				max = time;
			}
		}
		return max;
	}
	
	public void SetOpen(bool open, bool showAnimations = true, bool forced = true) {
		// Asking for the current state does nothing, and no events are raised.
		if (open == isOpen) {
			return;
		}
		
		if (open) {
			isOpen = true;
			gameObject.SetActive(true);
			RaiseEvent(new Event(this, EventPhase.OpenedScreen));
			
			// Stops a deactivation still pending from an earlier close, so the reopened screen is
			// not switched off.
			StopAllCoroutines();
			TriggerEvents(openEvents, showAnimations, forced);
		}
		else {
			isOpen = false;
			RaiseEvent(new Event(this, EventPhase.ClosedScreen));
			
			float time = animationTime;
			TriggerEvents(closeEvents, showAnimations, forced);

            // Coroutines cannot run on an inactive object, so in that case the screen is
            // deactivated at once.
            if(!instantDeactivateOnClose && gameObject.activeInHierarchy) {
                StartCoroutine(DeactivateCoroutine(time));
            } else {
                gameObject.SetActive(false); 
            }
		}
	}
	
	void TriggerEvents(ScreenEvent[] events, bool showAnimations, bool forced) {
		foreach (ScreenEvent e in events) {
            // Events marked onlyOnConditional are skipped unless conditionalValue is true.
            if (e.onlyOnConditional && !conditionalValue) {
                continue;
            }
			// Animation needs both the caller's flag and the event's own setting: showAnimations
			// true with notAnimated true gives no animation.
			bool anim = showAnimations && !e.notAnimated;

            if (e.window != null) {
                if (e.show) {
                    e.window.Show(anim, forced);
                }
                else {
                    e.window.Hide(anim);
                }
            }
            
            if (e.screen != null) {
                e.screen.SetOpen(e.show, anim, forced);
            }
            
            foreach (GUIObject obj in e.guiObjects) {
                if (obj != null) {
                    if (e.show) {
                        obj.Show(anim, forced);
                    }
                    else {
                        obj.Hide(anim);
                    }
                }
            }

            foreach (GameObject obj in e.gameObjects) {
                if (obj != null) {
                    if (e.show) {
                        obj.SetActive(true);
                    }
                    else {
                        obj.SetActive(false);
                    }
                }
            }
		}
	}

    IEnumerator DeactivateCoroutine(float waitTime) {
        yield return new WaitForSeconds(waitTime);
        gameObject.SetActive(false);
    }

	void RaiseEvent(Event ev) {
		foreach (GameObject go in eventReceivers) {
			go.SendMessage(eventMessage, ev, SendMessageOptions.RequireReceiver);
		}
	}
}
