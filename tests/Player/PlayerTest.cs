using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RenvoVex;
using UnityEngine;
using UnityEngine.AI;

namespace Tests.Player
{
	// A farm scene as the game lays it out: ground, a farm camera rig looking down on it, the global
	// managers with a PlayerManager, and a player prefab plus character toy prefabs to scan.
	public abstract class PlayerTest : EngineTest, IDisposable
	{
		private readonly GameSettings.CameraMode cameraSetting = GameSettings.CameraSetting;
		private readonly bool limitPlayerMovement = GameSettings.LimitPlayerMovement;

		// Puts back the game-wide settings a test changed, for the tests that follow.
		void IDisposable.Dispose()
		{
			Map.CurrentArea = null;
			GameSettings.CameraSetting = cameraSetting;
			GameSettings.LimitPlayerMovement = limitPlayerMovement;
			Dispose();
		}

		protected const int GroundLayer = 0;
		protected const int PlayerLayer = 8;

		protected GameObject ground;
		protected Camera camera;
		protected FarmCamera farmCamera;
		protected GlobalFarmManagers managers;
		protected PlayerManager manager;
		protected GameObject playerPrefab;
		/// Runs on the player prefab as it is built, for parts a test adds to it.
		protected Action<GameObject> playerSetup;

		protected void BuildWorld(Action extra = null)
		{
			GameSettings.CameraSetting = GameSettings.CameraMode.FREE;
			GameSettings.LimitPlayerMovement = false;
			Map.CurrentArea = null;
			playerPrefab = MakePlayerPrefab(playerSetup);
			EngineHost.BuildScene(() =>
			{
				// The game makes its tap sequencer on first use; here before any tap handler.
				TapSequencer.instance.ToString();
				ground = Box("Ground", new Vector3(0f, -0.5f, 0f), new Vector3(100f, 1f, 100f));

				GameObject rig = new GameObject("FarmCamera");
				GameObject cameraObject = new GameObject("Camera");
				cameraObject.tag = "MainCamera";
				cameraObject.transform.parent = rig.transform;
				camera = cameraObject.AddComponent<Camera>();
				farmCamera = rig.AddComponent<FarmCamera>();
				rig.transform.position = new Vector3(0f, 12f, -12f);
				rig.transform.rotation = Quaternion.LookRotation(new Vector3(0f, -1f, 1f));

				GameObject systems = new GameObject("Managers");
				manager = systems.AddComponent<PlayerManager>();
				manager.PlayerPrefab = playerPrefab;
				manager.FarmCamera = farmCamera;
				managers = systems.AddComponent<GlobalFarmManagers>();
				managers.farmCamera = farmCamera;
				managers.playerManager = manager;
				extra?.Invoke();
			});
			// The rig stays where it is unless a test lets the farm camera run.
			farmCamera.enabled = false;
			EngineHost.Step();
		}

		protected Map map;

		/// The area systems an action area reaches on enter and leave: the map, the GUI controllers and
		/// the screen fade. Call inside BuildWorld's extra.
		protected void AddAreaSystems()
		{
			map = new GameObject("Map").AddComponent<Map>();
			map.areas = new Map.Area[0];
			managers.map = map;
			new GameObject("GUI").AddComponent<FarmGUIController>();
			GameObject controls = new GameObject("Area controls");
			controls.SetActive(false);
			AreaControlsGUIController.instance = controls.AddComponent<AreaControlsGUIController>();
			GameObject fade = new GameObject("Fade");
			fade.AddComponent<SpriteRenderer>();
			ScreenFade screenFade = fade.AddComponent<ScreenFade>();
			screenFade.fadeOutCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
			screenFade.fadeColor = Color.black;
		}

		/// A track through the given points, as the scene's node transforms.
		protected static Track MakeTrack(string name, params Vector3[] points)
		{
			Track track = new GameObject(name).AddComponent<Track>();
			track.path = new Transform[points.Length];
			for (int i = 0; i < points.Length; i++)
			{
				Transform node = new GameObject(name + " node " + i).transform;
				node.position = points[i];
				node.parent = track.transform;
				track.path[i] = node;
			}
			return track;
		}

		protected static AudioClip Clip(string name)
		{
			return AudioClip.Create(name, 44100, 1, 44100, false);
		}

