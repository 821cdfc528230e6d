/*
 * Shows a parent gate that asks for a two-finger swipe in one of four directions before it runs a
 * caller's callback. DisplayParentPrompt sets the challenge and its localized text and shows the
 * window. It shows an internet warning instead when the purchase instance exists but is not
 * initialized. While the prompt is active, LateUpdate runs the matching Evaluate method each
 * frame, and that method calls OnSuccess once the swipe is long and straight enough. After three
 * seconds a short tap hides the window without the callback, and the flag buttons switch the
 * language and refresh the text.
 */
using System;
using UnityEngine;

public class ParentLockWindow : GUIWindow {
	
	#region Public 
	/// <summary>
	/// Invoked with no arguments once the swipe is completed.
	/// </summary>
	public delegate void SuccessfulCallback();

	public enum ParentPromptChallenge {
		TWO_FINGERS_LEFT,
		TWO_FINGERS_RIGHT,
		TWO_FINGERS_UP,
		TWO_FINGERS_DOWN
	};
	#endregion

	#region Public Exposed 

	public InternetWarningWindow internetWarningWindow; 

	public RallanorTextMesh challengeText;
	
	#endregion
	
	#region Variables 

	protected ParentPromptChallenge challenge = ParentPromptChallenge.TWO_FINGERS_UP;

	protected SuccessfulCallback callback;

	protected bool promptActive;

	/// <summary>
	/// Pointer position when the current two-finger gesture started; travel is measured from here.
	/// </summary>
	protected Vector3 startInput = Vector3.zero;

	protected Vector3 totalInputMovement = Vector3.zero;

	protected bool recordingInput;

	/// <summary>
	/// Seconds since the prompt was last displayed; taps are ignored until this passes 3.
	/// </summary>
	protected float openTime;

	protected bool waitForReset; // Whether the lock has failed and needs to wait for a reset to begin evaluating again 

	/// <summary>
	/// Minimum travel in screen pixels along the challenge direction needed for success.
	/// </summary>
	public float minimumDistance = 20.0f;

    /// <summary>
    /// Largest drift allowed across the challenge direction; reaching it cancels the gesture until
    /// the touch count changes.
    /// </summary>
    public float maximumFaultyDistance = 30.0f;

	protected float tapTime; // If the user taps for a short amount of time, the lock disappears

	protected bool tapActive; // If a tap has been started

    protected Button[] flagButtons;

	#endregion	

	#region Functions

	/// <summary>
	/// Enum.GetValues lists all four challenges, and the int overload of Random.Range excludes its
	/// upper bound, so each challenge is picked with equal chance.
	/// </summary>
	public static ParentPromptChallenge RandomChallenge() {
		ParentPromptChallenge[] enumValues = Enum.GetValues(typeof(ParentPromptChallenge)) as ParentPromptChallenge[];
		
		return enumValues[UnityEngine.Random.Range(0, enumValues.Length)];
	}
	
	protected void Awake() {
		base.Awake();	

		// Mirrors the window's shown state at load, so a window that starts shown also evaluates
		// input.
		promptActive = isShown;

        // Collects every Button under the window; UpdateFlagState compares each one's buttonData
        // with the current language.
        flagButtons = GetComponentsInChildren<Button>();
		UpdateFlagState();
	}

    /// <summary>
    /// True when no purchase instance exists or the instance reports itself initialized; the prompt
    /// opens only then.
    /// </summary>
    private bool CheckUnibiller()
    {
        RalvonexIAP iap = RalvonexIAP.instance;
        return iap == null || iap.Initialized(); 
    }

