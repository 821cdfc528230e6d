/*
 * Drop-down list that shows the selected item's text while closed and, while focused, a window of
 * up to itemsShown items with the selection coloured. Focus opens and closes it: OnFocusGained and
 * OnFocusLost call StateChanged, which either activates stateList and calls MoveFront or activates
 * stateNormal or stateInactive and calls MoveBack. The selectedIndex setter clamps and redraws.
 * ClearList, RemoveItemAt and Sort write _selectedIndex directly without redrawing. OnItemTouch
 * and OnArrowTouch take a row or arrow index, and OnPressed handles taps and drags.
 */
using System.Collections.Generic;
using UnityEngine;

public class Droplist : GUIInputObject {
	/// <summary>
	/// An entry's display text, an optional icon sprite, and a tag that selectedTag returns and
	/// SelectByTag matches.
	/// </summary>
	protected class ListItem {
		public string text;
		public Sprite sprite;
		public object tag;

		public ListItem(string text) {
			this.text = text;
			this.sprite = null;
			this.tag = null;
		}

		public ListItem(string text, object tag) {
			this.text = text;
			this.sprite = null;
			this.tag = tag;
		}

		public ListItem(string text, Sprite sprite, object tag) {
			this.text = text;
			this.sprite = sprite;
			this.tag = tag;
		}
	}

	public int itemsShown = 4;
	public float maxVisibleWidth = 100f;
	/// <summary>
	/// How far MoveFront moves the open list toward negative z, measured from the droplist's own z.
	/// </summary>
	public float depthOffsetActive = 5f;
	public Color selectedItemColor = Color.red;
	public string nothingSelectedText = string.Empty;
	public int initialSelectedIndex = -1;
	public GameObject stateNormal;
	public GameObject stateList;
	public GameObject stateInactive;
	public GameObject iconUp;
	public GameObject iconDown;
	public TextMesh label;
	public SpriteRenderer[] iconRenderers;
	public bool localized;

	/// <summary>
	/// -1 means nothing is selected; otherwise it indexes items.
	/// </summary>
	protected int _selectedIndex = -1;
	
	public string[] initialItems;
	
	bool isEnabled = true;

	protected List<ListItem> items = new List<ListItem> ();

	public bool enabled {
		get { return isEnabled; }
		set {
			if (value != isEnabled) {
				if (value) Enable ();
				else Disable ();
			}
		}
	}
	
	public int count { get { return items.Count; } }
	
	public int selectedIndex {
		get { return _selectedIndex; }
		set {
			// With 5 items, 9 becomes 4 and -3 becomes -1; with no items the range is -1 to -1, so
			// any value becomes -1.
			_selectedIndex = Mathf.Clamp (value, -1, items.Count - 1);
			
			StateChanged ();
		}
	}
	
	public string selectedText {
		get { return (_selectedIndex != -1) ? items[_selectedIndex].text : null; }
	}
	
	public object selectedTag {
		get { return (_selectedIndex != -1) ? items[_selectedIndex].tag : null; }
	}
	
	/// <summary>
	/// First item of the open window: the selection, pulled back so the window stays full. With 10
	/// items and itemsShown 4, selection 8 gives 6, so rows 6 to 9 show; no selection gives 0.
	/// </summary>
	int listStartIndex {
		get {
			int startIndex = selectedIndex;
			if (startIndex + itemsShown > items.Count) startIndex = items.Count - itemsShown;
			if (startIndex < 0) startIndex = 0;
			return startIndex;
		}
	}

	/// <summary>
	/// Resting z of stateList, read in Awake; MoveBack returns the list to it.
	/// </summary>
	float listZ;
	
	/// <summary>
	/// Set on focus so that the tap which opened the list does not also confirm a selection.
	/// </summary>
	bool ignoreFirstTouch;
	
	protected void Awake () {
		base.Awake ();
		
		// stateList must be assigned before Awake runs.
		listZ = stateList.transform.localPosition.z;
		
		if (initialItems != null && initialItems.Length > 0) {
			foreach (string s in initialItems) {
				items.Add (new ListItem (s));
			}
		}

		// Shouldn't reassign the index if an item has been selected
		if (_selectedIndex == -1 && initialSelectedIndex != -1)
			selectedIndex = initialSelectedIndex;
	}

	protected void OnEnable () {
		base.OnEnable ();
		
		StateChanged ();
	}
	
	public void Enable () {
		isEnabled = true;
		StateChanged ();
	}
	
	public void Disable () {
		isEnabled = false;
		StateChanged ();
	}
	
	/// <summary>
	/// No redraw happens here, so the label keeps its old text until StateChanged next runs.
	/// </summary>
	public void ClearList () {
		// Nothing stays selected, so a new fill should set the selection again.
		items.Clear ();
		_selectedIndex = -1;
	}
	
	public void AddItem (string text) {
		AddItem (text, null);
	}
	
	public void AddItem (string text, object tag) {
		items.Add (new ListItem (text, tag));
	}

