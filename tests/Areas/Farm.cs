using System;
using System.Linq;
using UnityEngine;
using static Tests.Areas.Parts;

namespace Tests.Areas
{
	// The farm scene as the Globals scene holds it: global managers, the farm camera rig, the HUD
	// controllers and windows, the screen fade, and a player character spawned by a toy scan.
	public sealed class Farm
	{
		public GlobalFarmManagers managers;
		public FarmCamera camera;
		public PlayerManager players;
		public Map map;
		public ActionAreaDatabase db;
		public Unlockables unlockables;
		public BackgroundMusic music;
		/// <summary>
		/// These clips back the "Party" and "Original" music IDs below.
		/// </summary>
		public AudioClip partyMusic = Clip("party-music"), originalMusic = Clip("farm-music");
		public AreaControlsGUIController arrows;
		public GUIParentLayerController parents;
		public IAPParentOptions parentOptions;
		public IAPPurchaseProductWindow buyPrompt;
		public ParentLockWindow parentLock;
		public MapGUIController mapGui;
		public PartyIslandHud hud;
		public NemieSpawnBar spawnBar;
		public NemieChoicesBar choicesBar;
		public ScreenFade fade;
		public NotificationController notification;
		public WordPromptController wordPrompt;
		public FarmPlayer player;

		// Builds the farm; extra runs inside the same scene build (map areas, scene groups...).
		public static Farm Build(Action<Farm> extra = null)
		{
			var f = new Farm();
			EngineHost.BuildScene(() =>
			{
				var root = Go("Globals");
				var m = f.managers = root.AddComponent<GlobalFarmManagers>();
				m.playerManager = f.players = root.AddComponent<PlayerManager>();
				m.map = f.map = root.AddComponent<Map>();
				// Short map fade times keep area changes within a few simulated seconds.
				f.map.fadeTime = 0.5f;
				f.map.fadedOutTime = 0.2f;
				m.actionAreaDB = f.db = root.AddComponent<ActionAreaDatabase>();
				m.actionButtonNFC = root.AddComponent<ActionButtonNFC>();
				m.unlockables = f.unlockables = root.AddComponent<Unlockables>();
				m.backgroundMusic = f.music = root.AddComponent<BackgroundMusic>();
				f.music.backgroundMusicSource = root.AddComponent<AudioSource>();
				f.music.music = new[] { new BackgroundMusic.Music { ID = "Party", clip = f.partyMusic }, new BackgroundMusic.Music { ID = "Original", clip = f.originalMusic } };
				root.AddComponent<LetterNFC>();

				// One camera rig is shared by the managers and the player manager.
				m.farmCamera = f.players.FarmCamera = f.camera = Make<FarmCamera>("FarmCamera", null, new Vector3(0f, 5f, -10f));
				// Tagged MainCamera so Camera.main, used by Tap, resolves to this view at the
				// rig's position.
				var view = Go("Camera", f.camera.transform, f.camera.transform.position);
				view.tag = "MainCamera";
				view.AddComponent<Camera>();
				f.camera.CameraControlNodes = new[] { Go("Node0", null, new Vector3(-10f, 5f, -10f)).transform, Go("Node1", null, new Vector3(10f, 5f, -10f)).transform };

				var hud = Go("HUD").transform;
				// An orthographic size of 360 gives a view 720 units tall. The overlay camera
				// renders only the "Overlay" layer.
				var overlay = Make<Camera>("GUI Camera", hud, new Vector3(0f, 0f, -100f));
				overlay.orthographic = true;
				overlay.orthographicSize = 360f;
				overlay.cullingMask = 1 << LayerMask.NameToLayer("Overlay");
				overlay.gameObject.AddComponent<GUICamera>();
				hud.gameObject.AddComponent<GetSprite>();
				f.wordPrompt = Make<WordPromptController>("WordPrompt", hud);
				var gui = hud.gameObject.AddComponent<FarmGUIController>();
				f.fade = Make<ScreenFade>("Fade", hud);
				f.fade.gameObject.AddComponent<SpriteRenderer>();

				f.notification = Make<NotificationController>("Notification", hud);
				f.notification.DescriptionText = Make<TextMesh>("Text", f.notification.transform);
				f.notification.DescriptionText.gameObject.AddComponent<MeshRenderer>();
				f.notification.IconImage = Make<SpriteRenderer>("Icon", f.notification.transform);

				gui.Parents = f.parents = Make<GUIParentLayerController>("Parents", hud);
				f.parents.parentOptions = f.parentOptions = Hidden<IAPParentOptions>("ParentOptions", hud);
				f.parents.parentOptionsButton = NewButton("ParentsButton", hud);
				// Both flags are cleared so the parent options button is not offered.
				f.parents.neverShowButton = f.parents.buttonAvailable = false;
				gui.ParentLock = f.parentLock = Hidden<ParentLockWindow>("ParentLock", hud);
				gui.IAP = Make<IAPGUIController>("IAP", hud);
				gui.IAP.PurchaseProductWindow = f.buyPrompt = Hidden<IAPPurchaseProductWindow>("BuyPrompt", hud);
				gui.ChoicesHud = Make<ChoicesHudGUIController>("Choices", hud);
				gui.ChoicesHud.choicesWindow = Hidden<GUIWindow>("ChoicesWindow", hud);

				gui.Map = f.mapGui = Make<MapGUIController>("MapGUI", hud);
				f.mapGui.window = Hidden<GUIWindow>("MapWindow", hud);
				f.mapGui.mapButton = NewButton("MapButton", hud);
				f.mapGui.playerMarker = Make<MapPlayerMarker>("PlayerMarker", f.mapGui.window.transform);
				f.mapGui.playerMarker.noNormalState = true;

				f.arrows = Make<AreaControlsGUIController>("AreaControls", hud);
				f.arrows.leftArrow = NewButton("Left", hud);
				f.arrows.rightArrow = NewButton("Right", hud);
				f.arrows.resetButton = NewButton("Reset", hud);
				f.arrows.startButton = NewButton("Start", hud);
				f.arrows.mapGUI = f.mapGui;

				gui.PartyIslandHud = f.hud = Make<PartyIslandHud>("PartyHud", hud);
				f.hud.nemieSpawnBar = f.spawnBar = Hidden<NemieSpawnBar>("SpawnBar", hud);
				f.spawnBar.letterContainer = Go("Letters", f.spawnBar.transform);
				var scroll = f.spawnBar.touchScroll = Make<TouchScroll>("Scroll", f.spawnBar.transform);
				// The scroll area is an 800 × 120 strip 300 units below the HUD centre; it scrolls
				// the letter container sideways.
				var area = Make<BoxCollider>("ScrollArea", f.spawnBar.transform, new Vector3(0f, -300f, 0f));
				area.size = new Vector3(800f, 120f, 1f);
				scroll.touchArea = area.transform;
				scroll.targetTransform = f.spawnBar.letterContainer.transform;
				scroll.HORIZONTAL = true;
				f.hud.nemieChoicesBar = f.choicesBar = Hidden<NemieChoicesBar>("ChoicesBar", hud);
				f.choicesBar.letterButtons = Enumerable.Range(0, 3).Select(i => NewButton("Choice" + i, f.choicesBar.transform)).ToArray();
				f.hud.navLeftButton = NewButton("NavLeft", hud);
				f.hud.navRightButton = NewButton("NavRight", hud);

				// Extra runs inside the scene build, before the first step, so added objects start
				// with the rest of the scene.
				extra?.Invoke(f);
			});
			EngineHost.Step();

			// The player character: the farm's player prefab wearing the scanned toy's model.
			f.players.PlayerPrefab = Prefab("Player", go => { go.AddComponent<FarmPlayer>(); go.AddComponent<AudioSource>(); });
			f.players.OnCharacterToyScanned(Toys.ToyType.Sofia, Prefab("Sofia", go => { NewAnimator(go); new GameObject("hand").transform.parent = go.transform; }));
			f.player = f.players.GetCurrentActiveCharacter().characterObject.GetComponent<FarmPlayer>();
			EngineHost.Step();
			return f;
		}

