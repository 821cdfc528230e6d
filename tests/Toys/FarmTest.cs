using System;
using System.Linq;
using UnityEngine;

namespace Tests.ToyJobs
{
	// Base of the toy tests that need the farm scene: the global managers (map, player manager, toy action
	// buttons), the farm camera, the start area and the farm GUI (area controls, parent layer, choices HUD,
	// notification and the character menu with its tap layer). Built by BuildFarm, with extra objects.
	public abstract class FarmTest : FarmSceneTest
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
			// The model, with its animator, becomes the player's current avatar.
			player.avatar.current = model;
			// This registers the player as if its character toy had just spawned.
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

				farmCamera = MakeFarmCamera(out mainCamera);
				// This is also where the intro camera track ends in the character tests.
				farmCamera.transform.position = new Vector3(0f, 5f, -10f);
				managers.farmCamera = farmCamera;
				playerManager.FarmCamera = farmCamera;

				var startGo = new GameObject("StartArea");
				startArea = startGo.AddComponent<StartActionArea>();
				startArea.areaID.key = "start";
				Scene.Set(startArea.areaID, "id", "com.solvovex.storytime-start");
				startArea.playerMoveTransform = Scene.Child(startGo, "PlayerMove").transform;
				startArea.playerLookTransform = Scene.Child(startGo, "PlayerLook").transform;
				// The player looks 5 units ahead along z.
				startArea.playerLookTransform.position = new Vector3(0f, 0f, 5f);
				startArea.cameraControlPoint = Scene.Child(startGo, "CameraPoint").transform;

				BuildGui();
				// This runs inside the same scene build, after the GUI, so the extra objects can
				// reference the farm menu and the managers.
				extra?.Invoke();
			});
			// One frame is stepped so the scene's start-up has run before a test begins.
			EngineHost.Step();
		}

		void BuildGui()
		{
			gui = new GameObject("GUI");
			var guiCamera = MakeGuiCamera(gui);
			areaControls = MakeAreaControls(gui);

			var farmGo = Scene.Child(gui, "FarmGUI");
			farmGui = farmGo.AddComponent<FarmGUIController>();
			farmGui.guiCamera = guiCamera;

			var parentsGo = Scene.Child(farmGo, "Parents");
			var parents = parentsGo.AddComponent<GUIParentLayerController>();
			parents.parentOptions = Scene.Child(parentsGo, "ParentOptions").AddComponent<IAPParentOptions>();
			// The option windows start hidden.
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

			wordPrompt = MakeWordPrompt(gui, false, out letterArt);

			var noteGo = Scene.Child(gui, "Notification");
			notification = noteGo.AddComponent<NotificationController>();
			var text = Scene.Child(noteGo, "Text");
			notification.DescriptionText = text.AddComponent<TextMesh>();
			// A TextMesh draws through a MeshRenderer on the same object.
			text.AddComponent<MeshRenderer>();
			notification.IconImage = Scene.Child(noteGo, "Icon").AddComponent<SpriteRenderer>();

			// The character menu: its tap layer reports the toy tapped in the farm camera's view.
			var menuGo = Scene.Child(farmGo, "FarmMenu");
			var tapLayer = menuGo.AddComponent<GUITapLayer>();
			tapLayer.receiver = menuGo;
			// -1 sets every bit, so the tap layer hits toy colliders on any layer.
			tapLayer.layerMask = -1;
			farmMenu = menuGo.AddComponent<FarmMenu>();
			// No random character is picked at start-up, so a test begins with none active until
			// it chooses one.
			farmMenu.selectRandomCharacterOnStartup = false;
			farmMenu.playButton = MakeButton(menuGo, "PlayButton", menuGo, "OnPlayPress");
			farmMenu.connectToyButton = MakeButton(menuGo, "ConnectToyButton", menuGo, "OnConnectToyPress");
			farmMenu.toySelectButtons = Scene.Child(menuGo, "ToyButtons");
			farmGui.FarmMenu = farmMenu;
		}
	}
}
