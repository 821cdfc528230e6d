/*
 * A button with normal, on and inactive visuals. It flips on each tap, or, when groupName is set,
 * acts as a radio button within a static group keyed by that name. OnEnable joins the group and
 * OnDisable leaves it, and group.current tracks the toggled member so GetToggleValue can return
 * its groupValue. A tap turns a grouped button on, clears the others and raises an Event carrying
 * groupValue.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ToggleButton : GUIInputObject
{
	private class ToggleGroup
	{
		public string name;

		public List<ToggleButton> buttons;

		public ToggleButton current;

		public ToggleGroup(string name)
		{
			this.name = name;
			buttons = new List<ToggleButton>();
			current = null;
		}
	}

	public struct Event
	{
		public ToggleButton button;

		public string value;

		public Event(ToggleButton b, string val)
		{
			button = b;
			value = val;
		}
	}

	/// <summary>
	/// Static, so groups are shared by every button with the same name and stay in the dictionary
	/// after their members leave.
	/// </summary>
	private static Dictionary<string, ToggleGroup> toggleGroups = new Dictionary<string, ToggleGroup>();

	public bool noNormalState;

	public GameObject stateNormal;

	public GameObject stateOn;

	public GameObject stateInactive;

	public string groupName = string.Empty;

	public string groupValue = string.Empty;

	private bool isToggled;

	private ToggleGroup group;

	private bool isEnabled = true;

	public bool toggled
	{
		get
		{
			return isToggled;
		}
		set
		{
			isToggled = value;
			// Turning on claims group.current but does not clear the other buttons; OnClick does
			// that.
			if (isToggled && group != null)
			{
				group.current = this;
			}
			StateChanged();
		}
	}

	public bool enabled
	{
		get
		{
			return isEnabled;
		}
		set
		{
			// The XOR acts only when the new value differs from the current one.
			if (value ^ isEnabled)
			{
				if (value)
				{
					Enable();
				}
				else
				{
					Disable();
				}
			}
		}
	}

	protected new void OnEnable()
	{
		base.OnEnable();
		// The group is looked up again from groupName on every enable.
		group = null;
		if (!string.IsNullOrEmpty(groupName))
		{
			if (!toggleGroups.TryGetValue(groupName, out group))
			{
				group = new ToggleGroup(groupName);
				toggleGroups[groupName] = group;
			}
			group.buttons.Add(this);
			if (toggled)
			{
				group.current = this;
			}
		}
		StateChanged();
	}

	protected new void OnDisable()
	{
		base.OnDisable();
		if (group != null)
		{
			group.buttons.Remove(this);
			if (group.current == this)
			{
				group.current = null;
			}
		}
	}

	public void Enable()
	{
		isEnabled = true;
		StateChanged();
	}

	public void Disable()
	{
		isEnabled = false;
		StateChanged();
	}

	public void ToggleOn()
	{
		// Does nothing when already on, so a second tap on a grouped button neither turns it off
		// nor raises an event.
		if (!isToggled)
		{
			toggled = true;
			OnClick();
		}
	}

	public void Toggle()
	{
		toggled = !toggled;
		OnClick();
	}

	public static string GetToggleValue(string groupName)
	{
		ToggleGroup value;
		if (toggleGroups.TryGetValue(groupName, out value) && value.current != null)
		{
			return value.current.groupValue;
		}
		// Null when the group is unknown or has no current member.
		return null;
	}

	protected override void UpdateInput()
	{
	}

	protected override void OnPressed(TouchEvent ev)
	{
		// Acts on the tap only, as CheckBox and TextBox do; the BeginTouch before it is ignored.
		if (!isEnabled || ev.flag != TouchFlag.Tap)
		{
			return;
		}
		if (group != null)
		{
			ToggleOn();
		}
		else
		{
			Toggle();
		}
	}

	private void OnClick()
	{
		StateChanged();
		if (group != null)
		{
			// Turning the other buttons off refreshes their visuals; group.current is unaffected,
			// because only setting true writes it.
			foreach (ToggleButton item in group.buttons.Where((ToggleButton item) => item != this && item.toggled))
			{
				item.toggled = false;
			}
		}
		RaiseEvent(new Event(this, groupValue));
	}

	private void StateChanged()
	{
		if (!noNormalState)
		{
			// stateNormal must be assigned unless noNormalState is set.
			stateNormal.SetActive(value: false);
		}
		if (stateOn != null)
		{
			stateOn.SetActive(value: false);
		}
		if (stateInactive != null)
		{
			stateInactive.SetActive(value: false);
		}
		// A disabled button with no inactive visual falls back to showing the on or normal visual.
		if (isEnabled || stateInactive == null)
		{
			if (toggled && stateOn != null)
			{
				stateOn.SetActive(value: true);
			}
			else if (!noNormalState)
			{
				stateNormal.SetActive(value: true);
			}
		}
		else
		{
			stateInactive.SetActive(value: true);
		}
	}
}