	public void DisplayParentPrompt(ParentPromptChallenge challenge, SuccessfulCallback onSuccessful) {
        if (!CheckUnibiller())
        {
            internetWarningWindow.DisplayInternetWarning();
            return;
        }

		this.challenge = challenge;
		
		this.callback = onSuccessful;

		// Clearing the start point, the travel and the recording flag makes the new prompt begin a
		// fresh gesture.
		startInput = Vector3.zero;

		totalInputMovement = Vector3.zero;

		recordingInput = false;

		// Each challenge maps to its own localization key. LanguageButtonPressed repeats this
		// mapping, so both must change together.
		switch (challenge) {
		case ParentPromptChallenge.TWO_FINGERS_DOWN:
			this.challengeText.text = Localization.LT("PARENT_LOCK_CHALLENGE_03", true);
			break;
		case ParentPromptChallenge.TWO_FINGERS_LEFT:
			this.challengeText.text = Localization.LT("PARENT_LOCK_CHALLENGE_01", true);
			break;
		case ParentPromptChallenge.TWO_FINGERS_RIGHT:
			this.challengeText.text = Localization.LT("PARENT_LOCK_CHALLENGE_02", true);
			break;
		case ParentPromptChallenge.TWO_FINGERS_UP:
			this.challengeText.text = Localization.LT("PARENT_LOCK_CHALLENGE_04", true);
			break;
		}

		this.challengeText.RegenerateMesh();

		// Restarts the three-second wait before a tap can dismiss the prompt.
		openTime = 0;

		promptActive = true;
		
		Show(true, false);
	}

	void LateUpdate() {
		// Counts up every frame, active or not; DisplayParentPrompt resets it.
		openTime += Time.deltaTime;

		if (promptActive) {
			switch (challenge) {
			case ParentPromptChallenge.TWO_FINGERS_DOWN:
				EvaluateTwoFingersDown();
				break;
			case ParentPromptChallenge.TWO_FINGERS_LEFT:
				EvaluateTwoFingersLeft();
				break;
			case ParentPromptChallenge.TWO_FINGERS_RIGHT:
				EvaluateTwoFingersRight();
				break;
			case ParentPromptChallenge.TWO_FINGERS_UP:
				EvaluateTwoFingersUp();
				break;
			}

			// A press released within 0.2 seconds hides the window without invoking the callback.
			// For example, a tap held 0.1 seconds dismisses the window, while one held 0.5 seconds
			// only resets the timer.
			if (openTime > 3) {
				if (Input.GetMouseButtonDown(0)) {
					tapActive = true;
				}

				if (tapActive) {
					tapTime += Time.deltaTime;
				}

				if (Input.GetMouseButtonUp(0) && tapActive) {
					tapActive = false;

					if (tapTime < 0.2) {
						promptActive = false;

                        base.Hide(true);
					}

					tapTime = 0;
				}
			}
		}
	}

	/// <summary>
	/// Deactivates the prompt before the callback so that LateUpdate stops evaluating, then hides
	/// the window.
	/// </summary>
	void OnSuccess() {
		promptActive = false;
		
		if (callback != null) {
			callback();
		}
		
		base.Hide(true);
	}

    /// <summary>
    /// Each of the four challenges needs exactly two touches, so one, three or more touches do not
    /// record.
    /// </summary>
    bool Recording()
    {
        int requiredFingers = 1;

        switch (challenge)
        {
            case ParentPromptChallenge.TWO_FINGERS_DOWN:
                requiredFingers = 2;
                break;
            case ParentPromptChallenge.TWO_FINGERS_LEFT:
                requiredFingers = 2;
                break;
            case ParentPromptChallenge.TWO_FINGERS_RIGHT:
                requiredFingers = 2;
                break;
            case ParentPromptChallenge.TWO_FINGERS_UP:
                requiredFingers = 2;
                break;
        }

        int touches = Input.touchCount;
        bool condition = touches == requiredFingers;
        return condition;
      }

    bool EvaluateThreeFingersLeft() {
        bool recording = Recording();
		
		if (waitForReset && (!recording)) {
			waitForReset = false;
		}
		
		if (recording && (!recordingInput) && (!waitForReset)) {
			recordingInput = true;

			startInput = Input.mousePosition;
		}
		
		if (recording) {
			totalInputMovement = Input.mousePosition - startInput;

            float moveX = totalInputMovement.x;
            float moveY = totalInputMovement.y;

			bool movementLeft = moveX < -minimumDistance;

			bool movementAcceptable = Mathf.Abs(moveY) < maximumFaultyDistance;

			if (!movementAcceptable) {
				waitForReset = true;
			
				startInput = Vector3.zero;
			
				totalInputMovement = Vector3.zero;
			
				recordingInput = false;

				return false;
			}
			
			bool locked = movementLeft && movementAcceptable  && !waitForReset;

			if (locked) {
				OnSuccess();
				return true;
			}

		}
		
		if (recordingInput && (!recording)) {
			startInput = Vector3.zero;
			
			recordingInput = false;
		}

        return recording;
	}

