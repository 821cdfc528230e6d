/*
 * Maps a Unity SystemLanguage to an upper-case two-letter code, which LocalizationHelper
 * lowercases to pick a localization file.
 */
using UnityEngine;

public static class LocationHelper
{
	/// <summary>
	/// Returns a locale code given a Unity system language
	/// </summary>
	/// <remarks>
	/// Returns null when <paramref name="language" /> is SystemLanguage.Unknown
	/// </remarks>
	public static string GetLanguageCode(SystemLanguage language)
	{
		// Any language without a case, Arabic for one, also returns null, which GetDefaultLanguage
		// turns into "en". The codes must match the localization file names after lowercasing:
		// Hebrew yields "IW" and needs localization-iw, and Indonesian yields "IN" and needs
		// localization-in.
		switch (language)
		{
		case SystemLanguage.Afrikaans:
			return "AF";
		case SystemLanguage.Belarusian:
			return "BE";
		case SystemLanguage.Bulgarian:
			return "BG";
		case SystemLanguage.Catalan:
			return "CA";
		case SystemLanguage.Chinese:
			return "ZH";
		case SystemLanguage.Czech:
			return "CS";
		case SystemLanguage.Danish:
			return "DA";
		case SystemLanguage.Dutch:
			return "NL";
		case SystemLanguage.English:
			return "EN";
		case SystemLanguage.Estonian:
			return "ET";
		case SystemLanguage.Faroese:
			return "FO";
		case SystemLanguage.Finnish:
			return "FI";
		case SystemLanguage.French:
			return "FR";
		case SystemLanguage.German:
			return "DE";
		case SystemLanguage.Greek:
			return "EL";
		case SystemLanguage.Hebrew:
			return "IW";
		case SystemLanguage.Hungarian:
			return "HU";
		case SystemLanguage.Icelandic:
			return "IS";
		case SystemLanguage.Indonesian:
			return "IN";
		case SystemLanguage.Italian:
			return "IT";
		case SystemLanguage.Japanese:
			return "JA";
		case SystemLanguage.Korean:
			return "KO";
		case SystemLanguage.Latvian:
			return "LV";
		case SystemLanguage.Lithuanian:
			return "LT";
		case SystemLanguage.Norwegian:
			return "NO";
		case SystemLanguage.Polish:
			return "PL";
		case SystemLanguage.Portuguese:
			return "PT";
		case SystemLanguage.Romanian:
			return "RO";
		case SystemLanguage.Russian:
			return "RU";
		case SystemLanguage.Slovak:
			return "SK";
		case SystemLanguage.Slovenian:
			return "SL";
		case SystemLanguage.Spanish:
			return "ES";
		case SystemLanguage.Swedish:
			return "SV";
		case SystemLanguage.Thai:
			return "TH";
		case SystemLanguage.Turkish:
			return "TR";
		case SystemLanguage.Ukrainian:
			return "UK";
		case SystemLanguage.Vietnamese:
			return "VI";
		default:
			return null;
		}
	}
}
