// Stand-in for Unity's player loop: object registry, script messages, activation, destruction and the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	internal static class Engine
	{
		internal class InvokeEntry { public string method; public float time; public float repeat; }

		static readonly List<GameObject> s_objects = new List<GameObject>();
		static readonly List<KeyValuePair<Object, float>> s_destroyQueue = new List<KeyValuePair<Object, float>>();
		internal static int CurrentSceneHandle;
		internal static bool BuildingPrefab;
		internal static int DeferAwake;
		static float s_fixedAccumulator;

		internal static void Reset()
		{
			// The objects of the previous run are destroyed, as they are when the player quits.
			foreach (var go in s_objects.Where(g => !g.m_destroyed && g.transform.m_parent == null).ToArray()) DestroyNow(go);
			s_objects.Clear();
			s_destroyQueue.Clear();
			s_fixedAccumulator = 0f;
			BuildingPrefab = false;
			DeferAwake = 0;
		}

		internal static IEnumerable<GameObject> LiveObjects() { return s_objects.Where(g => !g.m_destroyed).ToArray(); }
		internal static void Register(GameObject go) { s_objects.Add(go); }

		// ---- activation -------------------------------------------------------------------------------------

		static bool Live(GameObject go) { return !go.m_isPrefab && !go.m_destroyed && DeferAwake == 0; }

		internal static void OnComponentAdded(Component c)
		{
			var go = c.m_gameObject;
			if (!Live(go) || !go.activeInHierarchy) return;
			AwakeAndEnable(c);
		}

		static void AwakeAndEnable(Component c)
		{
			if (c.m_destroyed) return;
			if (!c.m_awoken)
			{
				c.m_awoken = true;
				if (c is MonoBehaviour) Cloner.FillSerialized(c, 0);
				c.EngineAwake();
				Call(c, "Awake");
			}
			if (c.m_destroyed || !c.m_gameObject.activeInHierarchy) return;
			if (c.IsEnabledForMessages && !c.m_enableCalled)
			{
				c.m_enableCalled = true;
				c.EngineOnEnable();
				Call(c, "OnEnable");
				if (!c.m_started) c.m_startPending = true;
			}
		}

		static void Disable(Component c)
		{
			if (!c.m_enableCalled) return;
			c.m_enableCalled = false;
			c.EngineOnDisable();
			Call(c, "OnDisable");
		}

		// Activates (Awake/OnEnable) every component of the subtree that is active in the hierarchy.
		internal static void Activate(GameObject go)
		{
			if (!go.m_activeSelf || go.m_destroyed) return;
			// The engine's own components are ready before the scripts' Awake, as in Unity.
			foreach (var c in go.m_components.ToArray()) if (!(c is MonoBehaviour)) AwakeAndEnable(c);
			foreach (var c in go.m_components.ToArray()) if (c is MonoBehaviour) AwakeAndEnable(c);
			foreach (var child in go.transform.m_children.ToArray()) Activate(child.m_gameObject);
		}

		static void Deactivate(GameObject go)
		{
			if (!go.m_activeSelf) return;
			foreach (var c in go.m_components.ToArray())
			{
				Disable(c);
				if (c is MonoBehaviour mb) foreach (var co in mb.m_coroutines.ToArray()) co.Stop();
			}
			foreach (var child in go.transform.m_children.ToArray()) Deactivate(child.m_gameObject);
		}

		internal static void OnActiveChanged(GameObject go, bool wasActive)
		{
			if (!Live(go)) return;
			bool now = go.activeInHierarchy;
			if (now && !wasActive) Activate(go);
			else if (!now && wasActive)
			{
				// activeSelf is kept: a move under an inactive parent leaves it true.
				bool self = go.m_activeSelf;
				go.m_activeSelf = true;
				Deactivate(go);
				go.m_activeSelf = self;
			}
		}

		internal static void OnParentChanged(Transform t, bool wasActive)
		{
			var go = t.m_gameObject;
			if (t.m_parent != null && t.m_parent.m_gameObject.m_isPrefab && !go.m_isPrefab)
			{
				SetPrefab(go);
				return;
			}
			if (t.m_parent != null) SetScene(go, t.m_parent.m_gameObject.m_sceneHandle);
			OnActiveChanged(go, wasActive);
		}

		static void SetPrefab(GameObject go)
		{
			go.m_isPrefab = true;
			s_objects.Remove(go);
			foreach (var c in go.transform.m_children) SetPrefab(c.m_gameObject);
		}

		internal static void SetScene(GameObject go, int handle)
		{
			go.m_sceneHandle = handle;
			foreach (var c in go.transform.m_children) SetScene(c.m_gameObject, handle);
		}

		internal static void OnBehaviourEnabledChanged(Behaviour b)
		{
			var go = b.m_gameObject;
			if (go == null || !Live(go) || !go.activeInHierarchy || !b.m_awoken) return;
			if (b.enabled) AwakeAndEnable(b);
			else Disable(b);
		}

		internal static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? (target as Component)?.gameObject;
			if (go == null) return;
			SetScene(go.transform.root.gameObject, SceneManager.DontDestroyOnLoadHandle);
		}

		// ---- destruction ------------------------------------------------------------------------------------

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			s_destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.m_destroyed) return;
			if (obj is GameObject go)
			{
				if (go.activeInHierarchy && Live(go)) { Deactivate(go); }
				DestroyTree(go);
				if (go.transform.m_parent != null) go.transform.m_parent.m_children.Remove(go.transform);
				go.transform.m_parent = null;
			}
			else if (obj is Component c)
			{
				// Destroying a Transform here destroys its whole GameObject, while Unity refuses
				// it and logs an error.
				if (c is Transform) { DestroyNow(c.m_gameObject); return; }
				Disable(c);
				if (c is MonoBehaviour mb) foreach (var co in mb.m_coroutines.ToArray()) co.Stop();
				if (c.m_awoken) Call(c, "OnDestroy");
				c.EngineDestroy();
				c.m_destroyed = true;
				c.m_gameObject.m_components.Remove(c);
			}
			else obj.m_destroyed = true;
		}

		static void DestroyTree(GameObject go)
		{
			foreach (var c in go.m_components.ToArray())
			{
				if (c.m_awoken) Call(c, "OnDestroy");
				c.EngineDestroy();
				if (c is MonoBehaviour mb) foreach (var co in mb.m_coroutines.ToArray()) co.Stop();
				c.m_destroyed = true;
			}
			go.m_destroyed = true;
			s_objects.Remove(go);
			foreach (var child in go.transform.m_children.ToArray()) DestroyTree(child.m_gameObject);
		}

		// Destroys every object of the scenes that a single scene load replaces.
		internal static void DestroyScene(int handle)
		{
			foreach (var go in s_objects.Where(g => g.m_sceneHandle == handle && g.transform.m_parent == null).ToArray())
				DestroyNow(go);
		}

		// ---- messages ---------------------------------------------------------------------------------------

		internal static void Call(Component c, string message)
		{
			if (!(c is MonoBehaviour mb)) return;
			var m = MessageCache.Find(c.GetType(), message, 0, null);
			if (m == null) return;
			try
			{
				var result = m.Invoke(c, null);
				if (result is IEnumerator routine && c.m_gameObject.activeInHierarchy) mb.StartCoroutine(routine);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
		}

		static void CallAll(string message, Func<Component, bool> filter, Action before = null)
		{
			foreach (var go in s_objects.ToArray())
			{
				if (go.m_destroyed || go.m_isPrefab || !go.activeInHierarchy) continue;
				foreach (var c in go.m_components.ToArray())
					if (c is MonoBehaviour mb && !mb.m_destroyed && mb.enabled && mb.m_enableCalled && filter(mb)) { before?.Invoke(); Call(mb, message); }
			}
		}

		internal static void Broadcast(string message, object value)
		{
			foreach (var go in s_objects.ToArray())
				if (!go.m_destroyed && go.activeInHierarchy) MessageCache.Send(go, message, value);
		}

		// ---- the frame --------------------------------------------------------------------------------------

		internal static void Frame(float dt)
		{
			Time.BeginFrame(dt);
			Input.BeginFrame();
			SceneManager.ProcessLoads();
			RunStarts();

			s_fixedAccumulator += Time.deltaTime;
			while (s_fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
			{
				s_fixedAccumulator -= Time.fixedDeltaTime;
				Time.inFixedTimeStep = true;
				CallAll("FixedUpdate", c => c.m_started);
				Physics.Simulate(Time.fixedDeltaTime);
				Time.inFixedTimeStep = false;
			}

			CallAll("Update", c => c.m_started);
			RunInvokes();
			RunCoroutines(Coroutine.Wait.NextFrame);
			foreach (var go in s_objects.ToArray())
			{
				if (go.m_destroyed || go.m_isPrefab || !go.activeInHierarchy) continue;
				foreach (var c in go.m_components.ToArray())
					if (!c.m_destroyed && c.m_awoken && c.IsEnabledForMessages) c.EngineUpdate(Time.deltaTime);
			}
			CallAll("LateUpdate", c => c.m_started);
			// OnGUI runs once per frame here, while Unity calls it at least twice a frame, once
			// for each GUI event such as layout and repaint.
			CallAll("OnGUI", c => c.m_started, GUILayout.BeginOnGUI);
			RunCoroutines(Coroutine.Wait.EndOfFrame);
			ProcessDestroys();
		}

		static void RunStarts()
		{
			foreach (var go in s_objects.ToArray())
			{
				if (go.m_destroyed || go.m_isPrefab || !go.activeInHierarchy) continue;
				foreach (var c in go.m_components.ToArray())
				{
					if (!c.m_startPending || c.m_destroyed || !c.IsEnabledForMessages || !c.m_enableCalled) continue;
					c.m_startPending = false;
					c.m_started = true;
					Call(c, "Start");
				}
			}
		}

		static void RunInvokes()
		{
			foreach (var go in s_objects.ToArray())
			{
				if (go.m_destroyed) continue;
				foreach (var c in go.m_components.ToArray())
				{
					if (!(c is MonoBehaviour mb) || mb.m_invokes.Count == 0 || mb.m_destroyed) continue;
					foreach (var inv in mb.m_invokes.ToArray())
					{
						if (Time.time < inv.time || !mb.m_invokes.Contains(inv)) continue;
						if (inv.repeat <= 0f) mb.m_invokes.Remove(inv);
						else inv.time += inv.repeat;
						var m = MessageCache.Find(mb.GetType(), inv.method, 0, null);
						if (m == null) { Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + inv.method + " couldn't be called."); continue; }
						try { m.Invoke(mb, null); }
						catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
					}
				}
			}
		}

		static void RunCoroutines(Coroutine.Wait phase)
		{
			foreach (var go in s_objects.ToArray())
			{
				if (go.m_destroyed) continue;
				foreach (var c in go.m_components.ToArray())
				{
					if (!(c is MonoBehaviour mb) || mb.m_coroutines.Count == 0) continue;
					foreach (var co in mb.m_coroutines.ToArray())
						if (!co.finished && co.Ready(phase)) co.Step();
				}
			}
		}

		static void ProcessDestroys()
		{
			var due = s_destroyQueue.Where(p => p.Value <= Time.time).ToArray();
			foreach (var p in due)
			{
				s_destroyQueue.Remove(p);
				if (!p.Key.m_destroyed) DestroyNow(p.Key);
			}
		}
	}

	// Finds script messages by name, public or not, on the most-derived class that declares them.
	internal static class MessageCache
	{
		static readonly Dictionary<(Type, string, int), MethodInfo> s_cache = new Dictionary<(Type, string, int), MethodInfo>();

		internal static MethodInfo Find(Type type, string name, int argCount, object value)
		{
			var key = (type, name, argCount);
			if (s_cache.TryGetValue(key, out var cached)) return cached;
			MethodInfo found = null;
			for (var t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
			{
				foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name || m.IsGenericMethodDefinition) continue;
					int n = m.GetParameters().Length;
					if (n == argCount || (n == 0 && argCount == 1)) { found = m; if (n == argCount) break; }
				}
			}
			s_cache[key] = found;
			return found;
		}

		// Calls the method on every script of the object; true when at least one had it.
		internal static bool Send(GameObject go, string name, object value)
		{
			if (!go.activeInHierarchy) return false;
			bool any = false;
			foreach (var c in go.m_components.ToArray())
			{
				if (!(c is MonoBehaviour mb) || mb.m_destroyed) continue;
				var m = Find(c.GetType(), name, 1, value);
				if (m == null) continue;
				var ps = m.GetParameters();
				if (ps.Length == 1 && value != null && !ps[0].ParameterType.IsInstanceOfType(value)) continue;
				any = true;
				object result;
				var arg = value ?? (ps.Length == 1 && ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null);
				try { result = m.Invoke(mb, ps.Length == 1 ? new[] { arg } : null); }
				catch (TargetInvocationException e) { Debug.LogException(e.InnerException); continue; }
				if (result is IEnumerator routine) mb.StartCoroutine(routine);
			}
			return any;
		}
	}
}
