// Stand-in for Unity's text types: TextMesh, Font with CharacterInfo, TextGenerator with TextGenerationSettings and
// UILineInfo, the text enums, and UnityEngine.UI.Text. Nothing is rasterised. Fonts measure with a fixed model:
// every visible character is half the font size wide and a line is 1.15 times the font size tall (a font's own
// size is 16 pixels, used when a size of 0 is asked for). A TextMesh turns font pixels into world units at
// characterSize / 10 per pixel, which gives its MeshRenderer its bounds.
using System;
using System.Text.RegularExpressions;

namespace UnityEngine
{
	public enum FontStyle { Normal = 0 }

	public enum TextAnchor { UpperLeft = 0, MiddleCenter = 4, LowerLeft = 6 }

	public enum TextAlignment { Left = 0 }

	public enum VerticalWrapMode { Truncate = 0, Overflow = 1 }

	public enum HorizontalWrapMode { Wrap = 0, Overflow = 1 }

	public struct CharacterInfo
	{
		public int advance;
	}

	public struct UILineInfo
	{
		public int height;
	}

	public class Font : Object
	{
		// Used where a text has no font set.
		internal static readonly Font Default = new Font("Arial");

		public Font() { }
		public Font(string name) { this.name = name; }

		internal int fontSize { get { return 16; } }

		// Every glyph is always available, so nothing needs to be put into a texture first.
		public void RequestCharactersInTexture(string characters, int size = 0, FontStyle style = FontStyle.Normal) { }

		public bool GetCharacterInfo(char ch, out CharacterInfo info, int size = 0, FontStyle style = FontStyle.Normal)
		{
			info = default(CharacterInfo);
			if (char.IsControl(ch)) return false;
			info.advance = Advance(ch, size > 0 ? size : fontSize);
			return true;
		}

		internal static int Advance(char ch, int size) { return char.IsControl(ch) ? 0 : (int)Math.Round(size * 0.5f); }
		internal static int LineHeight(int size) { return (int)Math.Round(size * 1.15f); }

		// Width in font pixels of one line; tabs are tabSize spaces wide.
		internal static int LineWidth(string line, int size, int tabSize)
		{
			int width = 0;
			foreach (char ch in line) width += ch == '\t' ? tabSize * Advance(' ', size) : Advance(ch, size);
			return width;
		}

		static readonly Regex s_richTags = new Regex("</?(b|i|color|size|material|quad)(=[^>]*)?>");
		internal static string StripRichText(string text) { return s_richTags.Replace(text, ""); }
	}

	public struct TextGenerationSettings
	{
		public Font font;
		public int fontSize;
		public FontStyle fontStyle;
		public float lineSpacing;
		public VerticalWrapMode verticalOverflow;
		public HorizontalWrapMode horizontalOverflow;
		public bool updateBounds;
	}

	public class TextGenerator
	{
		UILineInfo[] m_lines = new UILineInfo[0];

		// Box of the last populated text: from its top-left corner, right and down.
		public Rect rectExtents { get; private set; }

		// Lines break only at '\n'.
		public bool Populate(string str, TextGenerationSettings settings)
		{
			m_lines = new UILineInfo[0];
			rectExtents = new Rect(0f, 0f, 0f, 0f);
			if (settings.font == null) return false;
			int size = settings.fontSize > 0 ? settings.fontSize : settings.font.fontSize;
			string[] lines = (str ?? "").Split('\n');
			m_lines = new UILineInfo[lines.Length];
			int width = 0, height = 0;
			for (int i = 0; i < lines.Length; i++)
			{
				width = Math.Max(width, Font.LineWidth(lines[i], size, 4));
				m_lines[i].height = (int)Math.Round(Font.LineHeight(size) * settings.lineSpacing);
				height += m_lines[i].height;
			}
			rectExtents = new Rect(0f, -height, width, height);
			return true;
		}

		public UILineInfo[] GetLinesArray() { return (UILineInfo[])m_lines.Clone(); }
	}

	[RequireComponent(typeof(MeshRenderer))]
	public sealed class TextMesh : Component
	{
		[field: SerializeField] public string text { get; set; } = "";
		[field: SerializeField] public Font font { get; set; }
		[field: SerializeField] public int fontSize { get; set; }
		[field: SerializeField] public FontStyle fontStyle { get; set; }
		[field: SerializeField] public float characterSize { get; set; } = 1f;
		[field: SerializeField] public TextAnchor anchor { get; set; }
		[field: SerializeField] public TextAlignment alignment { get; set; }
		[field: SerializeField] public bool richText { get; set; } = true;
		[field: SerializeField] public int tabSize { get; set; } = 4;
		[field: SerializeField] public float lineSpacing { get; set; } = 1f;
		[field: SerializeField] public float offsetZ { get; set; }
		[field: SerializeField] public Color color { get; set; } = Color.white;

		// The text's box in the object's space, placed around the origin by the anchor.
		internal Bounds LocalBounds()
		{
			var f = font ?? Font.Default;
			int size = fontSize > 0 ? fontSize : f.fontSize;
			string shown = text ?? "";
			if (richText) shown = Font.StripRichText(shown);
			float width = 0f, height = 0f;
			if (shown.Length > 0)
			{
				string[] lines = shown.Split('\n');
				foreach (var line in lines) width = Math.Max(width, Font.LineWidth(line, size, tabSize));
				height = Font.LineHeight(size) * (1f + (lines.Length - 1) * lineSpacing);
			}
			float scale = characterSize * 0.1f;
			width *= scale;
			height *= scale;
			int column = (int)anchor % 3, row = (int)anchor / 3;
			float x = width * (0.5f - column * 0.5f);
			float y = height * (row * 0.5f - 0.5f);
			return new Bounds(new Vector3(x, y, offsetZ), new Vector3(width, height, 0f));
		}
	}
}

namespace UnityEngine.UI
{
	public class Text : MonoBehaviour
	{
		[field: SerializeField] public string text { get; set; } = "";
		[field: SerializeField] public Font font { get; set; }
		[field: SerializeField] public FontStyle fontStyle { get; set; }
		[field: SerializeField] public float lineSpacing { get; set; } = 1f;
	}
}
