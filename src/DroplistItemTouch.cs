/*
 * Forwards touches on one list row to its Droplist: taps on an open list send messageName with the
 * row index, and other touches pass on as OnTouch.
 */
using UnityEngine;

public class DropListItemTouch : MonoBehaviour {
	public Droplist list;
	public int index;
	public string messageName = "OnItemTouch";

	/// <summary>
	/// Set when a touch on this row opened the list, so that the next tap here is dropped.
	/// </summary>
	bool ignoreFirstTouch;
	
	void OnTouch (TouchEvent ev) {
		if (list.isFocused) {
			// Pass to the list
			if (ev.tap) {
				if (!ignoreFirstTouch) {
					list.SendMessage (messageName, index);
				} else {
					ignoreFirstTouch = false;
				}
			} else {
				list.SendMessage ("OnTouch", ev);
			}
		} else {
			list.SendMessage ("OnTouch", ev);
			ignoreFirstTouch = true;
		}
	}
}
