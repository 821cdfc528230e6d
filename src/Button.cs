/*
 * Turns touch and focus input into click events for a GUI button. It keeps one of up to three
 * child objects active to show the button's state, and on click it plays scale effects, a sound
 * and an analytics event. OnPressed receives touch begin and end, sets mDown and calls
 * StateChanged before any OnClick. SimulateClick, NFCAction and focus reach OnClick with a null
 * touch. mEnabled gates both input and clicks. When actionNFCEnabled is set, Enable, Disable,
 * OnShown and OnHidden add or remove this game object as a listener on the managers'
 * actionButtonNFC.
 */
using UnityEngine;
using System;
using Analytics;

[AddComponentMenu("Ralvonex GUI/Button")]
public class Button : GUIInputObject
{
	/// <summary>
	/// Shared event id given to AnalyticsAPI.SendEvent; each button's own analyticEventName travels
	/// inside the event data instead.
	/// </summary>
	static string AnalyticsEventId = "Button";

	/// <summary>
	/// Payload handed to RaiseEvent on each click; touch is null when the click came from
	/// SimulateClick, NFCAction or pressOnFocus.
	/// </summary>
	public struct Event
	{
		public Button button;
		public string data;
		public TouchEvent touch;
		
		public Event(Button b, string d, TouchEvent touchEvent) { button = b; data = d; touch = touchEvent; }
	}
	
	public enum ButtonEffect
	{
		None, 
		Bounce,
		Shake
	}
	
	public enum ButtonHoverEffect
	{
		None,
		ScaleDownAndUp,
		ScaleUpAndDown
	}

	public ButtonEffect clickEffect;
	public ButtonHoverEffect touchEffect;
	/// <summary>
	/// Fraction of awakeScale used by the hover effect: 0.2 gives 0.8 times the size for
	/// ScaleDownAndUp and 1.2 times for ScaleUpAndDown.
	/// </summary>
	public float effectScale = 0.2f;

	/// <summary>
	/// When set, stateNormal may be left null; Awake skips its check and StateChanged never touches
	/// it.
	/// </summary>
	public bool noNormalState;
	public GameObject stateNormal;
	public GameObject stateOn;
	public GameObject stateInactive;

	public AudioClip clickSound;

	public string analyticEventName = string.Empty;

	public string buttonData = string.Empty;

	public float volume = 1;
	
	public bool pressOnFocus = false;

	/// <summary>
	/// True means a click fires only on a touch end flagged Tap; false means OnClick runs on every
	/// OnPressed event while enabled.
	/// </summary>
	public bool onlyRegisterTap = true;
	
	public bool actionNFCEnabled = false;
	public Toys.ToyType actionNFC = (Toys.ToyType)27;
	public bool extendedAction = false;
	
	bool mDown;
	bool mEnabled = true;

	public bool pressed { get { return mDown; } }
	
	/// <summary>
	/// Goes through Enable or Disable only when the value changes, so listener registration stays
	/// in step with the flag.
	/// </summary>
	public bool enabled {
		get { return mEnabled; }
		set {
			if (value != mEnabled) {
				if (value) Enable();
				else Disable();
			}
		}
	}
	
	// GUIInputObject
	
	protected void Awake () {
		base.Awake ();

		if (!noNormalState && stateNormal == null) {
			throw new System.Exception ("No object to represent button's normal (enabled/unpressed) state");
		}

		// Applies the starting state so that only the matching state object is active.
		StateChanged ();
	}
	
	protected override void OnPressed (TouchEvent ev) {
		if (mEnabled) {
			if (ev.beginTouch) {
				mDown = true;

				StateChanged ();

				PerformHoverEffect(touchEffect, true);
			} else if (ev.endTouch) {
				mDown = false;
				StateChanged ();
				// On a tap, OnClick resets the scale through its effect; on any other release the
				// hover scale is reversed here.
				if(onlyRegisterTap && ev.flag == TouchFlag.Tap)
					OnClick(ev);
				if (ev.flag != TouchFlag.Tap)
				{
					PerformHoverEffect(touchEffect, false);
				}
			}
			// This runs for begin, end and every other touch event, so one touch can raise several
			// clicks when onlyRegisterTap is off.
			if(!onlyRegisterTap){
				OnClick(ev);
			}
		}
	}
	
	/// <summary>
	/// Focus is shown as pressed; with pressOnFocus, gaining focus also clicks.
	/// </summary>
	protected override void OnFocusGained () {
		mDown = true;
		StateChanged ();
		
		if (pressOnFocus)
			OnClick(null);
	}
	
	protected override void OnFocusLost () {
		mDown = false;
		StateChanged ();
	}

	// button specific
	protected override void OnHidden() {
		base.OnHidden ();
		// Listener registration follows visibility, so a hidden button does not react to toy
		// actions.
		if (actionNFCEnabled) {
			GlobalFarmManagers managers = GlobalFarmManagers.instance;
			ActionButtonNFC actionButton = managers.actionButtonNFC;
			if (actionButton != null) {
				actionButton.RemoveListener(gameObject);
			}
		}
	}

	protected override void OnShown() {
		base.OnShown ();
		if (actionNFCEnabled) {
			GlobalFarmManagers managers = GlobalFarmManagers.instance;
			ActionButtonNFC actionButton = managers.actionButtonNFC;
			if (actionButton != null) {
				actionButton.AddListener(gameObject, extendedAction);
			}
		}
	}

	
	/// <summary>
	/// Does nothing when already enabled, so this path cannot add the listener twice.
	/// </summary>
	public void Enable () {
		if (!mEnabled) {
			if (actionNFCEnabled) {
				GlobalFarmManagers managers = GlobalFarmManagers.instance;
				ActionButtonNFC actionButton = managers.actionButtonNFC;
				if (actionButton != null) {					
					actionButton.AddListener(gameObject, extendedAction);
				}
			}
			mEnabled = true;
			StateChanged ();
		}
	}

