using UnityEngine;

/**
  <para>DroplistMonth is a Droplist that contains the twelve months of the year.</para>
  @fn public int selectedMonth { get }
 */
public class DroplistMonth : Droplist
{
	/// <summary>
	/// All four name tables must hold twelve entries in calendar order, because Awake and OnEnable
	/// index them by the same 0 to 11 position.
	/// </summary>
	private static string[] monthNames = { "January", "February", "March", "April", "May", "June", "July", "August", "September", "October", "November", "December" };
	private static string[] monthNamesShort = { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };
	private static string[] localizedMonthNames = { "DATE_JANUARY", "DATE_FEBRUARY", "DATE_MARCH", "DATE_APRIL", "DATE_MAY", "DATE_JUNE", "DATE_JULY", "DATE_AUGUST", "DATE_SEPTEMBER", "DATE_OCTOBER", "DATE_NOVEMBER", "DATE_DECEMBER" };
	private static string[] localizedMonthNamesShort = { "DATE_JAN", "DATE_FEB", "DATE_MAR", "DATE_APR", "DATE_MAY", "DATE_JUN", "DATE_JUL", "DATE_AUG", "DATE_SEP", "DATE_OCT", "DATE_NOV", "DATE_DEC" };

	///<value>If true, use short month names in the list; otherwise use full month names</value>
	public bool shortNames = false;

	private string lastLanguageCode;

	///<value>The selected month as a number between 1 and 12 inclusive, or -1 if nothing is selected</value>
	public int selectedMonth
	{
		// The tag stored on each item is the month number, so an index of 0 yields 1 (January).
		get { return (selectedTag != null && selectedTag is int) ? (int)selectedTag : -1; }
	}

	protected void Awake()
	{
		// This is cleared before base.Awake so the list starts without inspector entries and the
		// months are the only items.
		initialItems = new string[0];	// don't need list specified in inspector

		base.Awake();

		for (int i = 0; i < 12; i++)
		{
			if (localized)
			{
				if (shortNames)
					items.Add(new ListItem(Localization.LT(localizedMonthNamesShort[i]), i + 1));
				else
					items.Add(new ListItem(Localization.LT(localizedMonthNames[i]), i + 1));
			}
			else
			{
				if (shortNames)
					items.Add(new ListItem(monthNamesShort[i], i + 1));
				else
					items.Add(new ListItem(monthNames[i], i + 1));
			}
		}

		// The item index is 0 to 11, one less than the month number held in its tag.
		selectedIndex = initialSelectedIndex;

		lastLanguageCode = Localization.CurrentLanguageCode;
	}

	protected void Reset()
	{
		base.Reset();
		nothingSelectedText = "Month";
	}

	protected new void OnEnable()
	{
		if (localized)
		{
			string newLanguageCode = Localization.CurrentLanguageCode;
			// Labels are rewritten in place, so items 0 to 11 must still be the months in order;
			// tags and the selection are untouched.
			if (newLanguageCode != null && newLanguageCode != lastLanguageCode)
			{
				for (int i = 0; i < 12; i++)
				{
					if (shortNames)
						items[i].text = Localization.LT(localizedMonthNamesShort[i]);
					else
						items[i].text = Localization.LT(localizedMonthNames[i]);
				}
			}
		}

		// Labels are updated before base.OnEnable runs so it sees the current language.
		base.OnEnable();
	}
}
