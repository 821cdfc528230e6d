/*
 * Chooses and loads the language file, trying the saved PlayerPrefs choice first, then the system
 * language, then English.
 */
using UnityEngine;

public static class LocalizationHelper
{
	private const string LanguagePrefKey = "SetLang";

	public const string DefaultLanguageCode = "en";

	private static string currentLanguageCode = DefaultLanguageCode;

	public static string CurrentLanguage => currentLanguageCode;

	public static string GetDefaultLanguage()
	{
		if (PlayerPrefs.HasKey(LanguagePrefKey))
		{
			return PlayerPrefs.GetString(LanguagePrefKey).ToLower();
		}
		return LocationHelper.GetLanguageCode(Application.systemLanguage) ?? DefaultLanguageCode;
	}

	/// <summary>
	/// The code is lowercased, so "DE" loads Localization/localization-de. On success the parsed
	/// table replaces the current one and the code is saved. On failure the table is cleared, so
	/// lookups show "{id}", and the saved and current codes stay as they were.
	/// </summary>
	public static bool SetLanguage(string languageCode)
	{
		if (languageCode == null || languageCode.Length == 0)
		{
			languageCode = DefaultLanguageCode;
		}
		languageCode = languageCode.ToLower();
		TextAsset textAsset = Resources.Load($"Localization/localization-{languageCode}") as TextAsset;
		if (textAsset != null)
		{
			Localization.LocalizationDatabase localizationDatabase = new Localization.LocalizationDatabase();
			localizationDatabase.LoadLocalizationDefinition(textAsset.text);
			Localization.SetDB(localizationDatabase);
			Resources.UnloadAsset(textAsset);
			currentLanguageCode = languageCode;
			PlayerPrefs.SetString("SetLang", languageCode);
			return true;
		}
		Localization.SetDB(null);
		Debug.LogWarning($"Unable to set localization to language code [{languageCode}]: localization file not found!");
		return false;
	}
}