	public void AddItem (string text, Sprite sprite, object tag) {
		items.Add (new ListItem (text, sprite, tag));
	}
	
	/// <summary>
	/// For example, with item 3 selected, removing item 1 moves the selection to 2.
	/// </summary>
	public void RemoveItemAt (int index) {
		if (index < 0 || index >= items.Count) {
			throw new System.ArgumentOutOfRangeException ("index", "The index is out of range.");
		}
		
		ListItem selected = (_selectedIndex != -1) ? items[_selectedIndex] : null;
		items.RemoveAt (index);
		// The selection follows its item, and ends with it.
		_selectedIndex = items.IndexOf (selected);
	}
	
	public void Sort () {
		// The selection follows its item to its new place.
		ListItem selected = (_selectedIndex != -1) ? items[_selectedIndex] : null;
		items.Sort ((x, y) => x.text.CompareTo (y.text));
		_selectedIndex = items.IndexOf (selected);
	}
	
	/// <summary>
	/// Selects the first exact text match through the setter, which redraws; returns false and
	/// keeps the selection when nothing matches.
	/// </summary>
	public bool SelectByText (string text) {
		for (int i = 0; i < items.Count; i++) {
			if (items[i].text == text) {
				selectedIndex = i;
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Items with a null tag are skipped; matching uses the item tag's Equals.
	/// </summary>
	public bool SelectByTag (object tag) {
		for (int i = 0; i < items.Count; i++) {
			if (items[i].tag != null && items[i].tag.Equals (tag)) {
				selectedIndex = i;
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Closed view: the list returns to listZ, and iconUp is shown rotated to 270 degrees. The
	/// label shows the selected text cropped to maxVisibleWidth, or the placeholder, passed through
	/// Localization.LT when localized. The first icon renderer shows the selected sprite, or is
	/// disabled when nothing is selected.
	/// </summary>
	void MoveBack () {
		MoveToDepth (listZ);
		
		iconUp.GetComponent<Renderer>().enabled = true;
		iconUp.transform.localEulerAngles = new Vector3 (0f, 0f, 270f);

		string text = selectedText;
		if (text != null) {
			label.text = TextUtility.CropText(label.font, text, maxVisibleWidth);
		} else {
			label.text = localized ? Localization.LT (nothingSelectedText) : nothingSelectedText;
		}
		if (_selectedIndex != -1) {
			if (items[_selectedIndex].sprite != null && iconRenderers.Length > 0 && iconRenderers[0] != null) {
				iconRenderers[0].enabled = true;
				iconRenderers[0].gameObject.SetActive(true);
				iconRenderers[0].sprite = items[_selectedIndex].sprite;
			}
		} else {
			if (iconRenderers.Length > 0 && iconRenderers[0] != null)
				iconRenderers[0].enabled = false;
		}
	}
	
	void MoveFront () {
		// Colour as six hex digits; pure red (1, 0, 0) gives ff0000, later written as the
		// rich-text tag color=#ff0000ff with full alpha.
		string hexString =
			Mathf.RoundToInt (selectedItemColor.r * 255f).ToString ("x2") +
			Mathf.RoundToInt (selectedItemColor.g * 255f).ToString ("x2") +
			Mathf.RoundToInt (selectedItemColor.b * 255f).ToString ("x2");
		
		float currentZ = transform.localPosition.z;
		MoveToDepth (currentZ - depthOffsetActive);
		
		iconUp.transform.localEulerAngles = new Vector3 (0f, 0f, 90f);

		// Set item text

		int startIndex = listStartIndex;
		// Stops at the end of the list when fewer than itemsShown items remain after startIndex.
		int endIndex = Mathf.Min (startIndex + itemsShown, items.Count);

		System.Text.StringBuilder labelText = new System.Text.StringBuilder ();

		for (int i = startIndex; i < endIndex; i++) {
			if (i == _selectedIndex) {
				labelText.AppendLine (string.Format("<color=#{0}ff>{1}</color>", hexString, 
				                                    TextUtility.CropText(label.font, items[i].text, maxVisibleWidth)));
			} else {
				labelText.AppendLine(TextUtility.CropText(label.font, items[i].text, maxVisibleWidth));
			}
			
			// Row position within the window, which picks the icon renderer; rows past the
			// renderer array get no icon.
			int localItemIndex = i - startIndex;
			
			if (items[i].sprite != null && iconRenderers.Length > localItemIndex &&
			    iconRenderers[localItemIndex] != null) {
				if(iconRenderers[localItemIndex].enabled == false)
					iconRenderers[localItemIndex].enabled = true;
				iconRenderers[localItemIndex].sprite = items[i].sprite;
			}
		}

		label.text = labelText.ToString ();

		// Move up/dn arrows into view

		iconUp.GetComponent<Renderer>().enabled = (startIndex > 0);
		iconDown.GetComponent<Renderer>().enabled = (endIndex < items.Count);
	}
	
	/// <summary>
	/// Keeps iconUp, the label and the first icon one unit in front of the list.
	/// </summary>
	void MoveToDepth (float depth) {
		Vector3 pos = stateList.transform.localPosition;
		pos.z = depth;
		stateList.transform.localPosition = pos;
		
		pos = iconUp.transform.localPosition;
		pos.z = depth - 1f;
		iconUp.transform.localPosition = pos;
		
		pos = label.transform.localPosition;
		pos.z = depth - 1f;
		label.transform.localPosition = pos;
		
		if (iconRenderers.Length > 0 && iconRenderers[0] != null) {
			pos = iconRenderers[0].transform.localPosition;
			pos.z = depth - 1f;
			iconRenderers[0].transform.localPosition = pos;
		}
	}
	
	/// <summary>
	/// Reassigns the index so that the setter redraws, then closes the list.
	/// </summary>
	void SelectCurrent () {
		selectedIndex = _selectedIndex;
		
		if (isFocused)
			SetFocus (false);
	}

	static System.Comparison<ListItem> cw;
	
	int swipeStartIndex = -1;
	
	/// <summary>
	/// Case-insensitive match on the first character; repeated calls cycle through matches. With
	/// Apple, Avocado and Banana, and Apple selected, 'a' selects Avocado, and the next 'a' wraps
	/// back to Apple. When the selection is not among the matches, the first match is chosen. Empty
	/// texts never match.
	/// </summary>
	bool SelectByFirstChar (char c) {
		c = char.ToLower (c);
		
		List<int> indices = new List<int> ();
		bool hasSelectedIndex = false;
		for (int i = 0; i < items.Count; i++) {
			if (items[i].text.Length > 0 && char.ToLower (items[i].text[0]) == c) {
				if (selectedIndex == i) hasSelectedIndex = true;
				indices.Add (i);
			}
		}

		if (indices.Count > 0) {
			if (hasSelectedIndex && indices.Count > 1) {
				for (int i = 0; i < indices.Count; i++) {
					if (indices[i] == selectedIndex) {
						selectedIndex = indices[(i + 1) % indices.Count];
						return true;
					}
				}
				selectedIndex = indices[0];
			} else {
				selectedIndex = indices[0];
			}

			return true;
		}

		return false;
	}

	protected override void UpdateInput () {
	}

	protected override void OnFocusGained () {
		StateChanged ();
		ignoreFirstTouch = true;
	}
	
	protected override void OnFocusLost () {
		StateChanged ();
		ignoreFirstTouch = false;
	}

	/// <summary>
	/// Drops input while disabled. The first tap after focus is swallowed, and a later tap confirms
	/// and closes. A drag start records the index that drag offsets are added to.
	/// </summary>
	protected override void OnPressed (TouchEvent ev) {
		if (!isEnabled)
			return;
		if (ev.tap) {
			if (!ignoreFirstTouch) {
				SelectCurrent ();
			} else {
				ignoreFirstTouch = false;
			}
		} else if (ev.beginDrag) {
			swipeStartIndex = selectedIndex;
		} else if (ev.drag) {
			float dy = ev.position.y - ev.previousPosition.y;
			// Example: a 65 pixel drag gives an offset of 2. Offsets apply to the
			// index when the drag began.
			int offsetIndices = Mathf.FloorToInt (dy / 30f);
			// Keeps the result on a real item; a -10 pixel drag floors to an offset of -1.
			int sindex = Mathf.Clamp (swipeStartIndex + offsetIndices, 0, items.Count - 1);
			if (selectedIndex != sindex) {
				selectedIndex = sindex;
			}
		}
	}

	/// <summary>
	/// Index 0 pages up by itemsShown, clamped at 0, and any other index pages down, clamped by the
	/// setter. With 10 items and item 8 selected, paging down gives 12, clamped to 9. At the first
	/// or last item it confirms and closes instead.
	/// </summary>
	void OnArrowTouch (int index) {
		if (index == 0) {
			if (selectedIndex > 0) {
				selectedIndex = Mathf.Max (0, selectedIndex - itemsShown);
			} else {
				SelectCurrent ();
			}
		} else {
			if (selectedIndex < items.Count - 1) {
				selectedIndex += itemsShown;
			} else {
				SelectCurrent ();
			}
		}
	}

	/// <summary>
	/// itemIndex is relative to the window: with a window starting at 6, row 2 selects item 8.
	/// </summary>
	void OnItemTouch (int itemIndex) {
		selectedIndex = listStartIndex + itemIndex;
		SetFocus (false);
	}
	
	/// <summary>
	/// stateNormal must be non-null, and stateList is needed whenever the list is focused. When
	/// disabled without stateInactive, the list behaves as if enabled.
	/// </summary>
	void StateChanged () {
		stateNormal.SetActive (false);
		if (stateList != null) stateList.SetActive (false);
		if (stateInactive != null) stateInactive.SetActive (false);
		
		if (isEnabled || stateInactive == null) {
			if (isFocused) {
				stateList.SetActive (true);
				MoveFront ();
			} else {
				stateNormal.SetActive (true);
				MoveBack ();
			}
		} else {
			stateInactive.SetActive (true);
			MoveBack ();
		}
	}
}
