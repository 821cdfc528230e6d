using System;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Tests.Core
{
	// Start-up language, string lookups and language switches, on the files of Resources/Localization.
	public class LocalizationTests : EngineTest
	{
		// The loader picks the language once per process; each start here is a new process of the game.
		static void StartGame()
		{
			typeof(LocalizationLoader).GetField("alreadyLoaded", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
			EngineHost.BuildScene(() => new GameObject("Localization").AddComponent<LocalizationLoader>());
		}

		[Fact]
		public void StartUpLanguageIsTheSavedChoiceElseTheSystemLanguageElseEnglish()
		{
			try
			{
				PlayerPrefs.SetString("SetLang", "DE");
				Application.systemLanguage = SystemLanguage.English;
				StartGame();
				Assert.Equal("de", LocalizationHelper.CurrentLanguage);
				Assert.Equal("Tag", Localization.LT("Day"));

				PlayerPrefs.DeleteKey("SetLang");
				Application.systemLanguage = SystemLanguage.German;
				StartGame();
				Assert.Equal("de", Localization.CurrentLanguageCode);
				Assert.Equal("de", PlayerPrefs.GetString("SetLang"));

				// A system language without a file falls back to English.
				PlayerPrefs.DeleteKey("SetLang");
				Application.systemLanguage = SystemLanguage.French;
				StartGame();
				Assert.Equal("en", LocalizationHelper.CurrentLanguage);
				Assert.Equal("Month", Localization.LT("Month"));

				// A later copy of the loader (another scene) leaves the language alone.
				PlayerPrefs.SetString("SetLang", "de");
				EngineHost.BuildScene(() => new GameObject("Localization 2").AddComponent<LocalizationLoader>());
				Assert.Equal("en", LocalizationHelper.CurrentLanguage);
			}
			finally
			{
				Application.systemLanguage = SystemLanguage.English;
			}
		}

		[Fact]
		public void LookupsGiveTheTextItsLinesAndItsArgumentsOrTheIdInBraces()
		{
			Assert.True(LocalizationHelper.SetLanguage("en"));
			Assert.Equal("English", Localization.CurrentLanguageName);
			Assert.Equal("January", Localization.LT("DATE_JANUARY"));
			Assert.Equal("For grown-ups:\\nswipe left with two fingers.", Localization.LT("PARENT_LOCK_CHALLENGE_01"));
			Assert.Equal("For grown-ups:\nswipe left with two fingers.", Localization.LT("PARENT_LOCK_CHALLENGE_01", true));
			Assert.Equal("{NO_SUCH_TEXT}", Localization.LT("NO_SUCH_TEXT", false, "Nemie"));

			// A story line with the character's name and another text in it (DisplayTextStoryAction).
			EngineHost.RegisterResource("Localization/localization-xx", new TextAsset(
				"xx|Test Language\nSTORY_HELLO|{0} waves at {1}!\\nHello!\nSTORY_HELLO|duplicate\nno separator line"));
			Assert.True(LocalizationHelper.SetLanguage("XX"));
			Assert.Equal("Nemie waves at the turtle!\\nHello!", Localization.LT("STORY_HELLO", false, "Nemie", "the turtle"));
			Assert.Equal("Nemie waves at the turtle!\nHello!", Localization.LT("STORY_HELLO", true, "Nemie", "the turtle"));
			Assert.True(Logged("[xx]: Duplicate localization entry: 'STORY_HELLO'"));
			Assert.Equal("xx", PlayerPrefs.GetString("SetLang"));
		}

		[Fact]
		public void SwitchingLanguageRefreshesLabelsAndAMissingLanguageIsRefused()
		{
			Assert.True(LocalizationHelper.SetLanguage("en"));
			TextMesh text = null;
			LocalizedTextMesh label = null;
			EngineHost.BuildScene(() =>
			{
				var go = new GameObject("MonthLabel");
				text = go.AddComponent<TextMesh>();
				label = go.AddComponent<LocalizedTextMesh>();
			});
			label.SourceText = "DATE_MAY";
			EngineHost.Step();
			Assert.Equal("May", text.text);
			int loadedEvents = 0;
			EventHandler<EventArgs> onLoaded = (s, e) => loadedEvents++;
			Localization.LanguageLoaded += onLoaded;
			try
			{
				// A parent picks the German flag.
				Assert.True(LocalizationHelper.SetLanguage("de"));
				EngineHost.Step();
				Assert.Equal("Mai", text.text);
				Assert.Equal(1, loadedEvents);
				Assert.Equal("de", PlayerPrefs.GetString("SetLang"));

				Assert.False(LocalizationHelper.SetLanguage("fr"));
				Assert.True(Logged("Unable to set localization to language code [fr]"));
				Assert.Equal("de", PlayerPrefs.GetString("SetLang"));
				Assert.Equal("de", LocalizationHelper.CurrentLanguage);
			}
			finally
			{
				Localization.LanguageLoaded -= onLoaded;
			}
		}

		[Fact]
		public void EveryTextTheScriptsLookUpIsInEnglishAndGerman()
		{
			var keys = new System.Collections.Generic.List<string> { "SPLASH_UPDATES", "SPLASH_DOWNLOADING", "SPLASH_LOADING", "ERROR_ERROR",
				"ERROR_NO_EXTERNAL_STORAGE", "ERROR_FAILED_LOAD_CACHE", "ERROR_FULL_SDCARD", "ERROR_UNAVAILABLE_SDCARD", "ERROR_ROAMING",
				"PARENT_LOCK_CHALLENGE_01", "PARENT_LOCK_CHALLENGE_02", "PARENT_LOCK_CHALLENGE_03", "PARENT_LOCK_CHALLENGE_04", "Day", "Month", "Year" };
			foreach (string field in new[] { "localizedMonthNames", "localizedMonthNamesShort" })
				keys.AddRange((string[])typeof(DroplistMonth).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
			foreach (string language in new[] { "en", "de" })
			{
				Assert.True(LocalizationHelper.SetLanguage(language));
				foreach (string key in keys)
					Assert.False(Localization.LT(key).StartsWith("{"), language + " lacks " + key);
			}
		}
	}
}
