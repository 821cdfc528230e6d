// Stand-in for Unity's Gizmos and immediate-mode GUI (GUI, GUILayout, GUILayoutOption). Nothing is drawn and there
// is no pointer on these controls: Gizmos keeps its colour, each control hands back the value it was given.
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
		// Set by a control whose value the user changed; nobody changes one here.
		public static bool changed { get; set; }
	}

	public sealed class GUILayoutOption
	{
		internal readonly float width;
		internal GUILayoutOption(float width) { this.width = width; }
	}

	public static class GUILayout
	{
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return value; }
		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) { return value; }
		public static GUILayoutOption Width(float width) { return new GUILayoutOption(width); }
	}
}
