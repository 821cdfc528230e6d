// Stand-in for Unity's on-screen keyboard (TouchScreenKeyboard, TouchScreenKeyboardType), UnityEngine.iOS.Device,
// UnityEngine.EventSystems.EventSystem and the UnityEngine.Analytics namespace. The machine is not an iOS device, so
// Device.generation is Unknown. The event system has no UI to hit (there is no Canvas here), so the pointer is never
// over a UI object. A keyboard keeps its text; the host types through its internal members.
namespace UnityEngine
{
	public enum TouchScreenKeyboardType { Default = 0, ASCIICapable = 1 }

	public class TouchScreenKeyboard
	{
		bool m_active;

		TouchScreenKeyboard(string text) { this.text = text ?? ""; m_active = true; }

		// The keyboard opened last; the host types into it.
		internal static TouchScreenKeyboard Current { get; private set; }

		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default, bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false)
		{
			if (Current != null) Current.m_active = false;
			Current = new TouchScreenKeyboard(text);
			return Current;
		}

		public string text { get; set; }

		// Setting false closes the keyboard without confirming.
		public bool active
		{
			get { return m_active; }
			set { m_active = value; }
		}

		// True once the text was confirmed with the keyboard's Done key.
		public bool done { get; private set; }

		// The Done key: the text is confirmed and the keyboard closes.
		internal void Submit()
		{
			if (!m_active) return;
			done = true;
			m_active = false;
		}

		internal static void Reset() { Current = null; }
	}
}

namespace UnityEngine.iOS
{
	public enum DeviceGeneration { Unknown = 0 }

	public static class Device
	{
		public static DeviceGeneration generation { get { return DeviceGeneration.Unknown; } }
	}
}

namespace UnityEngine.EventSystems
{
	public class EventSystem : MonoBehaviour
	{
		public static EventSystem current { get; set; }

		public bool IsPointerOverGameObject() { return false; }

		internal override void EngineOnEnable() { if (current == null) current = this; }
		internal override void EngineOnDisable() { if (current == this) current = null; }
	}
}

namespace UnityEngine.Analytics
{
	// Only the namespace is named (in a using line); a namespace needs a type to be seen from another assembly.
	internal static class NamespacePlaceholder
	{
	}
}
