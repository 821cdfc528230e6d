/*
 * Validates and cleans user-typed text: it checks length and character classes against TextSpec
 * flags, checks email addresses after converting internationalized domains to ASCII, and finds or
 * strips words from two profanity lists. The static constructor loads both lists from a resource
 * once. Matching lowercases the text and searches the whole-word list before the partial list.
 * IsValidEmail gets the outcome of its regex callback back through a static flag, which it resets
 * at the start of each call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

public static class InputUtility
{
	/// <summary>
	/// One hit of a list word; endIndex is exclusive, so a 4-letter word found at 3 has endIndex 7
	/// and length 4.
	/// </summary>
	public struct ProfanityMatch
	{
		public ProfMatchTypes matchType;

		public int startIndex;

		public int endIndex;

		public string word;

		public int length => endIndex - startIndex;

		public ProfanityMatch(ProfMatchTypes matchType, int startIndex, int endIndex, string word)
		{
			this.matchType = matchType;
			this.startIndex = startIndex;
			this.endIndex = endIndex;
			this.word = word;
		}
	}

	/// <summary>
	/// Including is any whole-list hit, MostOfTheWord is a partial-list word covering over 80% of
	/// the text, and MoreThanOne is the second and later shorter partial-list hits.
	/// </summary>
	public enum ProfMatchTypes : byte
	{
		Including,
		MostOfTheWord,
		MoreThanOne
	}

	private const string mailRegexPattern = "^(?(\")(\"[^\"]+?\"@)|(([0-9a-z]((\\.(?!\\.))|[-!#\\$%&'\\*\\+/=\\?\\^`\\{\\}\\|~\\w])*)(?<=[0-9a-z])@))(?(\\[)(\\[(\\d{1,3}\\.){3}\\d{1,3}\\])|(([0-9a-z][-\\w]*[0-9a-z]*\\.)+[a-z0-9]{2,17}))$";

	private static bool isInvalidEmail;

	/// <summary>
	/// Whole-list words (flag 0) match anywhere, while partial-list words (flag 1) must also pass
	/// the length or count rules in the private GetProfanityMatches.
	/// </summary>
	private static string[] profanityWordsFull;

	private static string[] profanityWordsPartly;

	static InputUtility()
	{
		LoadProfanityWords();
	}

	public static bool TryVerifyText(string text, TextSpec allow, TextSpec requirements)
	{
		return TryVerifyText(text, 0, int.MaxValue, allow, requirements);
	}

	/// <summary>
	/// Any exception, including ArgumentNullException for null text, becomes false; the field name
	/// is only used in messages.
	/// </summary>
	public static bool TryVerifyText(string text, int minLength, int maxLength, TextSpec allow, TextSpec requirements)
	{
		try
		{
			VerifyText(string.Empty, text, minLength, maxLength, allow, requirements);
			return true;
		}
		catch (Exception)
		{
			return false;
		}
	}

	public static void VerifyText(string fieldName, string text, TextSpec allow, TextSpec requirements)
	{
		VerifyText(fieldName, text, 0, int.MaxValue, allow, requirements);
	}

	public static void VerifyText(string fieldName, string text, int minLength, int maxLength, TextSpec allow, TextSpec requirements)
	{
		if (fieldName == null)
		{
			throw new ArgumentNullException("fieldName", "The field name cannot be null.");
		}
		if (text == null)
		{
			throw new ArgumentNullException("text", "The text cannot be null.");
		}
		// Both bounds are inclusive: with maxLength 10, a 10-character text passes.
		if (text.Length < minLength)
		{
			throw new InputException("The " + fieldName + " needs to be at least " + minLength + " characters long.");
		}
		if (text.Length > maxLength)
		{
			throw new InputException("The " + fieldName + " needs to be less than " + maxLength + " characters long.");
		}
		TextSpec textSpec = GetTextSpec(text);
		// Any class in the text that is outside allow fails: "ab1" with allow Letters sets
		// Numbers. Letters outside a-z and A-Z also set UnicodeLetters, so allow needs that flag
		// too.
		if ((textSpec & ~allow) != 0)
		{
			throw new InputException("The " + fieldName + " can only contain " + GetTextSpecString(allow));
		}
		if ((textSpec & requirements) != requirements)
		{
			throw new InputException("The " + fieldName + " can must contain " + GetTextSpecString(requirements));
		}
	}

	/// <summary>
	/// Null, empty, an unconvertible domain or a regex exception gives false; otherwise the mapped
	/// address is matched against the pattern ignoring case.
	/// </summary>
	public static bool IsValidEmail(string email)
	{
		isInvalidEmail = false;
		if (string.IsNullOrEmpty(email))
		{
			return false;
		}
		try
		{
			// The match runs from the first '@' that has text after it to the end, so DomainMapper
			// receives everything after that '@' as the domain.
			email = Regex.Replace(email, "(@)(.+)$", DomainMapper, RegexOptions.None);
		}
		catch
		{
			return false;
		}
		if (isInvalidEmail)
		{
			return false;
		}
		try
		{
			return Regex.IsMatch(email, "^(?(\")(\"[^\"]+?\"@)|(([0-9a-z]((\\.(?!\\.))|[-!#\\$%&'\\*\\+/=\\?\\^`\\{\\}\\|~\\w])*)(?<=[0-9a-z])@))(?(\\[)(\\[(\\d{1,3}\\.){3}\\d{1,3}\\])|(([0-9a-z][-\\w]*[0-9a-z]*\\.)+[a-z0-9]{2,17}))$", RegexOptions.IgnoreCase);
		}
		catch
		{
			return false;
		}
	}

	/// <summary>
	/// Group 1 is the '@' and group 2 the domain; when GetAscii throws ArgumentException, the flag
	/// is set and the domain is returned unchanged.
	/// </summary>
	private static string DomainMapper(Match match)
	{
		IdnMapping idnMapping = new IdnMapping();
		string domain = match.Groups[2].Value;
		try
		{
			//The regular ascii encoded domains are unchanged by this function
			domain = idnMapping.GetAscii(domain);
		}
		catch (ArgumentException)
		{
			isInvalidEmail = true;
		}
		return match.Groups[1].Value + domain;
	}

	/// <summary>
	/// Case changes use the current culture: "hELLO wORLD" becomes "Hello world", and null and
	/// empty come back as given.
	/// </summary>
	public static string CapitalizeText(string text)
	{
		if (text == null)
		{
			return null;
		}
		if (text.Length == 0)
		{
			return string.Empty;
		}
		if (text.Length == 1)
		{
			return text.ToUpper();
		}
		return char.ToUpper(text[0]) + text.Substring(1).ToLower();
	}

	/// <summary>
	/// Lines are split on CR and LF with blanks dropped. The last character is the list flag, and
	/// the word runs from index 1 up to the last three characters, so a 10-character line gives a
	/// 6-character word. A last character that is not a digit makes int.Parse throw inside the
	/// static constructor.
	/// </summary>
	private static void LoadProfanityWords()
	{
		TextAsset textAsset = Resources.Load("profanityWords") as TextAsset;
		string[] lines = textAsset.text.Split(new char[2]
		{
			'\n',
			'\r'
		}, StringSplitOptions.RemoveEmptyEntries);
		List<string> fullWords = new List<string>();
		List<string> partlyWords = new List<string>();
		for (int i = 0; i < lines.Length; i++)
		{
			string word = lines[i];
			int listFlag = int.Parse(word.Substring(word.Length - 1));
			word = word.Substring(1, word.Length - 4);
			if (listFlag == 0)
			{
				fullWords.Add(word);
			}
			else if (listFlag == 1)
			{
				partlyWords.Add(word);
			}
			else
			{
				Debug.LogError("Invalid profanity flag: " + listFlag);
			}
		}
		profanityWordsFull = fullWords.ToArray();
		profanityWordsPartly = partlyWords.ToArray();
	}

	/// <summary>
	/// The partial list is searched only if the whole-word pass found nothing, and each pass stops
	/// at its first recorded match. A partial-list word within the 80% share therefore needs a
	/// second such hit to count.
	/// </summary>
	public static bool ContainsProfanity(string text)
	{
		if (profanityWordsFull == null && profanityWordsPartly == null)
		{
			return false;
		}
		if (text == null || text.Length == 0)
		{
			return false;
		}
		text = text.ToLower();
		int profanityCount = 0;
		return ContainsProfanity(text, full: true, ref profanityCount) || ContainsProfanity(text, full: false, ref profanityCount);
	}

	private static bool ContainsProfanity(string text, bool full, ref int profanityCount)
	{
		List<ProfanityMatch> matches = new List<ProfanityMatch>();
		GetProfanityMatches(text, full, stopAtFirst: true, matches, ref profanityCount);
		return matches.Count > 0;
	}

	/// <summary>
	/// Each space-separated word is matched alone, so the 80% rule uses that word's length. Runs of
	/// spaces collapse to one, a fully removed word disappears with its space, and removedCount
	/// counts the matches left after overlap pruning.
	/// </summary>
	public static string RemoveProfanity(string text, out int removedCount)
	{
		string[] words = text.Split(new char[1]
		{
			' '
		}, StringSplitOptions.RemoveEmptyEntries);
		removedCount = 0;
		StringBuilder stringBuilder = new StringBuilder();
		for (int i = 0; i < words.Length; i++)
		{
			string word = words[i];
			ProfanityMatch[] profanityMatches = GetProfanityMatches(word, sorted: true);
			removedCount += profanityMatches.Length;
			if (profanityMatches.Length > 0)
			{
				// Matches are sorted and disjoint, so removing from the last keeps earlier indices
				// valid: "xxABCyyDEF" with 2..5 and 7..10 loses 7..10, then 2..5, leaving "xxyy".
				for (int matchIndex = profanityMatches.Length - 1; matchIndex >= 0; matchIndex--)
				{
					try
					{
						word = word.Remove(profanityMatches[matchIndex].startIndex, profanityMatches[matchIndex].length);
					}
					catch (Exception ex)
					{
						Debug.LogWarning($"Attempted to remove profanity word. Start:{profanityMatches[matchIndex].startIndex} RemLength:{profanityMatches[matchIndex].length} WordLength:{word.Length}");
						Debug.LogException(ex);
					}
				}
				if (word.Length > 0)
				{
					if (stringBuilder.Length > 0)
					{
						stringBuilder.Append(' ');
					}
					stringBuilder.Append(word);
				}
			}
			else
			{
				if (stringBuilder.Length > 0)
				{
					stringBuilder.Append(' ');
				}
				stringBuilder.Append(word);
			}
		}
		return stringBuilder.ToString();
	}

	public static ProfanityMatch[] GetProfanityMatches(string text)
	{
		return GetProfanityMatches(text, sorted: false);
	}

	/// <summary>
	/// Both lists are searched in full; unsorted, all whole-list matches come before partial-list
	/// ones and may overlap.
	/// </summary>
	public static ProfanityMatch[] GetProfanityMatches(string text, bool sorted)
	{
		List<ProfanityMatch> matches = new List<ProfanityMatch>();
		int profanityCount = 0;
		text = text.ToLower();
		GetProfanityMatches(text, full: true, stopAtFirst: false, matches, ref profanityCount);
		GetProfanityMatches(text, full: false, stopAtFirst: false, matches, ref profanityCount);
		if (matches.Count > 0)
		{
			if (sorted)
			{
				// Collects indices of matches to drop; in each overlapping pair the later one in
				// the matches is dropped, except when the later one covers the start or end of the
				// earlier one, in which case the earlier one goes.
				List<int> droppedIndices = new List<int>();
				for (int i = 0; i < matches.Count; i++)
				{
					// Matches already dropped take no further part.
					if (droppedIndices.Contains(i))
					{
						continue;
					}
					for (int j = i + 1; j < matches.Count; j++)
					{
						if (droppedIndices.Contains(j))
						{
							continue;
						}
						// Example: with i at 2..6 and j at 4..9, j is dropped; with i at 4..9 and
						// j at 2..6, the else branch runs and i is dropped.
						if ((matches[j].startIndex >= matches[i].startIndex && matches[j].startIndex < matches[i].endIndex) || (matches[i].endIndex > matches[j].startIndex && matches[i].endIndex <= matches[j].endIndex))
						{
							if (!droppedIndices.Contains(j))
							{
								droppedIndices.Add(j);
							}
						}
						else if ((matches[i].startIndex >= matches[j].startIndex && matches[i].startIndex < matches[j].endIndex) || (matches[j].endIndex > matches[i].startIndex && matches[j].endIndex <= matches[i].endIndex))
						{
							if (!droppedIndices.Contains(i))
							{
								droppedIndices.Add(i);
							}
							break;
						}
					}
				}
				// Removing from the highest index down keeps the lower indices pointing at the
				// same matches.
				droppedIndices.Sort();
				for (int k = droppedIndices.Count - 1; k >= 0; k--)
				{
					matches.RemoveAt(droppedIndices[k]);
				}
				droppedIndices.Clear();
				matches.Sort((ProfanityMatch x, ProfanityMatch y) => x.startIndex.CompareTo(y.startIndex));
			}
			return matches.ToArray();
		}
		return new ProfanityMatch[0];
	}

	/// <summary>
	/// IndexOf finds only the first occurrence of each list word and compares culture-sensitively.
	/// A partial-list word is weighed against the whole text: in a 10-character text, a 9-character
	/// word (0.9) is MostOfTheWord. An 8-character one (exactly 0.8) only increments
	/// profanityCount, and such hits are recorded from the second on, never the first.
	/// </summary>
	private static void GetProfanityMatches(string text, bool full, bool stopAtFirst, List<ProfanityMatch> matches, ref int profanityCount)
	{
		int length = text.Length;
		float inverseLength = 1f / length;
		string[] words = (full ? profanityWordsFull : profanityWordsPartly);
		for (int i = 0; i < words.Length; i++)
		{
			int startIndex = text.IndexOf(words[i]);
			if (startIndex == -1)
			{
				continue;
			}
			int wordLength = words[i].Length;
			if (full)
			{
				matches.Add(new ProfanityMatch(ProfMatchTypes.Including, startIndex, startIndex + wordLength, words[i]));
				if (stopAtFirst)
				{
					break;
				}
			}
			else if (wordLength * inverseLength > 0.8f)
			{
				matches.Add(new ProfanityMatch(ProfMatchTypes.MostOfTheWord, startIndex, startIndex + wordLength, words[i]));
				if (stopAtFirst)
				{
					break;
				}
			}
			else if (++profanityCount > 1)
			{
				matches.Add(new ProfanityMatch(ProfMatchTypes.MoreThanOne, startIndex, startIndex + wordLength, words[i]));
				if (stopAtFirst)
				{
					break;
				}
			}
		}
	}

	/// <summary>
	/// IsDigit accepts non-ASCII digits, and only ' ' counts as Space, so a tab is Other. "Ab1 é"
	/// gives Numbers, Letters, Space and UnicodeLetters.
	/// </summary>
	private static TextSpec GetTextSpec(string text)
	{
		TextSpec textSpec = TextSpec.None;
		for (int i = 0; i < text.Length; i++)
		{
			if (char.IsDigit(text, i))
			{
				textSpec |= TextSpec.Numbers;
			}
			else if (char.IsLetter(text, i))
			{
				textSpec |= TextSpec.Letters;
				char c = text[i];
				if (c < 97 || c > 122)
				{
					if (c < 65 || c > 90)
					{
						textSpec |= TextSpec.UnicodeLetters;
					}
				}
			}
			else if (text[i] == ' ')
			{
				textSpec |= TextSpec.Space;
			}
			else
			{
				textSpec |= TextSpec.Other;
			}
		}
		return textSpec;
	}

	/// <summary>
	/// Letters, Numbers and Space give "letters between a-z and A-Z, numbers between 0-9 and
	/// spaces". Other and UnicodeLetters alone are not described; with none of the three flags it
	/// returns null, which the messages concatenate as empty text.
	/// </summary>
	private static string GetTextSpecString(TextSpec spec)
	{
		List<string> descriptions = new List<string>();
		if ((spec & TextSpec.Letters) != 0)
		{
			if ((spec & TextSpec.UnicodeLetters) != 0)
			{
				descriptions.Add("letters");
			}
			else
			{
				descriptions.Add("letters between a-z and A-Z");
			}
		}
		if ((spec & TextSpec.Numbers) != 0)
		{
			descriptions.Add("numbers between 0-9");
		}
		if ((spec & TextSpec.Space) != 0)
		{
			descriptions.Add("spaces");
		}
		if (descriptions.Count == 0)
		{
			return null;
		}
		StringBuilder stringBuilder = new StringBuilder();
		for (int i = 0; i < descriptions.Count; i++)
		{
			if (i > 0)
			{
				if (i == descriptions.Count - 1)
				{
					stringBuilder.Append(" and ");
				}
				else
				{
					stringBuilder.Append(", ");
				}
			}
			stringBuilder.Append(descriptions[i]);
		}
		return stringBuilder.ToString();
	}
}
