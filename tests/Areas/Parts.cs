using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Tests.Areas
{
	// Builders for the scene pieces the tests need, and what the player sees and hears.
	public static class Parts
	{
		const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		static FieldInfo Field(Type type, string name)
		{
			for (Type t = type; t != null; t = t.BaseType)
				if (t.GetField(name, Any | BindingFlags.DeclaredOnly) is FieldInfo f) return f;
			throw new ArgumentException(name);
		}

		// Scene data the inspector sets on private fields.
		public static void Set(object target, string field, object value) { Field(target.GetType(), field).SetValue(target, value); }
		public static T Get<T>(object target, string field) { return (T)Field(target.GetType(), field).GetValue(target); }

		public static GameObject Go(string name, Transform parent = null, Vector3 position = default)
		{
			var go = new GameObject(name);
			go.transform.parent = parent;
			go.transform.position = position;
			return go;
		}

		public static T Make<T>(string name, Transform parent = null, Vector3 position = default) where T : Component
		{
			return Go(name, parent, position).AddComponent<T>();
		}

		// An object whose scripts wake once fill has set them up, as a scene's objects do.
		public static T Made<T>(string name, Vector3 position, Action<T> fill) where T : Component
		{
			var go = Go(name, null, position);
			go.SetActive(false);
			var c = go.AddComponent<T>();
			fill(c);
			go.SetActive(true);
			return c;
		}

		// A GUI object that starts hidden, as windows and bars do in the scenes.
		public static T Hidden<T>(string name, Transform parent) where T : Component
		{
			var go = Go(name, parent);
			go.SetActive(false);
			return go.AddComponent<T>();
		}

		public static Button NewButton(string name, Transform parent, string data = "")
		{
			var b = Hidden<Button>(name, parent);
			b.stateNormal = Go("normal", b.transform);
			b.buttonData = data;
			b.gameObject.SetActive(true);
			return b;
		}

		// The GUI object's events go to the receiver's message, as the scene wires it.
		public static void Listen(GUIObject sender, Component receiver, string message)
		{
			sender.eventReceivers = new[] { receiver.gameObject };
			sender.eventMessage = message;
		}

		public static AudioClip Clip(string name) { return AudioClip.Create(name, 44100, 1, 44100, false); }
		public static Material Mat(string name) { return new Material(Shader.Find("Standard")) { name = name }; }

		// A box a tap ray or a physics contact can hit.
		public static void Solid(Component c, float size) { c.gameObject.AddComponent<BoxCollider>().size = Vector3.one * size; }

		public static Animator NewAnimator(GameObject on)
		{
			var animator = on.AddComponent<Animator>();
			animator.runtimeAnimatorController = new RuntimeAnimatorController();
			return animator;
		}

		// A letter creature as the prefabs hold it: tagged, with a body and a collider; it stays
		// where it is put.
		public static Nemie NewNemie(char letter, Vector3 at, Action<GameObject> fill = null)
		{
			return Made<Nemie>("Nemie-" + letter, at, nemie =>
			{
				nemie.tag = "Nemie";
				nemie.gameObject.AddComponent<SphereCollider>().radius = 0.5f;
				nemie.gameObject.AddComponent<Rigidbody>();
				nemie.nemieCharacter = letter.ToString();
				nemie.randomMovement = false;
				nemie.spawnTime = 0.1f;
				fill?.Invoke(nemie.gameObject);
			});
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

		// A vector a script set on a material (the scripts only write them).
		public static Vector4 Vec(Material material, string name)
		{
			Get<Dictionary<string, Vector4>>(material, "m_vectors").TryGetValue(name, out Vector4 v);
			return v;
		}

		public static T[] All<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectsOfType<T>(); }
		public static int Sounds(AudioClip clip) { return All<AudioSource>().Count(s => s.clip == clip && s.isPlaying); }
		public static bool Heard(AudioClip clip) { return Sounds(clip) > 0; }
		public static Transform Spawned(string name) { return All<Transform>().SingleOrDefault(t => t.name == name + "(Clone)"); }
		public static int Count(string name) { return All<Transform>().Count(t => t.name == name + "(Clone)"); }

		public static void NoExceptions()
		{
			Xunit.Assert.DoesNotContain(EngineHost.Log, l => l.type == LogType.Exception);
		}
	}
}
