using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Tests.Gui
{
	// Keeps every GUI event sent to it as "Got" (or the default "OnButton").
	public class Recorder : MonoBehaviour
	{
		public readonly List<object> got = new List<object>();
		void Got(object ev) { got.Add(ev); }
		void OnButton(object ev) { got.Add(ev); }
		public T Last<T>() { return got.OfType<T>().Last(); }
	}

	// Base of the GUI tests: a fresh engine with the game's statics as a new start has them (EngineTest).
	public abstract class GuiTest : EngineTest
	{
		const BindingFlags Any = BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		// Private fields a scene sets in the inspector (target: an object, or a type for a static field).
		protected static void Set(object target, string field, object value)
		{
			Type type = target as Type ?? target.GetType();
			FieldInfo f = null;
			for (; f == null && type != null; type = type.BaseType) f = type.GetField(field, Any);
			f.SetValue(target is Type ? null : target, value);
		}


		// ---- building ----

		protected static T Make<T>(string name, Transform parent = null, Vector3 position = default) where T : Component
		{
			var go = Child(name, parent);
			go.transform.localPosition = position;
			T c = go.AddComponent<T>();
			// Serialized arrays are empty, not null, in a scene.
			if (c is GUIObject g) g.eventReceivers = new GameObject[0];
			return c;
		}

		protected static GameObject Child(string name, Transform parent)
		{
			var go = new GameObject(name);
			go.transform.parent = parent;
			go.transform.localPosition = Vector3.zero;
			return go;
		}

		// A box the GUI camera's rays hit, around the object.
		protected static void Hittable(Component c, float size = 100f)
		{
			c.gameObject.AddComponent<BoxCollider>().size = new Vector3(size, size, 1f);
		}

		// The GUI camera: orthographic over the 1280x720 GUI space (origin at the centre), with the tap control.
		protected static Camera GuiCamera()
		{
			var cam = Make<Camera>("GUI Camera", null, new Vector3(0f, 0f, -100f));
			cam.orthographic = true;
			cam.orthographicSize = 360f;
			cam.gameObject.AddComponent<CameraTapControl>();
			return cam;
		}

		protected static Button NewButton(string name, Vector3 position, Transform parent = null)
		{
			var b = Make<Button>(name, parent, position);
			b.stateNormal = Child("normal", b.transform);
			b.stateOn = Child("on", b.transform);
			Hittable(b);
			return b;
		}

		protected static T Window<T>(string name, Vector3 position = default) where T : GUIWindow
		{
			var window = Make<T>(name, null, position);
			window.appearAnimation = window.disappearAnimation = GUIAppearAnimation.Scale;
			window.gameObject.SetActive(false);
			return window;
		}

		protected static GlobalFarmManagers Managers()
		{
			var managers = Make<GlobalFarmManagers>("Managers");
			managers.actionButtonNFC = managers.gameObject.AddComponent<ActionButtonNFC>();
			managers.playerManager = managers.gameObject.AddComponent<PlayerManager>();
			return managers;
		}

		// The area arrows HUD, with the map GUI it asks whether the map is open.
		protected static AreaControlsGUIController AreaControls()
		{
			var hud = Make<AreaControlsGUIController>("Area controls");
			hud.leftArrow = NewButton("Left", V(-500f, 0f));
			hud.rightArrow = NewButton("Right", V(500f, 0f));
			Send(hud.rightArrow, hud, "NextAreaButton");
			hud.resetButton = NewButton("Reset", V(0f, 300f));
			hud.startButton = NewButton("Start", V(0f, -300f));
			hud.mapGUI = Make<MapGUIController>("Map GUI");
			hud.mapGUI.window = Window<GUIWindow>("Map window");
			hud.mapGUI.mapButton = NewButton("Map", V(0f, 200f));
			hud.mapGUI.enabled = false;
			return hud;
		}

		// The farm camera rig with its child camera, its curves (never null in a scene) and two rail nodes.
		protected static FarmCamera NewFarmCamera()
		{
			var rig = Make<FarmCamera>("Farm camera");
			Make<Camera>("Camera", rig.transform);
			rig.DistanceSpeedRatio = new AnimationCurve();
			rig.DistanceAngleRatio = new AnimationCurve();
			rig.DistanceHeightRatio = new AnimationCurve();
			rig.DistanceDistanceRatio = new AnimationCurve();
			rig.CameraControlNodes = new[] { Child("Node0", null).transform, Child("Node1", null).transform };
			rig.CameraControlNodes[1].position = new Vector3(10f, 0f, 0f);
			return rig;
		}

		protected static Recorder Listen(GUIObject obj, Recorder to = null)
		{
			to = to ?? Make<Recorder>("Receiver");
			obj.eventReceivers = new[] { to.gameObject };
			obj.eventMessage = "Got";
			return to;
		}

		protected static void Send(Button button, Component to, string message)
		{
			button.eventReceivers = new[] { to.gameObject };
			button.eventMessage = message;
		}

		protected static Sprite Art(string name)
		{
			var sprite = Sprite.Create(new Texture2D(4, 4), new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
			sprite.name = name;
			return sprite;
		}

		protected static AudioClip Clip(string name) { return AudioClip.Create(name, 44100, 1, 44100, false); }

		// ---- running ----

		protected static void Scene(Action build) { EngineHost.BuildScene(build); }

		protected static void Step(int frames = 1) { EngineHost.Step(frames); }

		protected static void Wait(float seconds) { EngineHost.StepSeconds(seconds); }

		protected static Vector3 V(float x, float y, float z = 0f) { return new Vector3(x, y, z); }

		protected static Vector2 V2(float x, float y) { return new Vector2(x, y); }

		// ---- input ----

		protected static Vector2 Screen(Vector3 gui) { return new Vector2(640f + gui.x, 360f + gui.y); }

		protected static void TapAt(Vector3 gui) { EngineHost.Tap(Screen(gui)); EngineHost.Step(3); }

		protected static void Tap(Component c) { TapAt(c.transform.position); }

		protected static void DragGui(Vector3 from, Vector3 to, int frames)
		{
			EngineHost.Drag(Screen(from), Screen(to), frames);
			EngineHost.Step(frames + 3);
		}

		// The on-screen keyboard opened last, which the stand-in keeps for the host to type into.
		protected static TouchScreenKeyboard Keyboard()
		{
			return (TouchScreenKeyboard)typeof(TouchScreenKeyboard).GetProperty("Current", Any).GetValue(null);
		}

		protected static void SubmitKeyboard() { typeof(TouchScreenKeyboard).GetMethod("Submit", Any).Invoke(Keyboard(), null); }

		// ---- looking ----

		protected static bool Playing(AudioClip clip)
		{
			return UnityEngine.Object.FindObjectsOfType<AudioSource>().Any(s => s.clip == clip && s.isPlaying);
		}

		protected static void NoExceptions()
		{
			var errors = EngineHost.Log.Where(l => l.type == LogType.Exception).Select(l => l.message).ToList();
			Assert.True(errors.Count == 0, string.Join("\n", errors));
		}

		protected static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f)
		{
			Assert.True((expected - actual).magnitude <= tolerance, "expected " + expected + " got " + actual);
		}
	}
}
