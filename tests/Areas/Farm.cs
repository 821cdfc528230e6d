using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static Tests.Areas.Parts;

namespace Tests.Areas
{
	// The farm scene as the game's Globals scene holds it: the global managers, the farm camera rig, the
	// HUD controllers and windows, the screen fade, and a player character spawned by a toy scan.
	public sealed class Farm
	{
		public GlobalFarmManagers managers;
		public FarmCamera camera;
		public PlayerManager players;
		public Map map;
		public ActionAreaDatabase db;
		public ActionButtonNFC nfc;
		public Unlockables unlockables;
		public BackgroundMusic music;
		public AudioClip partyMusic, originalMusic;
		public FarmGUIController gui;
		public AreaControlsGUIController arrows;
		public GUIParentLayerController parents;
		public IAPParentOptions parentOptions;
		public IAPGUIController iap;
		public IAPPurchaseProductWindow buyPrompt;
		public ParentLockWindow parentLock;
		public MapGUIController mapGui;
		public GUIWindow mapWindow;
		public ChoicesHudGUIController choices;
		public PartyIslandHud hud;
		public NemieSpawnBar spawnBar;
		public NemieChoicesBar choicesBar;
		public ScreenFade fade;
		public NotificationController notification;
		public FarmPlayer player;
		public RuntimeSceneManager scenes;
		public GameObject playerPrefab, model;

		// Builds the farm; extra runs inside the same scene build (map areas, scene table...).
		public static Farm Build(Action<Farm> extra = null)
		{
			var f = new Farm();
			EngineHost.BuildScene(() =>
			{
				var root = Go("Globals");
				f.managers = root.AddComponent<GlobalFarmManagers>();
				f.players = root.AddComponent<PlayerManager>();
				f.map = root.AddComponent<Map>();
				f.map.areas = new Map.Area[0];
				f.map.fadeTime = 0.5f;
				f.map.fadedOutTime = 0.2f;
				f.db = root.AddComponent<ActionAreaDatabase>();
				f.nfc = root.AddComponent<ActionButtonNFC>();
				f.unlockables = root.AddComponent<Unlockables>();
				f.music = root.AddComponent<BackgroundMusic>();
				f.music.backgroundMusicSource = root.AddComponent<AudioSource>();
				f.partyMusic = Clip("party-music");
				f.originalMusic = Clip("farm-music");
				f.music.music = new[] { new BackgroundMusic.Music { ID = "Party", clip = f.partyMusic }, new BackgroundMusic.Music { ID = "Original", clip = f.originalMusic } };

				f.camera = Make<FarmCamera>("FarmCamera", null, new Vector3(0f, 5f, -10f));
				var view = Go("Camera", f.camera.transform, f.camera.transform.position);
				view.tag = "MainCamera";
				view.AddComponent<Camera>();
				f.camera.CameraControlNodes = new[] { Go("CameraNode0", null, new Vector3(-10f, 5f, -10f)).transform, Go("CameraNode1", null, new Vector3(10f, 5f, -10f)).transform };
				f.camera.DistanceSpeedRatio = f.camera.DistanceAngleRatio = f.camera.DistanceHeightRatio = f.camera.DistanceDistanceRatio = new AnimationCurve(new Keyframe(0f, 0f));

				f.managers.farmCamera = f.camera;
				f.managers.playerManager = f.players;
				f.managers.map = f.map;
				f.managers.actionButtonNFC = f.nfc;
				f.managers.unlockables = f.unlockables;
				f.managers.backgroundMusic = f.music;
				f.managers.actionAreaDB = f.db;
				f.players.FarmCamera = f.camera;

				var hudRoot = Go("HUD");
				f.gui = hudRoot.AddComponent<FarmGUIController>();
				f.fade = Make<ScreenFade>("Fade", hudRoot.transform);
				f.fade.gameObject.AddComponent<SpriteRenderer>();
				f.fade.fadeOutCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
				f.fade.fadeColor = Color.black;

				f.notification = Make<NotificationController>("Notification", hudRoot.transform);
				f.notification.DescriptionText = Make<TextMesh>("Text", f.notification.transform);
				f.notification.DescriptionText.gameObject.AddComponent<MeshRenderer>();
				f.notification.IconImage = Make<SpriteRenderer>("Icon", f.notification.transform);

				f.parentOptions = Hidden<IAPParentOptions>("ParentOptions", hudRoot.transform);
				f.parents = Make<GUIParentLayerController>("Parents", hudRoot.transform);
				f.parents.parentOptions = f.parentOptions;
				f.parents.parentOptionsButton = NewButton("ParentsButton", hudRoot.transform);
				f.parents.neverShowButton = false;
				f.parents.buttonAvailable = false;
				f.parentLock = Hidden<ParentLockWindow>("ParentLock", hudRoot.transform);
				f.buyPrompt = Hidden<IAPPurchaseProductWindow>("BuyPrompt", hudRoot.transform);
				f.iap = Make<IAPGUIController>("IAP", hudRoot.transform);
				f.iap.PurchaseProductWindow = f.buyPrompt;

				f.choices = Make<ChoicesHudGUIController>("Choices", hudRoot.transform);
				f.choices.choicesWindow = Hidden<GUIWindow>("ChoicesWindow", hudRoot.transform);
				f.choices.buttons = new Button[0];
				f.choices.buttonBackgrounds = new Renderer[0];

				f.mapWindow = Hidden<GUIWindow>("MapWindow", hudRoot.transform);
				f.mapGui = Make<MapGUIController>("MapGUI", hudRoot.transform);
				f.mapGui.window = f.mapWindow;
				f.mapGui.mapButton = NewButton("MapButton", hudRoot.transform);
				f.mapGui.teleportButtons = new Button[0];
				f.mapGui.playerMarker = Make<MapPlayerMarker>("PlayerMarker", f.mapWindow.transform);
				f.mapGui.playerMarker.stateNormal = Go("normal", f.mapGui.playerMarker.transform);
				f.mapGui.playerMarker.characterSprites = new MapPlayerMarker.CharacterMarker[0];

				f.arrows = Make<AreaControlsGUIController>("AreaControls", hudRoot.transform);
				f.arrows.leftArrow = NewButton("Left", hudRoot.transform);
				f.arrows.rightArrow = NewButton("Right", hudRoot.transform);
				f.arrows.resetButton = NewButton("Reset", hudRoot.transform);
				f.arrows.startButton = NewButton("Start", hudRoot.transform);
				f.arrows.mapGUI = f.mapGui;

				f.hud = Make<PartyIslandHud>("PartyHud", hudRoot.transform);
				f.spawnBar = Hidden<NemieSpawnBar>("SpawnBar", hudRoot.transform);
				f.spawnBar.letterContainer = Go("Letters", f.spawnBar.transform);
				f.spawnBar.letters = new PartyIslandLetter[0];
				f.spawnBar.touchScroll = Make<TouchScroll>("Scroll", f.spawnBar.transform);
				f.choicesBar = Hidden<NemieChoicesBar>("ChoicesBar", hudRoot.transform);
				f.choicesBar.letterButtons = new[] { NewButton("Choice0", f.choicesBar.transform), NewButton("Choice1", f.choicesBar.transform), NewButton("Choice2", f.choicesBar.transform) };
				f.hud.nemieSpawnBar = f.spawnBar;
				f.hud.nemieChoicesBar = f.choicesBar;
				f.hud.navLeftButton = NewButton("NavLeft", hudRoot.transform);
				f.hud.navRightButton = NewButton("NavRight", hudRoot.transform);

				f.gui.IAP = f.iap;
				f.gui.ParentLock = f.parentLock;
				f.gui.Parents = f.parents;
				f.gui.Map = f.mapGui;
				f.gui.ChoicesHud = f.choices;
				f.gui.PartyIslandHud = f.hud;

				extra?.Invoke(f);
			});
			EngineHost.Step();

			// The player character: the farm's player prefab wearing the scanned toy's model.
			f.playerPrefab = Prefab("Player", go =>
			{
				go.AddComponent<FarmPlayer>();
				go.AddComponent<AudioSource>();
			});
			f.model = Prefab("Sofia", go => NewAnimator(go));
			f.players.PlayerPrefab = f.playerPrefab;
			f.players.OnCharacterToyScanned(Toys.ToyType.Sofia, f.model);
			f.player = f.players.GetCurrentActiveCharacter().characterObject.GetComponent<FarmPlayer>();
			EngineHost.Step();
			return f;
		}

