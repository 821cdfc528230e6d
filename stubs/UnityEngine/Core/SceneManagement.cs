// Stand-in for Unity's SceneManager: scenes are registered by the host as code that builds their objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		/// <summary>
		/// Only 0 or 1 here; Unity reports progress between them, holding a scene load awaiting
		/// activation at 0.9.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }
		public int priority { get; set; }
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public struct Scene
	{
		readonly int m_handle;
		internal Scene(int handle) { m_handle = handle; }
		public int handle { get { return m_handle; } }
		public string name { get { return SceneManager.Info(m_handle)?.name; } }
		public int buildIndex { get { return SceneManager.Info(m_handle)?.buildIndex ?? -1; } }
		public bool isLoaded { get { return SceneManager.Info(m_handle) != null; } }
		public static bool operator ==(Scene a, Scene b) { return a.m_handle == b.m_handle; }
		public static bool operator !=(Scene a, Scene b) { return a.m_handle != b.m_handle; }
		public override bool Equals(object o) { return o is Scene s && s.m_handle == m_handle; }
		public override int GetHashCode() { return m_handle; }
	}

	public static class SceneManager
	{
		internal class SceneInfo { public int handle; public string name; public int buildIndex; }
		class Registered { public string name; public int buildIndex; public Action build; }
		class Load { public Registered scene; public LoadSceneMode mode; public AsyncOperation op; }

		internal const int DontDestroyOnLoadHandle = 1;
		static readonly List<Registered> s_registered = new List<Registered>();
		static readonly List<SceneInfo> s_loaded = new List<SceneInfo>();
		static readonly List<Load> s_pending = new List<Load>();
		static int s_nextHandle = 2;
		static int s_activeHandle;

		internal static SceneInfo Info(int handle)
		{
			if (handle == DontDestroyOnLoadHandle) return new SceneInfo { handle = handle, name = "DontDestroyOnLoad", buildIndex = -1 };
			return s_loaded.FirstOrDefault(s => s.handle == handle);
		}

		internal static void Reset()
		{
			s_registered.Clear();
			s_loaded.Clear();
			s_pending.Clear();
			s_nextHandle = 2;
			s_activeHandle = NewScene("Untitled", -1);
			Engine.CurrentSceneHandle = s_activeHandle;
		}

		static int NewScene(string name, int buildIndex)
		{
			var info = new SceneInfo { handle = s_nextHandle++, name = name, buildIndex = buildIndex };
			s_loaded.Add(info);
			return info.handle;
		}

		internal static void Register(string name, int buildIndex, Action build)
		{
			s_registered.RemoveAll(r => r.name == name || r.buildIndex == buildIndex);
			s_registered.Add(new Registered { name = name, buildIndex = buildIndex, build = build });
		}

		public static Scene GetActiveScene() { return new Scene(s_activeHandle); }
		public static Scene GetSceneByName(string name) { var s = s_loaded.FirstOrDefault(i => i.name == name); return new Scene(s?.handle ?? 0); }

		static Registered Find(string name) { return s_registered.FirstOrDefault(r => r.name == name || r.name.EndsWith("/" + name)); }
		static Registered Find(int index) { return s_registered.FirstOrDefault(r => r.buildIndex == index); }

		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
		public static void LoadScene(string sceneName, LoadSceneMode mode) { Queue(Find(sceneName), sceneName, mode); }
		public static void LoadScene(int sceneBuildIndex) { LoadScene(sceneBuildIndex, LoadSceneMode.Single); }
		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { Queue(Find(sceneBuildIndex), sceneBuildIndex.ToString(), mode); }
		public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return Queue(Find(sceneName), sceneName, mode); }
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single); }
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) { return Queue(Find(sceneBuildIndex), sceneBuildIndex.ToString(), mode); }

		static AsyncOperation Queue(Registered scene, string asked, LoadSceneMode mode)
		{
			if (scene == null)
			{
				Debug.LogError("Scene '" + asked + "' couldn't be loaded because it has not been added to the build settings");
				return null;
			}
			var op = new AsyncOperation();
			s_pending.Add(new Load { scene = scene, mode = mode, op = op });
			return op;
		}

		// Runs the loads asked for in an earlier frame: a single load replaces every scene but DontDestroyOnLoad.
		internal static void ProcessLoads()
		{
			var loads = s_pending.ToArray();
			s_pending.Clear();
			foreach (var load in loads)
			{
				if (load.mode == LoadSceneMode.Single)
				{
					foreach (var s in s_loaded.ToArray()) Engine.DestroyScene(s.handle);
					s_loaded.Clear();
				}
				int handle = NewScene(load.scene.name, load.scene.buildIndex);
				if (load.mode == LoadSceneMode.Single) s_activeHandle = handle;
				Build(handle, load.scene.build);
				load.op.isDone = true;
			}
		}

		// Builds a scene's objects, then wakes them all at once as a scene load does.
		internal static void Build(int handle, Action build)
		{
			int previous = Engine.CurrentSceneHandle;
			var before = new HashSet<GameObject>(Engine.LiveObjects());
			Engine.CurrentSceneHandle = handle;
			Engine.DeferAwake++;
			try { build(); }
			finally
			{
				Engine.DeferAwake--;
				Engine.CurrentSceneHandle = previous == handle ? handle : s_activeHandle;
			}
			// Every root the build made wakes, those it sent to DontDestroyOnLoad too.
			foreach (var go in Engine.LiveObjects().Where(g => g.transform.parent == null && !before.Contains(g)).ToArray()) Engine.Activate(go);
		}
	}
}
