// Stand-in for Unity's Gizmos and immediate-mode GUI (GUI, GUILayout, GUILayoutOption). Nothing is drawn: Gizmos keeps
// its colour; GUILayout lays its controls out as IMGUI's automatic layout does and answers a mouse press on them.
namespace UnityEngine
{
	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawSphere(Vector3 center, float radius) { }
	}

	public static class GUI
	{
		// Set by a control whose value the user changed; the engine clears it before each OnGUI call.
		public static bool changed { get; set; }
	}

	public sealed class GUILayoutOption
	{
		internal readonly float width;
		internal GUILayoutOption(float width) { this.width = width; }
	}

	// Each OnGUI call lays out from the screen's top-left corner (GUI y runs down): controls stack downwards, side by
	// side between BeginHorizontal and EndHorizontal, a row high and as wide as GUILayout.Width or a default.
	public static class GUILayout
	{
		const float RowHeight = 20f, DefaultWidth = 100f;
		static Vector2 s_next;
		static bool s_horizontal;

		internal static void BeginOnGUI()
		{
			s_next = Vector2.zero;
			s_horizontal = false;
			GUI.changed = false;
		}

		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { s_horizontal = true; }
		public static void EndHorizontal() { s_horizontal = false; s_next = new Vector2(0f, s_next.y + RowHeight); }

		public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
		{
			return Pressed(options, out _) ? !value : value;
		}

		// A press sets the value from where it falls along the slider.
		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
		{
			return Pressed(options, out float along) ? Mathf.Lerp(leftValue, rightValue, along) : value;
		}

		public static GUILayoutOption Width(float width) { return new GUILayoutOption(width); }

		// Places the next control; true (and GUI.changed) when mouse button 0 went down inside it this frame, with how
		// far along its width (0 to 1) the press fell.
		static bool Pressed(GUILayoutOption[] options, out float along)
		{
			var rect = new Rect(s_next.x, s_next.y, options.Length > 0 ? options[0].width : DefaultWidth, RowHeight);
			if (s_horizontal) s_next.x += rect.width; else s_next.y += RowHeight;
			Vector3 mouse = Input.mousePosition;
			along = (mouse.x - rect.x) / rect.width;
			if (!Input.GetMouseButtonDown(0) || !rect.Contains(new Vector2(mouse.x, Screen.height - mouse.y))) return false;
			GUI.changed = true;
			return true;
		}
	}
}