		// Scene streaming: one scene per group (holding the group's root) and the table of the groups
		// of each area {area, group, next group, previous group}. Groups cost more than the budget,
		// so only the groups an area requires are loaded.
		public void SceneGroups(params string[][] areaGroups)
		{
			var groups = areaGroups.Select(a => a[1]).ToArray();
			// Index 0 is the root; groups follow in table order. Each is spaced 100 units along x
			// and costs 5000.
			var data = new[] { "root" }.Concat(groups).Select((g, i) => new RuntimeSceneManager.SceneData { sceneName = "Group-" + g, groupInfo = new RuntimeSceneManager.GroupInfo { groupName = g, dependencies = new string[0], cost = 5000, bounds = new Bounds(Vector3.right * 100f * i, Vector3.one) } });
			for (int i = 0; i < groups.Length; i++)
			{
				string group = groups[i];
				// Group scenes take build indices from 10 on. Each holds one object named after
				// its group, whose groupName is set through reflection.
				EngineHost.RegisterScene("Group-" + group, 10 + i, () => Set(new GameObject(group).AddComponent<SceneGroup>(), "groupName", group));
			}
			Set(managers.gameObject.AddComponent<RuntimeSceneManager>(), "sceneData", data.ToArray());
			// Every row needs four entries {area, group, next, previous}; a shorter row throws
			// IndexOutOfRangeException.
			managers.gameObject.AddComponent<AreaManager>().areas = areaGroups.Select(a => new AreaManager.AreaInfo { areaName = a[0], sceneGroup = a[1], nextSceneGroup = a[2], previousSceneGroup = a[3] }).ToArray();
		}

		public static bool Loaded(string group) { return SceneGroup.FindGroup(group) != null; }

		// A tap on the screen where the farm camera sees the object; the player's tap handling takes it.
		public void Tap(Component target)
		{
			Vector3 p = Camera.main.WorldToScreenPoint(target.transform.position);
			EngineHost.Tap(new Vector2(p.x, p.y));
			// Three steps give the tap time to reach the object before the caller asserts.
			EngineHost.Step(3);
		}

		public T Area<T>(string name, string id = "", string key = "") where T : PlayerActionArea
		{
			var area = Make<T>(name);
			// The id is set through reflection; the key is assigned directly.
			Set(area.areaID, "id", id);
			area.areaID.key = key;
			return area;
		}

		/// <summary>
		/// Each area is linked to its neighbours. The first has no previous, the last no next, and
		/// an empty list links nothing.
		/// </summary>
		public static void Chain(params PlayerActionArea[] areas)
		{
			for (int i = 0; i < areas.Length; i++)
			{
				areas[i].PreviousArea = i > 0 ? areas[i - 1] : null;
				areas[i].NextArea = i + 1 < areas.Length ? areas[i + 1] : null;
			}
		}
	}
}
