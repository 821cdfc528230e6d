// Stand-in for Unity's Input: keys, mouse and touches fed by EngineHost a frame at a time.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0, Space = 32, Escape = 27,
		Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259,
		RightArrow = 275, LeftArrow = 276, PageUp = 280, PageDown = 281,
		Mouse0 = 323
	}

	public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
		public int tapCount { get; set; }
		public float deltaTime { get; set; }
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>(), s_down = new HashSet<KeyCode>(), s_up = new HashSet<KeyCode>();
		static Touch[] s_touches = new Touch[0];
		static Vector3 s_mousePosition;
		// Each queued entry is the input of one frame, applied when that frame begins.
		internal static readonly Queue<Action> Pending = new Queue<Action>();

		public static Vector3 mousePosition { get { return s_mousePosition; } }
		public static bool GetKey(KeyCode key) { return s_held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return s_down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return s_up.Contains(key); }
		public static bool GetMouseButton(int button) { return s_held.Contains(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return s_down.Contains(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return s_up.Contains(KeyCode.Mouse0 + button); }
		public static int touchCount { get { return s_touches.Length; } }
		public static Touch[] touches { get { return (Touch[])s_touches.Clone(); } }
		public static Touch GetTouch(int index) { return s_touches[index]; }

		internal static void Reset()
		{
			s_held.Clear(); s_down.Clear(); s_up.Clear();
			s_touches = new Touch[0];
			s_mousePosition = Vector3.zero;
			Pending.Clear();
		}

		internal static void BeginFrame()
		{
			s_down.Clear();
			s_up.Clear();
			s_touches = s_touches.Where(t => t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled)
				.Select(t => { t.phase = TouchPhase.Stationary; t.deltaPosition = Vector2.zero; return t; }).ToArray();
			if (Pending.Count > 0) Pending.Dequeue()();
		}

		internal static void Press(KeyCode key) { s_held.Add(key); s_down.Add(key); }
		internal static void Release(KeyCode key) { s_held.Remove(key); s_up.Add(key); }

		// Sets one finger for this frame; finger 0 also drives the mouse, as on a touch device.
		internal static void SetTouch(int fingerId, TouchPhase phase, Vector2 position)
		{
			var list = s_touches.ToList();
			int i = list.FindIndex(t => t.fingerId == fingerId);
			// tapCount is always 1 in this stub, while Unity counts quick repeated taps at the
			// same place.
			var touch = i >= 0 ? list[i] : new Touch { fingerId = fingerId, position = position, tapCount = 1 };
			touch.deltaPosition = position - touch.position;
			touch.position = position;
			touch.phase = phase;
			touch.deltaTime = Time.deltaTime;
			if (i >= 0) list[i] = touch; else list.Add(touch);
			s_touches = list.ToArray();
			if (fingerId != 0) return;
			s_mousePosition = position;
			if (phase == TouchPhase.Began) Press(KeyCode.Mouse0);
			else if (phase == TouchPhase.Ended || phase == TouchPhase.Canceled) Release(KeyCode.Mouse0);
		}
	}
}