    /// <summary>
    /// Checks for a downward swipe by measuring travel from the pointer position at the start of
    /// the gesture while two touches are down. Example with the defaults 20 and 30: starting at
    /// (100, 200) and moving to (110, 175) gives moveY -25 and moveX 10, which succeeds. Moving to
    /// (135, 175) instead gives moveX 35, so the gesture is dropped and waitForReset blocks a new
    /// one until the touch count stops being two. Returns true on success, otherwise whether two
    /// touches are down.
    /// </summary>
    bool EvaluateTwoFingersDown()
    {
		bool recording = Recording();
		
		// A failed state clears once the touch count is no longer two, so the next gesture can
		// start.
		if (waitForReset && (!recording)) {
			waitForReset = false;
		}
		
		// The start point is captured only on the first recording frame of a gesture.
		if (recording && (!recordingInput) && (!waitForReset)) {
			recordingInput = true;

			startInput = Input.mousePosition;
		}
		
		if (recording) {
			totalInputMovement = Input.mousePosition - startInput;

            float moveX = totalInputMovement.x;
            float moveY = totalInputMovement.y;

            bool movementDown = moveY < -minimumDistance;

            bool movementAcceptable = Mathf.Abs(moveX) < maximumFaultyDistance;
			if (!movementAcceptable) {
				waitForReset = true;
			
				startInput = Vector3.zero;
			
				totalInputMovement = Vector3.zero;
			
				recordingInput = false;

				return false;
			}
			
			bool locked = movementDown && movementAcceptable  && !waitForReset;

			if (locked) {
				OnSuccess();
				return true;
			}

		}
		
		// When the touches end without success, the start point is cleared so the next gesture
		// captures a new one.
		if (recordingInput && (!recording)) {
			startInput = Vector3.zero;
			
			recordingInput = false;
		}

        return recording;
	}
	
	/// <summary>
	/// Same flow as the downward check, but success needs moveX below -minimumDistance and vertical
	/// drift limits the gesture.
	/// </summary>
	bool EvaluateTwoFingersLeft() {
        bool recording = Recording();

        if (waitForReset && (!recording))
        {
            waitForReset = false;
        }

        if (recording && (!recordingInput) && (!waitForReset))
        {
            recordingInput = true;

            startInput = Input.mousePosition;
        }

        if (recording)
        {
            totalInputMovement = Input.mousePosition - startInput;

            float moveX = totalInputMovement.x;
            float moveY = totalInputMovement.y;

            bool movementLeft = moveX < -minimumDistance;

            bool movementAcceptable = Mathf.Abs(moveY) < maximumFaultyDistance;

            if (!movementAcceptable)
            {
                waitForReset = true;

                startInput = Vector3.zero;

                totalInputMovement = Vector3.zero;

                recordingInput = false;

                return false;
            }

            bool locked = movementLeft && movementAcceptable && !waitForReset;

            if (locked)
            {
                OnSuccess();
                return true;
            }

        }

        if (recordingInput && (!recording))
        {
            startInput = Vector3.zero;

            recordingInput = false;
        }

        return recording;
	}
	
