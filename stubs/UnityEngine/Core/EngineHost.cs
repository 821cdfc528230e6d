// The stand-in engine's host API: what Unity's player does for a game, done here by a start program or a test.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineHost
	{
		public struct LogEntry
		{
			public readonly LogType type;
			public readonly string message;
			public LogEntry(LogType type, string message) { this.type = type; this.message = message; }
			public override string ToString() { return type + ": " + message; }
		}

		public static readonly List<LogEntry> Log = new List<LogEntry>();
		public static bool EchoLog = true;
		public static string DataPath { get; private set; } = DefaultDataPath();
		public static float FrameTime = 1f / 30f;
		/// Counts the engine's starts: a library stand-in that keeps state in memory starts afresh when it changes.
		public static int Generation { get; private set; }

		static string DefaultDataPath()
		{
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "game-data");
		}

		/// Starts the engine afresh: no objects, no scenes, time at zero, Random seeded so runs repeat; data (prefs,
		/// saves) kept in dataPath.
		public static void Reset(string dataPath = null)
		{
			Generation++;
			Engine.Reset();
			Time.Reset();
			Input.Reset();
			Resources.Reset();
			PlayerPrefs.Reset();
			Log.Clear();
			Application.isQuitting = false;
			Application.platform = RuntimePlatform.Android;
			Application.systemLanguage = SystemLanguage.English;
			Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			Application.targetFrameRate = -1;
			Screen.width = 1280;
			Screen.height = 720;
			Screen.fullScreen = false;
			Screen.dpi = 160f;
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
			Cursor.visible = true;
			SystemInfo.deviceModel = "Stand-in Device";
			SystemInfo.deviceType = DeviceType.Handheld;
			SystemInfo.systemMemorySize = 2048;
			TouchScreenKeyboard.Reset();
			Random.InitState(1);
			DataPath = dataPath ?? DefaultDataPath();
			SceneManager.Reset();
		}

		public static void SetScreen(int width, int height) { Screen.width = width; Screen.height = height; }

		/// Registers a scene that LoadScene builds by running build.
		public static void RegisterScene(string name, int buildIndex, Action build) { SceneManager.Register(name, buildIndex, build); }

		/// Builds objects into the active scene and wakes them as a scene load does (fields set in build are seen by Awake).
		public static void BuildScene(Action build) { SceneManager.Build(SceneManager.GetActiveScene().handle, build); }

		/// Builds a prefab: every GameObject created by build is kept out of the scene until instantiated.
		public static GameObject CreatePrefab(Func<GameObject> build)
		{
			bool previous = Engine.BuildingPrefab;
			Engine.BuildingPrefab = true;
			try { return build(); }
			finally { Engine.BuildingPrefab = previous; }
		}

		public static void RegisterResource(string path, Object asset) { Resources.Register(path, asset); }

		/// Runs one frame.
		public static void Step() { Engine.Frame(FrameTime); }
		public static void Step(int frames) { for (int i = 0; i < frames && !Application.isQuitting; i++) Step(); }
		public static void StepSeconds(float seconds) { Step(Mathf.CeilToInt(seconds / FrameTime - 1e-4f)); }
		/// Runs frames until the condition holds or the time runs out; true when it held.
		public static bool StepUntil(Func<bool> condition, float maxSeconds = 30f)
		{
			for (float t = 0f; t < maxSeconds && !Application.isQuitting; t += FrameTime)
			{
				if (condition()) return true;
				Step();
			}
			return condition();
		}

		public static void Quit() { Application.Quit(); }
		public static void Pause(bool paused) { Engine.Broadcast("OnApplicationPause", paused); }

		// ---- input: each call queues frames of input that the next frames take in order ----

		public static void PressKey(KeyCode key)
		{
			Input.Pending.Enqueue(() => Input.Press(key));
			Input.Pending.Enqueue(() => Input.Release(key));
		}

		public static void Tap(Vector2 position) { Drag(new[] { position }, new[] { position }, 0); }
		public static void Drag(Vector2 from, Vector2 to, int moveFrames) { Drag(new[] { from }, new[] { to }, moveFrames); }

		/// Puts one finger per start point down, moves them to the end points over moveFrames frames, and lifts them.
		public static void Drag(Vector2[] from, Vector2[] to, int moveFrames)
		{
			Input.Pending.Enqueue(() => { for (int f = 0; f < from.Length; f++) Input.SetTouch(f, TouchPhase.Began, from[f]); });
			for (int i = 1; i <= moveFrames; i++)
			{
				float k = (float)i / moveFrames;
				Input.Pending.Enqueue(() => { for (int f = 0; f < from.Length; f++) Input.SetTouch(f, TouchPhase.Moved, Vector2.Lerp(from[f], to[f], k)); });
			}
			Input.Pending.Enqueue(() => { for (int f = 0; f < from.Length; f++) Input.SetTouch(f, TouchPhase.Ended, to[f]); });
		}
	}
}
