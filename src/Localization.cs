/*
 * Holds the active language's id-to-text table and serves lookups through LT, which returns the
 * text or "{id}" when there is none. LocalizationDatabase parses a pipe-separated definition, and
 * SetDB installs it, stamps LastLocalizationChange and raises LanguageLoaded. Text holders compare
 * that stamp with their own to know when to re-fetch.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Localization
{
	public class LocalizationDatabase
	{
		private string languageID;

		private string languageName;

		private Dictionary<string, string> localizedStrings = new Dictionary<string, string>();

		public string LanguageCode
		{
			get
			{
				return languageID;
			}
			internal set
			{
				languageID = value;
			}
		}

		public string LanguageName
		{
			get
			{
				return languageName;
			}
			internal set
			{
				languageName = value;
			}
		}

		/// <summary>
		/// The entry moves only when the old key exists and the new one is free; otherwise nothing
		/// changes.
		/// </summary>
		public void ReplaceId(string oldId, string newId)
		{
			if (!(oldId == newId) && localizedStrings.ContainsKey(oldId) && !localizedStrings.ContainsKey(newId))
			{
				localizedStrings.Add(newId, localizedStrings[oldId]);
				localizedStrings.Remove(oldId);
			}
		}

		/// <summary>
		/// A null id returns false with an empty result instead of reaching the dictionary, which
		/// would throw on a null key.
		/// </summary>
		public bool GetLocalized(string id, out string result)
		{
			if (id == null)
			{
				result = string.Empty;
				return false;
			}
			return localizedStrings.TryGetValue(id, out result);
		}

		public void SetLocalized(string id, string localized)
		{
			if (localizedStrings.ContainsKey(id))
			{
				localizedStrings[id] = localized;
			}
			else
			{
				localizedStrings.Add(id, localized);
			}
		}

		/// <summary>
		/// Only the first two '|' fields of a line are used, and lines with fewer are skipped. The
		/// first line sets code and name and is also stored as an entry keyed by the code, which
		/// ToString reads for the display name. For lines "en|English" and "hi|Hello" this gives
		/// code "en" and entries en and hi. Values are trimmed, dropping a trailing '\r', but keys
		/// are not, and the first of duplicate keys wins.
		/// </summary>
		public void LoadLocalizationDefinition(string definition)
		{
			string[] lines = definition.Split(StringDelimiter);
			for (int i = 0; i < lines.Length; i++)
			{
				string[] fields = lines[i].Split(LocalizationDelimiter);
				if (fields.Length <= 1)
				{
					continue;
				}
				if (i == 0)
				{
					LanguageCode = fields[0];
					LanguageName = fields[1];
				}
				if (!localizedStrings.ContainsKey(fields[0]))
				{
					localizedStrings.Add(fields[0], fields[1].Trim());
				}
				else
				{
					Debug.LogWarning(string.Format("[{0}]: Duplicate localization entry: '{1}' ... Ignoring.", languageID, fields[0]));
				}
			}
		}

		public void DebugLogContent()
		{
			Debug.Log(string.Format("{1} contains {2} localized strings.", LanguageCode, GetLocalized(languageID, out string result) ? result : LanguageCode, localizedStrings.Values.Count));
			foreach (KeyValuePair<string, string> localizedString in localizedStrings)
			{
				Debug.Log(string.Format("{0}::{1}", localizedString.Key, localizedString.Value));
			}
		}

		public override string ToString()
		{
			string langName = "unknown language";
			if (!GetLocalized(LanguageCode, out langName))
			{
				langName = LanguageCode;
			}
			return langName;
		}
	}

	private static bool localizationInitialized;

	private static LocalizationDatabase localizationDatabase;

	public static char StringDelimiter = '\n';

	public static char LocalizationDelimiter = '|';

	/// <summary>
	/// The doubled braces are escapes, so an id "title" formats to "{title}".
	/// </summary>
	private static string MissingLocalizationFormat = "{{{0}}}";

	public static DateTime LastLocalizationChange { get; internal set; }

	public static bool LocalizationInitialized
	{
		get
		{
			return localizationInitialized;
		}
		internal set
		{
			localizationInitialized = value;
		}
	}

	public static string CurrentLanguageCode
	{
		get
		{
			if (localizationDatabase == null)
			{
				return null;
			}
			return localizationDatabase.LanguageCode;
		}
	}

	public static string CurrentLanguageName
	{
		get
		{
			if (localizationDatabase == null)
			{
				return null;
			}
			return localizationDatabase.LanguageName;
		}
	}

	public static event EventHandler<EventArgs> LanguageLoaded;

	/// <summary>
	/// Passing null clears the table but leaves LocalizationInitialized true; the stamp changes
	/// either way, so every holder re-fetches and then gets "{id}" text.
	/// </summary>
	public static void SetDB(LocalizationDatabase database)
	{
		localizationDatabase = database;
		if (localizationDatabase != null)
		{
			LocalizationInitialized = true;
		}
		LastLocalizationChange = DateTime.Now;
		if (Localization.LanguageLoaded != null)
		{
			Localization.LanguageLoaded(null, EventArgs.Empty);
		}
	}

	/// <summary>
	/// Returns the localized text using stringID as the lookup value.
	/// </summary>
	/// <param name="stringID">String identifier.</param>
	/// <returns>The loclized text, or {stringID} if no localized text entry exists.</returns>
	public static string LT(string stringID)
	{
		return LT(stringID, isMultiLine: false);
	}

	public static string LT(string stringID, bool isMultiLine)
	{
		if (localizationDatabase != null)
		{
			string result = string.Empty;
			bool localized = localizationDatabase.GetLocalized(stringID, out result);
			// An empty translation counts as missing. With isMultiLine, the two-character sequence
			// backslash-n stored in the file becomes a real newline.
			if (localized && result.Length > 0)
			{
				if (isMultiLine)
				{
					return result.Replace("\\n", "\n");
				}
				return result;
			}
		}
		return string.Format(MissingLocalizationFormat, stringID);
	}

	/// <summary>
	/// string.Format throws if the translation refers to more arguments than are given; a missing
	/// entry returns "{id}" without formatting.
	/// </summary>
	public static string LT(string stringID, bool isMultiLine, params object[] args)
	{
		if (localizationDatabase != null)
		{
			string result = string.Empty;
			bool localized = localizationDatabase.GetLocalized(stringID, out result);
			if (localized && result.Length > 0)
			{
				if (isMultiLine)
				{
					return string.Format(result.Replace("\\n", "\n"), args);
				}
				return string.Format(result, args);
			}
		}
		return string.Format(MissingLocalizationFormat, stringID);
	}
}
