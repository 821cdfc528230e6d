/*
 * Day droplist whose items are rebuilt from the linked month and year droplists in Awake and each
 * time it gains focus. Each item's tag is its day number, which selectedDay returns.
 */
using UnityEngine;
using System;

public class DroplistDay : Droplist {
	public DroplistMonth monthDroplist;
	public DroplistYear yearDroplist;
	
	public int selectedDay {
		// Returns -1 when nothing is selected.
		get { return (selectedTag != null && selectedTag is int) ? (int)selectedTag : -1; }
	}
	
	protected void Awake () {
		base.Awake ();
		
		SetDaysFromMonth ();
	}
	
	protected void Reset () {
		base.Reset ();
		
		nothingSelectedText = "Day";
	}
	
	void SetDaysFromMonth () {
		items.Clear ();
		
		if (monthDroplist != null && yearDroplist != null) {
			int selectedMonth = monthDroplist.selectedMonth;
			int selectedYear = yearDroplist.selectedYear;
			
			// Without a chosen year, the current year is used; without a chosen month, the list
			// stays empty.
			if (selectedYear == -1) selectedYear = System.DateTime.Now.Year;
			
			if (selectedMonth != -1) {
				int count = DateTime.DaysInMonth (selectedYear, selectedMonth);
				for (int i = 0; i < count; i++) {
					items.Add (new ListItem ((i + 1).ToString (), i + 1));
				}
			}
		}
		
		// Keeps the old index when it still fits: with day 31 (index 30) selected, switching to a
		// 30-day month clamps it to index 29, day 30.
		_selectedIndex = Mathf.Clamp (_selectedIndex, -1, items.Count - 1);
	}
	
	protected override void OnFocusGained () {
		// Rebuilds before the base call so that its StateChanged draws the new items.
		SetDaysFromMonth ();
		
		base.OnFocusGained ();
	}
}
