using System;
using System.Linq;
using UnityEngine;

namespace Tests.ToyJobs
{
	// Base of the toy tests that need the farm scene: the global managers (map, player manager, toy action
	// buttons), the farm camera, the start area and the farm GUI (area controls, parent layer, choices HUD,
	// notification and the character menu with its tap layer). Built by BuildFarm, with extra objects.
	public abstract class FarmTest : EngineTest
	{
		protected GlobalFarmManagers managers;
		protected Map map;
		protected PlayerManager playerManager;
		protected ActionButtonNFC actionButtons;
		protected FarmCamera farmCamera;
		protected Camera mainCamera;
		protected StartActionArea startArea;
		protected FarmGUIController farmGui;
		protected AreaControlsGUIController areaControls;
		protected ChoicesHudGUIController choicesHud;
		protected NotificationController notification;
		protected FarmMenu farmMenu;
		protected GameObject gui;
		protected GetSprite letterArt;
		protected WordPromptController wordPrompt;

		protected static Sprite MakeSprite(string name = "sprite")
		{
			var sprite = Sprite.Create(new Texture2D(100, 100), new Rect(0, 0, 100, 100), new Vector2(0.5f, 0.5f));
			sprite.name = name;
			return sprite;
		}

		protected static AudioClip MakeClip(string name, float seconds = 1f)
		{
			return AudioClip.Create(name, Mathf.RoundToInt(seconds * 1000), 1, 1000, false);
		}

		protected static Animator MakeAnimator(GameObject go)
		{
			var animator = go.AddComponent<Animator>();
			animator.runtimeAnimatorController = new RuntimeAnimatorController();
			return animator;
		}

		protected static Button MakeButton(GameObject parent, string name, GameObject receiver, string message, string data = "")
		{
			var go = Scene.Child(parent, name);
			var state = Scene.Child(go, "Normal");
			state.AddComponent<SpriteRenderer>();
			var button = go.AddComponent<Button>();
			button.stateNormal = state;
			button.eventReceivers = receiver != null ? new[] { receiver } : new GameObject[0];
			button.eventMessage = message;
			button.buttonData = data;
			return button;
		}

		// The player prefab: a FarmPlayer (with its avatar, tap layer and nav agent) the toys are put on.
		protected static GameObject PlayerPrefab()
		{
			return EngineHost.CreatePrefab(() =>
			{
				var go = new GameObject("Player");
				go.AddComponent<FarmPlayer>();
				return go;
			});
		}

		// A character already playing (as after its toy was chosen).
		protected FarmPlayer SpawnPlayer(global::Toys.ToyType type)
		{
			var go = new GameObject("Player");
			var player = go.AddComponent<FarmPlayer>();
			var model = Scene.Child(go, "Model");
			MakeAnimator(model);
			model.AddComponent<PlayerAnimationControl>();
			player.avatar.current = model;
			playerManager.OnCharacterToySpawned(type, go);
			return player;
		}

		protected void BuildFarm(Action extra = null)
		{
			EngineHost.BuildScene(() =>
			{
				var managersGo = new GameObject("GlobalFarmManagers");
				managers = managersGo.AddComponent<GlobalFarmManagers>();
				map = managersGo.AddComponent<Map>();
				playerManager = managersGo.AddComponent<PlayerManager>();
				actionButtons = managersGo.AddComponent<ActionButtonNFC>();
				managers.map = map;
				managers.playerManager = playerManager;
				managers.actionButtonNFC = actionButtons;

				var cameraGo = new GameObject("FarmCamera");
				var cameraChild = Scene.Child(cameraGo, "Main Camera");
				cameraChild.tag = "MainCamera";
				mainCamera = cameraChild.AddComponent<Camera>();
				cameraGo.transform.position = new Vector3(0f, 5f, -10f);
				farmCamera = cameraGo.AddComponent<FarmCamera>();
				farmCamera.CameraControlNodes = new[] { Scene.Child(null, "CameraNodeA").transform, Scene.Child(null, "CameraNodeB").transform };
				farmCamera.CameraControlNodes[1].position = new Vector3(10f, 0f, 0f);
				managers.farmCamera = farmCamera;
				playerManager.FarmCamera = farmCamera;

				var startGo = new GameObject("StartArea");
				startArea = startGo.AddComponent<StartActionArea>();
				startArea.areaID.key = "start";
				Scene.Set(startArea.areaID, "id", "com.solvovex.storytime-start");
				startArea.playerMoveTransform = Scene.Child(startGo, "PlayerMove").transform;
				startArea.playerLookTransform = Scene.Child(startGo, "PlayerLook").transform;
				startArea.playerLookTransform.position = new Vector3(0f, 0f, 5f);
				startArea.cameraControlPoint = Scene.Child(startGo, "CameraPoint").transform;

				BuildGui();
				extra?.Invoke();
			});
			EngineHost.Step();
		}

