/*
 * Loads the saved or system language only on the first Awake across all instances, retrying with
 * English if that file is missing.
 */
using UnityEngine;

public class LocalizationLoader : MonoBehaviour
{
	private static bool alreadyLoaded = false;

	public bool dontLoadLanguageDB;

	public TextAsset[] languageFiles;

	private void Awake()
	{
		if (alreadyLoaded)
		{
			return;
		}
		// The flag is set before the dontLoadLanguageDB check, so a first instance with that
		// option stops every later one from loading.
		alreadyLoaded = true;

		if (dontLoadLanguageDB)
		{
			return;
		}		
		string defaultLanguage = LocalizationHelper.GetDefaultLanguage();

		if (!LocalizationHelper.SetLanguage(defaultLanguage))
		{
			LocalizationHelper.SetLanguage(LocalizationHelper.DefaultLanguageCode);
		}
	}
}
