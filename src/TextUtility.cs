using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Text helpers for TextMesh labels: cropping and word-wrapping measured with the font's character
/// advances, and closing rich-text tags. Rich-text tags take no width.
/// </summary>
public static class TextUtility
{
	/// <summary>
	/// The rich-text tags that CloseOpenTags closes and that take no width.
	/// </summary>
	static readonly string[] TagNames = { "b", "i", "color", "size", "material" };

	/// <summary>
	/// The longest start of the text that fits in maxWidth. Without a font nothing is measured.
	/// </summary>
	public static string CropText(Font font, string text, float maxWidth)
	{
		if (font == null || string.IsNullOrEmpty(text))
		{
			return text;
		}

		int end = 0;
		float width = 0f;
		while (end < text.Length)
		{
			width += GetCharacterWidth(font, text[end]);
			if (width > maxWidth)
			{
				break;
			}
			end++;
		}
		return text.Substring(0, end);
	}

	/// <summary>
	/// The longest run of the text that fits in maxWidth and keeps the characters before
	/// caretIndex in view: it reaches back from the caret as far as it fits, then forward.
	/// </summary>
	public static string CropText(Font font, string text, int caretIndex, float maxWidth)
	{
		if (font == null || string.IsNullOrEmpty(text))
		{
			return text;
		}

		int end = Mathf.Clamp(caretIndex, 0, text.Length);
		int start = end;
		float width = 0f;

		while (start > 0)
		{
			float charWidth = GetCharacterWidth(font, text[start - 1]);
			if (width + charWidth > maxWidth)
			{
				break;
			}
			width += charWidth;
			start--;
		}

		while (end < text.Length)
		{
			float charWidth = GetCharacterWidth(font, text[end]);
			if (width + charWidth > maxWidth)
			{
				break;
			}
			width += charWidth;
			end++;
		}

		return text.Substring(start, end - start);
	}

	/// <summary>
	/// Word-wraps the text with '\n' so no line is wider than maxLineWidth; existing line breaks
	/// stay, and a word wider than a line is split. A width of zero or less, or no font, leaves
	/// the lines as they are. Null gives an empty string.
	/// </summary>
	public static string GetSafeMessage(Font font, float maxLineWidth, string text)
	{
		if (text == null)
		{
			return string.Empty;
		}
		if (font == null || maxLineWidth <= 0f)
		{
			return text;
		}

		StringBuilder result = new StringBuilder();
		string[] paragraphs = text.Replace("\r\n", "\n").Split('\n');
		float spaceWidth = GetCharacterWidth(font, ' ');

		for (int p = 0; p < paragraphs.Length; p++)
		{
			if (p > 0)
			{
				result.Append('\n');
			}

			string[] words = paragraphs[p].Split(' ');
			float lineWidth = 0f;
			bool lineEmpty = true;

			for (int w = 0; w < words.Length; w++)
			{
				string word = words[w];
				float wordWidth = MeasureWidth(font, word);

				if (!lineEmpty && lineWidth + spaceWidth + wordWidth > maxLineWidth)
				{
					result.Append('\n');
					lineWidth = 0f;
					lineEmpty = true;
				}
				else if (!lineEmpty)
				{
					result.Append(' ');
					lineWidth += spaceWidth;
				}

				if (wordWidth > maxLineWidth)
				{
					// Too wide for any line: broken where the line is full.
					int i = 0;
					while (i < word.Length)
					{
						int tagLength = GetTagLength(word, i);
						if (tagLength > 0)
						{
							result.Append(word, i, tagLength);
							i += tagLength;
							continue;
						}
						float charWidth = GetCharacterWidth(font, word[i]);
						if (!lineEmpty && lineWidth + charWidth > maxLineWidth)
						{
							result.Append('\n');
							lineWidth = 0f;
						}
						result.Append(word[i]);
						lineWidth += charWidth;
						lineEmpty = false;
						i++;
					}
				}
				else
				{
					result.Append(word);
					lineWidth += wordWidth;
					lineEmpty = false;
				}
			}
		}

		return result.ToString();
	}

	/// <summary>
	/// Appends the closing tags of rich-text tags left open, innermost first, e.g.
	/// "&lt;b&gt;&lt;color=red&gt;hi" becomes "&lt;b&gt;&lt;color=red&gt;hi&lt;/color&gt;&lt;/b&gt;".
	/// Closing tags without an opening tag are left as they are.
	/// </summary>
	public static string CloseOpenTags(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return text;
		}

		List<string> open = new List<string>();
		int i = 0;
		while (i < text.Length)
		{
			int tagLength = GetTagLength(text, i);
			if (tagLength > 0)
			{
				string name = GetTagName(text, i, tagLength);
				if (text[i + 1] == '/')
				{
					int index = open.LastIndexOf(name);
					if (index >= 0)
					{
						open.RemoveRange(index, open.Count - index);
					}
				}
				else
				{
					open.Add(name);
				}
				i += tagLength;
			}
			else
			{
				i++;
			}
		}

		if (open.Count == 0)
		{
			return text;
		}

		StringBuilder result = new StringBuilder(text);
		for (int n = open.Count - 1; n >= 0; n--)
		{
			result.Append("</").Append(open[n]).Append('>');
		}
		return result.ToString();
	}

	/// <summary>
	/// The width of the text with the font's advances, leaving out rich-text tags.
	/// </summary>
	static float MeasureWidth(Font font, string text)
	{
		float width = 0f;
		int i = 0;
		while (i < text.Length)
		{
			int tagLength = GetTagLength(text, i);
			if (tagLength > 0)
			{
				i += tagLength;
				continue;
			}
			width += GetCharacterWidth(font, text[i]);
			i++;
		}
		return width;
	}

	/// <summary>
	/// The advance of one character, as LocalizationTargets measures it; control characters and
	/// characters the font lacks have none.
	/// </summary>
	static float GetCharacterWidth(Font font, char character)
	{
		CharacterInfo info;
		if (!char.IsControl(character) && font.GetCharacterInfo(character, out info, 0, FontStyle.Normal))
		{
			return info.advance;
		}
		return 0f;
	}

	/// <summary>
	/// The length of the known rich-text tag that starts at index, or 0 if none does.
	/// </summary>
	static int GetTagLength(string text, int index)
	{
		if (text[index] != '<')
		{
			return 0;
		}
		int close = text.IndexOf('>', index + 1);
		if (close < 0)
		{
			return 0;
		}
		int length = close - index + 1;
		string name = GetTagName(text, index, length);
		if (System.Array.IndexOf(TagNames, name) < 0)
		{
			return 0;
		}
		// Only an opening tag may carry a value, as in <color=#ff0000ff>.
		bool closing = text[index + 1] == '/';
		int nameEnd = index + (closing ? 2 : 1) + name.Length;
		if (nameEnd != close && (closing || text[nameEnd] != '='))
		{
			return 0;
		}
		return length;
	}

	/// <summary>
	/// The name of the tag at index: the letters after '&lt;' or '&lt;/' up to '=' or '&gt;'.
	/// </summary>
	static string GetTagName(string text, int index, int length)
	{
		int start = index + 1;
		if (start < index + length && text[start] == '/')
		{
			start++;
		}
		int end = start;
		while (end < index + length - 1 && text[end] != '=')
		{
			end++;
		}
		return text.Substring(start, end - start);
	}
}
