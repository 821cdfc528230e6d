/*
 * Holds an id and caches its localized text, re-fetching on a read of Text when the language
 * changed after the last fetch. The constructor leaves the stamp at MinValue, so the first read
 * after any SetDB re-fetches. A new SourceText shows only after ForceRefetchCache or a later
 * change.
 */
using System;
using UnityEngine;

public class LocalizedText
{
	private DateTime lastTextUpdate = DateTime.MinValue;

	private string localizedCache = string.Empty;

	public string SourceText { get; set; }

	public string Text
	{
		get
		{
			string result = localizedCache;
			if (DateTime.Compare(Localization.LastLocalizationChange, lastTextUpdate) > 0)
			{
				result = localizedCache = Localization.LT(SourceText);
				if (Localization.LocalizationInitialized)
				{
					lastTextUpdate = DateTime.Now;
				}
			}
			return result;
		}
	}

	public LocalizedText(string sourceText)
	{
		SourceText = sourceText;
		localizedCache = Localization.LT(SourceText);
	}

	public void ForceRefetchCache()
	{
		localizedCache = Localization.LT(SourceText);
		lastTextUpdate = DateTime.Now;
	}
}