		void BuildGui()
		{
			gui = new GameObject("GUI");
			var overlay = Scene.Child(gui, "GUICamera");
			var guiCamera = overlay.AddComponent<Camera>();
			guiCamera.cullingMask = 1 << LayerMask.NameToLayer("Overlay");
			guiCamera.orthographic = true;
			overlay.AddComponent<GUICamera>();

			var controls = Scene.Child(gui, "AreaControls");
			areaControls = controls.AddComponent<AreaControlsGUIController>();
			areaControls.leftArrow = MakeButton(controls, "LeftArrow", controls, "PreviousAreaButton");
			areaControls.rightArrow = MakeButton(controls, "RightArrow", controls, "NextAreaButton");
			areaControls.resetButton = MakeButton(controls, "ResetButton", controls, "ResetStoryButton");
			areaControls.startButton = MakeButton(controls, "StartButton", controls, "StartGameButton");
			areaControls.startButton.gameObject.SetActive(false);
			areaControls.resetButton.gameObject.SetActive(false);
			var mapGo = Scene.Child(controls, "Map");
			mapGo.SetActive(false);
			var mapGui = mapGo.AddComponent<MapGUIController>();
			mapGui.window = Scene.Child(mapGo, "Window").AddComponent<GUIWindow>();
			mapGui.window.gameObject.SetActive(false);
			areaControls.mapGUI = mapGui;

			var farmGo = Scene.Child(gui, "FarmGUI");
			farmGui = farmGo.AddComponent<FarmGUIController>();
			farmGui.guiCamera = guiCamera;

			var parentsGo = Scene.Child(farmGo, "Parents");
			var parents = parentsGo.AddComponent<GUIParentLayerController>();
			parents.parentOptions = Scene.Child(parentsGo, "ParentOptions").AddComponent<IAPParentOptions>();
			parents.parentOptions.gameObject.SetActive(false);
			parents.parentOptionsButton = MakeButton(parentsGo, "ParentButton", parentsGo, "ParentOptionsButton");
			farmGui.Parents = parents;

			var hudGo = Scene.Child(farmGo, "ChoicesHud");
			choicesHud = hudGo.AddComponent<ChoicesHudGUIController>();
			choicesHud.choicesWindow = Scene.Child(hudGo, "Window").AddComponent<GUIWindow>();
			choicesHud.choicesWindow.gameObject.SetActive(false);
			farmGui.ChoicesHud = choicesHud;

			var popupGo = Scene.Child(farmGo, "UnlockPopup");
			farmGui.UnlockPopup = popupGo.AddComponent<UnlockPopupGUIController>();
			var popup = Scene.Child(popupGo, "Window");
			farmGui.UnlockPopup.unlockablePopup = popup.AddComponent<UnlockPopupWindow>();
			popup.SetActive(false);

			// The word prompt and the letter art it draws from.
			letterArt = Scene.Child(gui, "LetterArt").AddComponent<GetSprite>();
			letterArt.letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ".Select(c => new GetSprite.Letter
			{
				ID = c.ToString(), spriteFull = MakeSprite(), spriteEmpty = MakeSprite(), spriteLetter = MakeSprite(),
				showLetterGlyphWhenNotComplete = true,
			}).ToArray();
			var slot = EngineHost.CreatePrefab(() =>
			{
				var s = new GameObject("LetterSlot");
				var letter = s.AddComponent<WordPromptLetterController>();
				letter.spriteRenderer = s.AddComponent<SpriteRenderer>();
				letter.spriteRenderer.sprite = MakeSprite();
				letter.letterRenderer = Scene.Child(s, "Glyph").AddComponent<SpriteRenderer>();
				letter.hitbox = s.AddComponent<BoxCollider>();
				letter.letterAudioSource = s.AddComponent<AudioSource>();
				letter.promptEffect = Scene.Child(s, "Prompt").AddComponent<ParticleSystem>();
				letter.completionEffectLetter = Scene.Child(s, "LetterDone").AddComponent<ParticleSystem>();
				letter.completionEffectWord = Scene.Child(s, "WordDone").AddComponent<ParticleSystem>();
				return s;
			});
			wordPrompt = Scene.Child(gui, "WordPrompt").AddComponent<WordPromptController>();
			wordPrompt.rendererObject = slot;
			wordPrompt.letterSeparation = 0.5f;

			var noteGo = Scene.Child(gui, "Notification");
			notification = noteGo.AddComponent<NotificationController>();
			var text = Scene.Child(noteGo, "Text");
			notification.DescriptionText = text.AddComponent<TextMesh>();
			text.AddComponent<MeshRenderer>();
			notification.IconImage = Scene.Child(noteGo, "Icon").AddComponent<SpriteRenderer>();

			// The character menu: its tap layer reports the toy tapped in the farm camera's view.
			var menuGo = Scene.Child(farmGo, "FarmMenu");
			var tapLayer = menuGo.AddComponent<GUITapLayer>();
			tapLayer.receiver = menuGo;
			tapLayer.layerMask = -1;
			farmMenu = menuGo.AddComponent<FarmMenu>();
			farmMenu.selectRandomCharacterOnStartup = false;
			farmMenu.playButton = MakeButton(menuGo, "PlayButton", menuGo, "OnPlayPress");
			farmMenu.connectToyButton = MakeButton(menuGo, "ConnectToyButton", menuGo, "OnConnectToyPress");
			farmMenu.toySelectButtons = Scene.Child(menuGo, "ToyButtons");
			farmGui.FarmMenu = farmMenu;
		}
	}
}