		/// True while a sound of that clip plays somewhere (GlobalCustomSound's temporary sources
		/// or any other source).
		protected static bool Playing(string clipName)
		{
			return UnityEngine.Object.FindObjectsOfType<AudioSource>().Any(a => a.isPlaying && a.clip != null && a.clip.name == clipName);
		}

		/// Sets a field the inspector fills in (private serialized fields included).
		protected static void SetSerialized(object target, string field, object value)
		{
			target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
		}

		protected static GameObject Box(string name, Vector3 position, Vector3 size, int layer = GroundLayer)
		{
			GameObject box = new GameObject(name);
			box.layer = layer;
			box.transform.position = position;
			box.AddComponent<BoxCollider>().size = size;
			return box;
		}

		protected static GameObject MakePlayerPrefab(Action<GameObject> setup)
		{
			return EngineHost.CreatePrefab(() =>
			{
				GameObject go = new GameObject("Player");
				go.layer = PlayerLayer;
				go.AddComponent<NavMeshAgent>();
				go.AddComponent<TapLayer>();
				go.AddComponent<PlayerAvatar>();
				go.AddComponent<AudioSource>();
				CapsuleCollider body = go.AddComponent<CapsuleCollider>();
				body.center = new Vector3(0f, 1f, 0f);
				body.radius = 0.5f;
				body.height = 2f;
				FarmPlayer player = go.AddComponent<FarmPlayer>();
				player.settings.walkSpeed = 3f;
				player.settings.MovementMask = 1 << GroundLayer;
				setup?.Invoke(go);
				return go;
			});
		}

		protected static GameObject MakeToyPrefab(string name)
		{
			return EngineHost.CreatePrefab(() =>
			{
				GameObject toy = new GameObject(name);
				Animator animator = toy.AddComponent<Animator>();
				animator.runtimeAnimatorController = new RuntimeAnimatorController();
				toy.AddComponent<PlayerAnimationControl>().animator = animator;
				toy.AddComponent<AudioSource>();
				return toy;
			});
		}

		/// Scans a character toy as ToySpawnManager.SpawnToyType hands it on, and runs a frame.
		protected FarmPlayer Scan(Toys.ToyType type, GameObject toyPrefab, Transform spawn = null)
		{
			manager.OnCharacterToyScanned(type, toyPrefab, spawn);
			EngineHost.Step();
			return manager.GetCurrentActiveCharacter().characterObject.GetComponent<FarmPlayer>();
		}

		protected Vector2 ScreenPoint(Vector3 world)
		{
			Vector3 p = camera.WorldToScreenPoint(world);
			return new Vector2(p.x, p.y);
		}

		protected void TapAt(Vector3 world)
		{
			EngineHost.Tap(ScreenPoint(world));
			EngineHost.Step(2);
		}

		protected static Animator AnimatorOf(FarmPlayer player)
		{
			return player.animationController.animator;
		}

		protected static float Flat(Vector3 a, Vector3 b)
		{
			a.y = 0f;
			b.y = 0f;
			return Vector3.Distance(a, b);
		}

		protected static void NoExceptions()
		{
			var errors = EngineHost.Log.Where(l => l.type == LogType.Exception || l.type == LogType.Error).ToArray();
			Xunit.Assert.True(errors.Length == 0, string.Join("\n", errors));
		}
	}

	// Records the animator triggers of interest each frame after the scripts' Update (triggers are
	// used up by the animator's own update within the frame).
	public class TriggerSpy : MonoBehaviour
	{
		public Animator animator;
		public string[] names = new string[0];
		public readonly List<string> seen = new List<string>();
		private readonly HashSet<string> on = new HashSet<string>();

		private void Update() { Look(); }

		private IEnumerator Start()
		{
			while (true)
			{
				Look();
				yield return null;
			}
		}

		private void Look()
		{
			if (animator == null)
			{
				return;
			}
			foreach (string n in names)
			{
				bool now = animator.GetBool(n);
				if (now && !on.Contains(n))
				{
					seen.Add(n);
				}
				if (now)
				{
					on.Add(n);
				}
				else
				{
					on.Remove(n);
				}
			}
		}

		public static TriggerSpy Watch(Animator animator, params string[] names)
		{
			TriggerSpy spy = new GameObject("Trigger spy").AddComponent<TriggerSpy>();
			spy.animator = animator;
			spy.names = names;
			return spy;
		}
	}
}