		// The scene streaming of the world: one scene per group (holding the group's root), and the
		// table of the groups each area needs (area name, its group, next group, previous group).
		// Groups cost more than the budget, so only the groups an area requires get loaded.
		public void SceneGroups(params string[][] areaGroups)
		{
			var groups = areaGroups.SelectMany(a => a.Skip(1)).Where(g => g.Length > 0).Distinct().ToArray();
			var data = new List<RuntimeSceneManager.SceneData> { new RuntimeSceneManager.SceneData { sceneName = "Root", groupInfo = new RuntimeSceneManager.GroupInfo { groupName = "root", dependencies = new string[0] } } };
			for (int i = 0; i < groups.Length; i++)
			{
				string group = groups[i];
				data.Add(new RuntimeSceneManager.SceneData { sceneName = "Group-" + group, groupInfo = new RuntimeSceneManager.GroupInfo { groupName = group, dependencies = new string[0], cost = 5000, bounds = new Bounds(new Vector3(i * 100f, 0f, 0f), Vector3.one * 50f) } });
				EngineHost.RegisterScene("Group-" + group, 10 + i, () =>
				{
					var root = new GameObject(group).AddComponent<SceneGroup>();
					Set(root, "groupName", group);
					Set(root, "mappedObjects", new SceneGroup.TrackedObject[0]);
					Set(root, "links", new ReferenceManager.Link[0]);
				});
			}
			scenes = managers.gameObject.AddComponent<RuntimeSceneManager>();
			Set(scenes, "sceneData", data.ToArray());
			var table = managers.gameObject.AddComponent<AreaManager>();
			table.areas = areaGroups.Select(a => new AreaManager.AreaInfo { areaName = a[0], sceneGroup = a[1], nextSceneGroup = a[2], previousSceneGroup = a[3] }).ToArray();
		}

		public static bool Loaded(string group) { return SceneGroup.FindGroup(group) != null; }

		// A tap on the screen where the farm camera sees the object; the player's tap handling takes it.
		public void Tap(Component target)
		{
			Vector3 p = Camera.main.WorldToScreenPoint(target.transform.position);
			EngineHost.Tap(new Vector2(p.x, p.y));
			EngineHost.Step(3);
		}

		public T Area<T>(string name, string id = "", string key = "") where T : PlayerActionArea
		{
			var area = Make<T>(name);
			area.areaID = new ActionAreaID();
			Set(area.areaID, "id", id);
			Set(area.areaID, "key", key);
			return area;
		}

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
