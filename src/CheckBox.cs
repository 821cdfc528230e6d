/*
 * Checkbox whose icon object is shown while checked; taps toggle it, and focus switches the
 * background's material colour between defaultColor and activeColor.
 */
using UnityEngine;

public class CheckBox : GUIInputObject {
	public Color defaultColor = Color.white;
	public Color activeColor = new Color (1f, 0.78431f, 0.78431f, 1f);

	public GameObject icon;
	public MeshRenderer background;

	bool _checked;

	public bool isChecked {
		get { return _checked; }
		set { SetChecked (value); }
	}
	
	protected override void OnFocusGained () {
		if (background != null) {
			background.material.color = activeColor;
		}
	}
	
	protected override void OnFocusLost () {
		if (background != null) {
			background.material.color = defaultColor;
		}
	}

	protected override void OnPressed (TouchEvent ev) {
		if (ev.flag == TouchFlag.Tap) {
			Toggle ();
		}
	}

	void SetChecked (bool state) {
		// Returns early when the state is unchanged, so the icon is set only on a real change.
		if (_checked == state) return;
		
		_checked = state;
		icon.SetActive (_checked);
	}

	public void Toggle() {
		SetChecked (!_checked);
	}
}