	/// <summary>
	/// Mirror of the left check: success needs moveX above minimumDistance.
	/// </summary>
	bool EvaluateTwoFingersRight() {
        bool recording = Recording();

        if (waitForReset && (!recording))
        {
            waitForReset = false;
        }

        if (recording && (!recordingInput) && (!waitForReset))
        {
            recordingInput = true;

            startInput = Input.mousePosition;
        }

        if (recording)
        {
            totalInputMovement = Input.mousePosition - startInput;

            float moveX = totalInputMovement.x;
            float moveY = totalInputMovement.y;

            bool movementRight = moveX > minimumDistance;

            bool movementAcceptable = Mathf.Abs(moveY) < maximumFaultyDistance;

            if (!movementAcceptable)
            {
                waitForReset = true;

                startInput = Vector3.zero;

                totalInputMovement = Vector3.zero;

                recordingInput = false;

                return false;
            }

            bool locked = movementRight && movementAcceptable && !waitForReset;

            if (locked)
            {
                OnSuccess();
                return true;
            }

        }

        if (recordingInput && (!recording))
        {
            startInput = Vector3.zero;

            recordingInput = false;
        }

        return recording;
	}
	
	/// <summary>
	/// Vertical opposite of the downward check: success needs moveY above minimumDistance while
	/// horizontal drift stays under maximumFaultyDistance.
	/// </summary>
	bool EvaluateTwoFingersUp() {
        bool recording = Recording();

        if (waitForReset && (!recording))
        {
            waitForReset = false;
        }

        if (recording && (!recordingInput) && (!waitForReset))
        {
            recordingInput = true;

            startInput = Input.mousePosition;
        }

        if (recording)
        {
            totalInputMovement = Input.mousePosition - startInput;

            float moveX = totalInputMovement.x;
            float moveY = totalInputMovement.y;

            bool movementUp = moveY > minimumDistance;

            bool movementAcceptable = Mathf.Abs(moveX) < maximumFaultyDistance;

            if (!movementAcceptable)
            {
                waitForReset = true;

                startInput = Vector3.zero;

                totalInputMovement = Vector3.zero;

                recordingInput = false;

                return false;
            }

            bool locked = movementUp && movementAcceptable && !waitForReset;

            if (locked)
            {
                OnSuccess();
                return true;
            }

        }

        if (recordingInput && (!recording))
        {
            startInput = Vector3.zero;

            recordingInput = false;
        }

        return recording;
	}

    /// <summary>
    /// Sets the language from the button event's data and rebuilds the challenge text with the same
    /// key mapping as DisplayParentPrompt.
    /// </summary>
    void LanguageButtonPressed(Button.Event ev)
    {
        LocalizationHelper.SetLanguage(ev.data);

        switch (challenge)
        {
            case ParentPromptChallenge.TWO_FINGERS_DOWN:
                this.challengeText.text = Localization.LT("PARENT_LOCK_CHALLENGE_03", true);
                break;
            case ParentPromptChallenge.TWO_FINGERS_LEFT:
                this.challengeText.text = Localization.LT("PARENT_LOCK_CHALLENGE_01", true);
                break;
            case ParentPromptChallenge.TWO_FINGERS_RIGHT:
                this.challengeText.text = Localization.LT("PARENT_LOCK_CHALLENGE_02", true);
                break;
            case ParentPromptChallenge.TWO_FINGERS_UP:
                this.challengeText.text = Localization.LT("PARENT_LOCK_CHALLENGE_04", true);
                break;
            default:
                break;
        }

        this.challengeText.RegenerateMesh();
        // Clears the tap tracking that LateUpdate uses, so a tap in progress starts over instead
        // of counting toward dismissal.
        tapActive = false;
        tapTime = 0;

        UpdateFlagState();
    }

    /// <summary>
    /// Compares each button's buttonData with the current language, ignoring case. The matching
    /// button's children are shown and every other button's children are hidden.
    /// </summary>
    void UpdateFlagState()
    {
        string currentLang = LocalizationHelper.CurrentLanguage;
        for (int i = 0; i < flagButtons.Length; i++)
        {
            if(flagButtons[i].buttonData.ToLower() == currentLang.ToLower())
            {
                for (int j = 0; j < flagButtons[i].transform.childCount; j++)
                {
                    var child = flagButtons[i].transform.GetChild(j);
                    child.gameObject.SetActive(true);
                }
            }
            else
            {
                for (int j = 0; j < flagButtons[i].transform.childCount; j++)
                {
                    var child = flagButtons[i].transform.GetChild(j);
                    child.gameObject.SetActive(false);
                }
            }
        }
    }
	#endregion
}
