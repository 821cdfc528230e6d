/*
 * Packs dates and times into bit fields of one int and unpacks them, in local or UTC form. The
 * date uses day in bits 0 to 4, month in bits 5 to 8 and a year offset from bit 9 up. The time
 * uses seconds in bits 0 to 5, minutes in bits 6 to 11 and hours from bit 12.
 */
using UnityEngine;


public static class TimeHelp {

	public static int GetDateAsInt () {
		return TimeHelp.GetDateAsInt( System.DateTime.Now );
	}


	public static int GetDateAsIntUTC () {
		return TimeHelp.GetDateAsInt( System.DateTime.UtcNow );
	}


	/// <summary>
	/// With a year offset of 1, month 3 and day 15, the result is 512 | 96 | 15 = 623.
	/// </summary>
	public static int GetDateAsInt (System.DateTime date) {
		int dateInt = ((date.Year - 2013) << 9) | (date.Month << 5) | date.Day;
		return dateInt;
	}




	public static int GetTimeAsInt () {
		return TimeHelp.GetTimeAsInt( System.DateTime.Now );
	}


	public static int GetTimeAsIntUTC () {
		return TimeHelp.GetTimeAsInt( System.DateTime.UtcNow );
	}


	// Only goes up to 24 hours
	public static int GetTimeAsInt (System.DateTime date) {
		// Hour 10, minute 30 and second 45 give 40960 | 1920 | 45 = 42925.
		int time = (date.Hour << (6 + 6)) | (date.Minute << 6) | date.Second;
		return time;
	}

	/// <summary>
	/// TimeSpan.Hours excludes whole days, so a 26-hour span encodes as 2 hours.
	/// </summary>
	public static int GetTimeAsInt (System.TimeSpan time) {
		int timeint = (time.Hours << (6 + 6)) | (time.Minutes << 6) | time.Seconds;
		return timeint;
	}




	public static int GetDateTimeAsInt () {
		return TimeHelp.GetDateTimeAsInt( System.DateTime.Now );
	}


	public static int GetDateTimeAsIntUTC () {
		return TimeHelp.GetDateTimeAsInt( System.DateTime.UtcNow );
	}

	/// <summary>
	/// Time takes the low 17 bits and the date is shifted above them, leaving 6 year bits (26 to
	/// 31); a year offset of 64 or more overflows past bit 31.
	/// </summary>
	public static int GetDateTimeAsInt (System.DateTime dateTime) {
		int dtDate = ((dateTime.Year - 2013) << 9) | (dateTime.Month << 5) | dateTime.Day;
		int dtTime = (dateTime.Hour << (6 + 6)) | (dateTime.Minute << 6) | dateTime.Second;
		return dtTime | (dtDate << 17);
	}




	public static System.DateTime GetDateFromInt (int date) {
		// A day or month field of 0 makes the DateTime constructor throw
		// ArgumentOutOfRangeException, as it does for an input of 0.
		int day = date & 31;
		int month = (date >> 5) & 15;
		// All bits from bit 9 up are read as the year offset.
		int year = (date >> 9) + 2013;

		return new System.DateTime( year, month, day, 0, 0, 0, System.DateTimeKind.Local );
	}


	public static System.DateTime GetDateFromIntUTC (int date) {
		int day = date & 31;
		int month = (date >> 5) & 15;
		int year = (date >> 9) + 2013;

		return new System.DateTime( year, month, day, 0, 0, 0, System.DateTimeKind.Utc );
	}




	public static System.TimeSpan GetTimeFromInt (int time) {
		int seconds = time & 63;
		int minutes = (time >> 6) & 63;
		int hours = (time >> (6+6)) & 31;

		return new System.TimeSpan( hours, minutes, seconds );
	}




	public static System.DateTime GetDateTimeFromInt (int dateTime) {
		// The arithmetic shift keeps the sign of a negative input, so the year is masked to 6 bits
		// below, matching the packing.
		int date = (dateTime >> 17);
		// The mask keeps the low 17 time bits.
		int time = dateTime & ((1 << 17) - 1);

		int day = date & 31;
		int month = (date >> 5) & 15;
		int year = ((date >> 9) & 63) + 2013;

		int seconds = time & 63;
		int minutes = (time >> 6) & 63;
		int hours = (time >> (6+6)) & 31;

		return new System.DateTime( year, month, day, hours, minutes, seconds, System.DateTimeKind.Local );
	}


	public static System.DateTime GetDateTimeFromIntUTC (int dateTime) {
		int date = (dateTime >> 17);
		int time = dateTime & ((1 << 17) - 1);

		int day = date & 31;
		int month = (date >> 5) & 15;
		int year = ((date >> 9) & 63) + 2013;

		int seconds = time & 63;
		int minutes = (time >> 6) & 63;
		int hours = (time >> (6+6)) & 31;

		return new System.DateTime( year, month, day, hours, minutes, seconds, System.DateTimeKind.Utc );
	}
}
