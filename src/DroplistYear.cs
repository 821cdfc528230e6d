using UnityEngine;

/**
  <para>DroplistYear is a Droplist that contains a range of years.</para>
  @fn public int selectedYear { get }
 */
public class DroplistYear : Droplist
{
	///<value>The first year</value>
	public int startYear = 1900;
	///<value>The last year</value>
	public int endYear = 2013;
	///<value>If true, then EndYear is forced to the current year; otherwise EndYear is taken from the value in the inspector.</value>
	public bool currentYearIsEnd = true;

	///<value>The selected year, or -1 if nothing is selected</value>
	public int selectedYear
	{
		get { return (selectedTag != null && selectedTag is int) ? (int)selectedTag : -1; }
	}

	protected void Awake()
	{
		initialItems = new string[0];	// don't need list specified in inspector

		base.Awake();

		if (currentYearIsEnd)
			endYear = System.DateTime.Now.Year;

		// Years are listed newest first, so index 0 is endYear.
		for (int i = endYear; i >= startYear; i--)
		{
			items.Add(new ListItem(i.ToString(), i));
		}

		// initialSelectedIndex is read as a year here and turned into an index: with endYear 2024,
		// the year 2000 gives index 24.
		if (initialSelectedIndex >= startYear && initialSelectedIndex <= endYear)
			selectedIndex = endYear - initialSelectedIndex;
	}

	protected void Reset()
	{
		base.Reset();
		nothingSelectedText = "Year";
	}
}