	/// <summary>
	/// Registers regardless of actionNFCEnabled or mEnabled.
	/// </summary>
	public void RegisterActionButton() {
		GlobalFarmManagers managers = GlobalFarmManagers.instance;
		ActionButtonNFC actionButton = managers.actionButtonNFC;
		if (actionButton != null) {
			actionButton.AddListener(gameObject, extendedAction);
		}
	}
	
	public void UnregisterActionButton() {
		GlobalFarmManagers managers = GlobalFarmManagers.instance;
		// GlobalFarmManagers.instance is checked for null here before its actionButtonNFC is read.
		if(managers != null) {
			ActionButtonNFC actionButton = managers.actionButtonNFC;
			if (actionButton != null) {
				actionButton.RemoveListener(gameObject);
			}
		}
	}

	public void Disable () {
		if (mEnabled) {
			if (actionNFCEnabled) {
				GlobalFarmManagers managers = GlobalFarmManagers.instance;
				ActionButtonNFC actionButton = managers.actionButtonNFC;
				if (actionButton != null) {					
					actionButton.RemoveListener(gameObject);
				}
			}
			mEnabled = false;
			StateChanged ();
		}
	}

	/// <summary>
	/// Clicks only when the received toy type equals actionNFC; OnClick still drops the click while
	/// disabled.
	/// </summary>
	void NFCAction(Toys.ToyType type)
	{
		if (actionNFCEnabled && type == actionNFC) {
			SimulateClick();
		}
	}
	
	protected override void UpdateInput () {
	}
	
	public void SimulateClick () {
		OnClick(null);
	}
	
	void OnClick(TouchEvent touchEvent) {
		if (mEnabled) {
			// With clickEffect None, PerformEffect returns false and the hover scale is reversed
			// to awakeScale instead.
			if (!PerformEffect (clickEffect)) {
				PerformHoverEffect(touchEffect, false);
			}

			if (clickSound != null)
				AudioSource.PlayClipAtPoint(clickSound, Vector3.zero, volume);

			RaiseEvent (new Event(this, buttonData, touchEvent), true);

			// No analytics are sent when analyticEventName is null or empty.
			if (!string.IsNullOrEmpty(analyticEventName))
			{
				AnalyticsEventData data = AnalyticsAPI.GetEvent();
				data.Add ("action", "click");
				data.Add ("event", analyticEventName);
				AnalyticsAPI.SendEvent(AnalyticsEventId, data);
			}
		}
	}
	
	/// <summary>
	/// Hides every state object and then shows one. Enabled and pressed with stateOn set shows
	/// stateOn; pressed without stateOn shows stateNormal; disabled with stateInactive shows
	/// stateInactive; disabled without stateInactive is drawn as if enabled.
	/// </summary>
	void StateChanged () {
		if (!noNormalState)
			stateNormal.SetActive (false);
		if (stateOn != null)
			stateOn.SetActive (false);

		if (stateInactive != null)
			stateInactive.SetActive (false);

		if (mEnabled || stateInactive == null) {
			// Toggle button state based on whether the button is enabled and/or pressed
			if (mDown && stateOn != null) {
				stateOn.SetActive (true);
			} else if (!noNormalState) {
				stateNormal.SetActive (true);
			}
		} else {
			// Toggle button state based on whether the button is enabled and/or pressed
			if (!noNormalState)
				stateNormal.SetActive (false);
			if (stateOn != null)
				stateOn.SetActive (false);

			stateInactive.SetActive (true);
		}
	}

	/// <summary>
	/// Starts the bump or shake only when it is not already playing, then queues a return to
	/// awakeScale; returns false for None.
	/// </summary>
	bool PerformEffect (ButtonEffect effect) {
		switch (effect) {
		case ButtonEffect.Bounce:
			if (!guiAnimation.IsPlaying (GUIAnimation.AnimationTypes.BumpScaling)) {
				guiAnimation.PlayBump (0.1f, animationTime);
			}
			guiAnimation.QueueScale (awakeScale, 0.1f);
			
			return true;
		case ButtonEffect.Shake:
			if (!guiAnimation.IsPlaying(GUIAnimation.AnimationTypes.ShakeTranslation)) {
				guiAnimation.PlayShake (4, animationTime);
			}
			guiAnimation.QueueScale (awakeScale, 0.1f);
			
			return true;
		default:
			return false;
		}
	}

	/// <summary>
	/// Hover true scales to the shrunk or grown size, hover false back to awakeScale; returns
	/// whether an effect applied.
	/// </summary>
	bool PerformHoverEffect (ButtonHoverEffect effect, bool hover) {
		switch (effect) {
		case ButtonHoverEffect.ScaleDownAndUp:
			if (hover) {
				guiAnimation.PlayScaleKeepCollision (awakeScale * (1f - effectScale), 0.1f);
			} else {
				guiAnimation.PlayScaleKeepCollision (awakeScale, 0.1f);
			}
			
			return true;
		case ButtonHoverEffect.ScaleUpAndDown:
			if (hover) {
				guiAnimation.PlayScaleKeepCollision (awakeScale * (1f + effectScale), 0.1f);
			} else {
				guiAnimation.PlayScaleKeepCollision (awakeScale, 0.1f);
			}
			
			return true;
		default:
			return false;
		}
	}
}
