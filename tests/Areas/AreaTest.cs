using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using UnityEngine;
using static Tests.Areas.Parts;

namespace Tests.Areas
{
	// Base of the area tests: a fresh engine with the game's static registries emptied, as a new start
	// of the game has them.
	public abstract class AreaTest : EngineTest
	{
		protected AreaTest()
		{
			Assembly game = typeof(PlayerActionArea).Assembly;
			foreach (Type type in game.GetTypes())
			{
				if (type.ContainsGenericParameters) continue;
				foreach (FieldInfo f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
				{
					if (f.IsLiteral) continue;
					if (typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType) && !f.IsInitOnly) f.SetValue(null, null);
					else if (f.FieldType.IsGenericType && f.FieldType.GetGenericArguments().Any(a => typeof(UnityEngine.Object).IsAssignableFrom(a))
						&& f.GetValue(null) is IEnumerable c)
						c.GetType().GetMethod("Clear", Type.EmptyTypes)?.Invoke(c, null);
				}
			}
			SetStatic(typeof(Map), "lastArea", null);
			SetStatic(typeof(Map), "lastAreaLeave", Map.LeaveType.Nothing);
			SetStatic(typeof(Map), "lastAreaDone", false);
			SetStatic(typeof(GUIWindow), "OpenWindowsStackTop", null);
			TapSequencer.exiting = false;
			((IDictionary)typeof(PlayerProgression).GetField("storybooks", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
			SetStatic(typeof(SoundGroup), "hasLoadedSettings", false);
			SetStatic(typeof(SoundGroup), "temporaryVolGroups", null);
			SetStatic(typeof(SoundGroup), "exclusivePrio", -1);
			SetStatic(typeof(SoundGroup), "exclusivePlayingCount", 0);
			((IDictionary)typeof(SoundGroup).GetField("s_groups", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
			GameSettings.CameraSetting = GameSettings.CameraMode.RAIL;
		}
	}

	// Builders for the scene pieces the tests need, and what the player sees and hears.
	public static class Parts
	{
		// ---- reflection on the scene data the inspector sets ----

		public static void SetStatic(Type type, string field, object value)
		{
			type.GetField(field, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).SetValue(null, value);
		}

		public static void Set(object target, string field, object value)
		{
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
				if (f != null) { f.SetValue(target, value); return; }
			}
			throw new ArgumentException(field);
		}

		public static T Get<T>(object target, string field)
		{
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
				if (f != null) return (T)f.GetValue(target);
			}
			throw new ArgumentException(field);
		}

		// ---- building ----

		public static GameObject Go(string name, Transform parent = null, Vector3 position = default)
		{
			var go = new GameObject(name);
			if (parent != null) go.transform.parent = parent;
			go.transform.position = position;
			return go;
		}

		public static T Make<T>(string name, Transform parent = null, Vector3 position = default) where T : Component
		{
			return Serialized(Go(name, parent, position).AddComponent<T>());
		}

		// The scenes' GUI objects come with their (empty) receiver lists, as serialized data has them.
		static T Serialized<T>(T c) where T : Component
		{
			if (c is GUIObject gui && gui.eventReceivers == null) gui.eventReceivers = new GameObject[0];
			return c;
		}

		// A GUI object that starts hidden, as windows and bars do in the scenes.
		public static T Hidden<T>(string name, Transform parent = null) where T : Component
		{
			var go = Go(name, parent);
			go.SetActive(false);
			return Serialized(go.AddComponent<T>());
		}

		public static Button NewButton(string name, Transform parent = null, string data = "")
		{
			var b = Make<Button>(name, parent);
			b.stateNormal = Go("normal", b.transform);
			b.buttonData = data;
			return b;
		}

		public static AudioClip Clip(string name) { return AudioClip.Create(name, 44100, 1, 44100, false); }

		public static Material Mat(string name) { return new Material(Shader.Find("Standard")) { name = name }; }

		// A box a tap ray or a physics contact can hit.
		public static BoxCollider Solid(Component c, float size = 1f)
		{
			var box = c.gameObject.AddComponent<BoxCollider>();
			box.size = Vector3.one * size;
			return box;
		}

		public static Animator NewAnimator(GameObject on)
		{
			var animator = on.AddComponent<Animator>();
			animator.runtimeAnimatorController = new RuntimeAnimatorController();
			return animator;
		}

		// A letter creature as the scenes and prefabs hold it: tagged, with a body and a collider; it
		// stays where it is put unless told to wander.
		public static Nemie NewNemie(char letter, Vector3 at, Action<GameObject> fill = null)
		{
			var go = Go("Nemie-" + letter, null, at);
			go.SetActive(false);
			go.tag = "Nemie";
			go.AddComponent<SphereCollider>().radius = 0.5f;
			go.AddComponent<Rigidbody>();
			var nemie = go.AddComponent<Nemie>();
			nemie.nemieCharacter = letter.ToString();
			nemie.randomMovement = false;
			nemie.spawnTime = 0.1f;
			fill?.Invoke(go);
			go.SetActive(true);
			return nemie;
		}

		public static GameObject Prefab(string name, Action<GameObject> fill = null)
		{
			return EngineHost.CreatePrefab(() =>
			{
				var go = new GameObject(name);
				fill?.Invoke(go);
				return go;
			});
		}

		// ---- what the player sees and hears ----

		// A vector a script set on a material (the stand-in keeps it; the scripts only write vectors).
		public static Vector4 Vec(Material material, string name)
		{
			var vectors = (System.Collections.Generic.Dictionary<string, Vector4>)typeof(Material)
				.GetField("m_vectors", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(material);
			Vector4 v;
			return vectors.TryGetValue(name, out v) ? v : Vector4.zero;
		}

		public static bool Heard(AudioClip clip)
		{
			return UnityEngine.Object.FindObjectsOfType<AudioSource>().Any(s => s.clip == clip && s.isPlaying);
		}

		public static int Count(string name)
		{
			return UnityEngine.Object.FindObjectsOfType<Transform>().Count(t => t.name == name || t.name == name + "(Clone)");
		}

		public static void NoExceptions()
		{
			var thrown = EngineHost.Log.Where(l => l.type == LogType.Exception).ToArray();
			Xunit.Assert.True(thrown.Length == 0, string.Join("\n", thrown.Select(l => l.message)));
		}
	}
}
