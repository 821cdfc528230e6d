/*
 * Components that show localized text and re-fetch it when the language changes.
 * LocalizedTextBehaviour compares Localization.LastLocalizationChange with its own stamp every
 * frame and hands new text to a subclass, which pushes it into a UI Text or a TextMesh.
 * LocalizedUIText also carries helpers that measure text with TextGenerator and break lines at
 * whitespace to fit a width.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public abstract class LocalizedTextBehaviour : MonoBehaviour
{
	[SerializeField]
	private string sourceText;

	public bool IsMultiLine;

	private System.DateTime lastTextUpdate = System.DateTime.MinValue;

	public string SourceText
	{
		get
		{
			return sourceText;
		}
		set
		{
			sourceText = value;
			UpdateLocalizedText();
		}
	}

	public string LocalizedText { get; private set; }

	protected abstract void LocalizedTextUpdate(string newText);

	/// <summary>
	/// The fetch is skipped if one already succeeded, for example when SourceText was assigned
	/// before Start with a table loaded.
	/// </summary>
	protected void Start()
	{
		if (lastTextUpdate == System.DateTime.MinValue)
		{
			UpdateLocalizedText();
		}
	}

	protected void Update()
	{
		if (System.DateTime.Compare(Localization.LastLocalizationChange, lastTextUpdate) > 0)
		{
			UpdateLocalizedText();
		}
	}

	/// <summary>
	/// The stamp advances only once a table has been installed, so text fetched earlier is fetched
	/// again on the next change. It is set to Now, which is later than the change stamp, so Update
	/// stays idle until SetDB runs again.
	/// </summary>
	private void UpdateLocalizedText()
	{
		string localizedText = Localization.LT(sourceText, IsMultiLine);
		LocalizedText = localizedText;
		if (Localization.LocalizationInitialized)
		{
			lastTextUpdate = System.DateTime.Now;
		}
		LocalizedTextUpdate(LocalizedText);
	}
}

[AddComponentMenu("Localization/Localized UI Text")]
internal class LocalizedUIText : LocalizedTextBehaviour
{
	protected Text uiText;

	private TextGenerationSettings textMeasurementSettings;

	private TextGenerator lineHeightMeasureGenerator;

	private TextGenerator textExtentsMeasureGenerator;

	protected TextAnchor alignmentBeforeRtl = TextAnchor.LowerLeft;

	private char[] NewLineSeparators = new char[1]
	{
		'\n'
	};

	private static string LineHeightMeasurementString = "Line Height Measurement";

	protected void Awake()
	{
		uiText = GetComponent<Text>();
		textMeasurementSettings = default(TextGenerationSettings);
		lineHeightMeasureGenerator = new TextGenerator();
		textExtentsMeasureGenerator = new TextGenerator();
	}

	/// <summary>
	/// The text is assigned only when it differs, so unchanged text leaves the Text component
	/// untouched.
	/// </summary>
	protected override void LocalizedTextUpdate(string newText)
	{
		if (!(uiText == null) && !(uiText.text == newText))
		{
			uiText.text = newText;
		}
	}

	/// <summary>
	/// Reuses one settings struct holding the Text's font settings with wrapping and clipping
	/// turned off, so the generator reports the natural size of the text in rectExtents.
	/// </summary>
	private TextGenerationSettings GetSettingsForMeasurement(int fontSize)
	{
		textMeasurementSettings.font = uiText.font;
		textMeasurementSettings.fontSize = fontSize;
		textMeasurementSettings.fontStyle = uiText.fontStyle;
		textMeasurementSettings.lineSpacing = uiText.lineSpacing;
		textMeasurementSettings.verticalOverflow = VerticalWrapMode.Overflow;
		textMeasurementSettings.horizontalOverflow = HorizontalWrapMode.Overflow;
		textMeasurementSettings.updateBounds = true;
		return textMeasurementSettings;
	}

	/// <summary>
	/// Returns the height of the first line of a sample string; if the generator yields no lines,
	/// it falls back to fontSize times lineSpacing, e.g. 20 × 1.2 = 24.
	/// </summary>
	private float GetLineHeight(int fontSize)
	{
		float result = 0f;
		TextGenerationSettings settingsForMeasurement = GetSettingsForMeasurement(fontSize);
		lineHeightMeasureGenerator.Populate(LineHeightMeasurementString, settingsForMeasurement);
		UILineInfo[] linesArray = lineHeightMeasureGenerator.GetLinesArray();
		if (linesArray != null && linesArray.Length > 0)
		{
			result = linesArray[0].height;
		}
		else
		{
			result = fontSize * uiText.lineSpacing;
		}
		return result;
	}

	private float MeasureLineWidth(string line, int fontSize, TextGenerationSettings generatorSettings)
	{
		float result = 0f;
		textExtentsMeasureGenerator.Populate(line, generatorSettings);
		result = textExtentsMeasureGenerator.rectExtents.width;
		return result;
	}

	/// <summary>
	/// Returns the glyph advance at the given size; control characters and glyphs the font cannot
	/// supply give 0.
	/// </summary>
	private float GetCharacterWidth(char character, int fontSize)
	{
		float result = 0f;
		if (!char.IsControl(character) && uiText.font.GetCharacterInfo(character, out var info, fontSize, uiText.fontStyle))
		{
			result = info.advance;
		}
		return result;
	}

	private bool IsLineEnding(char character)
	{
		return character == '\n';
	}

	/// <summary>
	/// Splits on '\n', strips a trailing '\r', then shortens each too-wide line at its last
	/// whitespace until it fits or no break is left. The rest, starting with that whitespace, is
	/// inserted as the next line. If "aa bb cc" is too wide but "aa bb" fits, it emits "aa bb" plus
	/// a newline, then handles " cc". A line without whitespace is emitted whole even if too wide,
	/// and every emitted line ends with '\n'.
	/// </summary>
	private string AutoWrapText(string text, int fontSize, float maxWidth)
	{
		uiText.font.RequestCharactersInTexture(text, fontSize, uiText.fontStyle);
		string[] source = text.Split(NewLineSeparators, StringSplitOptions.None);
		List<string> lines = new List<string>(source);
		for (int i = 0; i < lines.Count; i++)
		{
			string line = lines[i];
			int length = line.Length;
			if (length > 0 && line[length - 1] == '\r')
			{
				lines[i] = line.Remove(length - 1);
			}
		}
		TextGenerationSettings settingsForMeasurement = GetSettingsForMeasurement(fontSize);
		StringBuilder stringBuilder = new StringBuilder(text.Length);
		for (int j = 0; j < lines.Count; j++)
		{
			string fitted = lines[j];
			int breakIndex = 0;
			bool noBreakLeft = false;
			while (MeasureLineWidth(fitted, fontSize, settingsForMeasurement) > maxWidth && !noBreakLeft)
			{
				if (fitted.Length <= 1)
				{
					noBreakLeft = true;
				}
				for (int index = fitted.Length - 1; index > 0; index--)
				{
					if (char.IsWhiteSpace(fitted[index]))
					{
						fitted = fitted.Substring(0, index);
						breakIndex = index;
						break;
					}
					if (index == 1)
					{
						noBreakLeft = true;
					}
				}
			}
			if (breakIndex != 0)
			{
				string wrapped = fitted.Substring(0, breakIndex);
				stringBuilder.Append(wrapped);
				stringBuilder.Append('\n');
				string remainder = lines[j].Substring(breakIndex, lines[j].Length - breakIndex);
				lines.Insert(j + 1, remainder);
			}
			else
			{
				stringBuilder.Append(fitted);
				stringBuilder.Append('\n');
			}
		}
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Gives the size of the unwrapped text, since the settings turn overflow on for both axes.
	/// </summary>
	private Vector2 MeasureAutoWrapText(string text, int fontSize)
	{
		TextGenerationSettings settingsForMeasurement = GetSettingsForMeasurement(fontSize);
		textExtentsMeasureGenerator.Populate(text, settingsForMeasurement);
		float width = textExtentsMeasureGenerator.rectExtents.width;
		float height = textExtentsMeasureGenerator.rectExtents.height;
		return new Vector2(width, height);
	}
}

public class LocalizedTextMesh : LocalizedTextBehaviour
{
	protected TextMesh textMesh;

	protected BadaTextMesh badaTextMesh;

	protected void Awake()
	{
		textMesh = GetComponent<TextMesh>();
		badaTextMesh = GetComponent<BadaTextMesh>();
	}

	/// <summary>
	/// A TextMesh is set every time; the BadaTextMesh, when present, gets the text and a
	/// RegenerateMesh call only when its text differs.
	/// </summary>
	protected override void LocalizedTextUpdate(string newText)
	{
		if (textMesh != null)
		{
			textMesh.text = newText;
		}
		if (badaTextMesh != null && badaTextMesh.text.CompareTo(newText) != 0)
		{
			badaTextMesh.text = newText;
			badaTextMesh.RegenerateMesh();
		}
	}
}
