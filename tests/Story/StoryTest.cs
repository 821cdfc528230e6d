using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Tests.Story
{
	// Base of the story tests: the farm scene a story area lives in (global managers, farm camera, the area
	// controls, farm GUI with its unlock popup, choices HUD and counting number, the word prompt and story text
	// GUI, the screen fade and the active player character), and story areas built as the scene holds them.
	public abstract class StoryTest : FarmSceneTest
	{
		/// <summary>
		/// Filled in by BuildFarm on every StartFarm, so after a restart they point at the new
		/// scene.
		/// </summary>
		protected GlobalFarmManagers managers;
		protected Map map;
		protected PlayerManager playerManager;
		protected Unlockables unlockables;
		protected FarmCamera farmCamera;
		protected AreaControlsGUIController areaControls;
		protected UnlockPopupWindow unlockPopup;
		protected ChoicesHudGUIController choicesHud;
		protected CountingHudNumber countingNumber;
		protected WordPromptController wordPrompt;
		protected StoryTextController storyText;
		protected FarmPlayer player;
		protected CharacterEquip playerEquip;
		protected Animator playerAnimator;
		protected GetSprite letterArt;

		protected StoryTest()
		{
			StartFarm(null);
		}

		// Starts the game on the farm scene; configure runs as part of the scene, before anything wakes.
		protected void StartFarm(Action configure)
		{
			EngineHost.BuildScene(() =>
			{
				BuildFarm();
				if (configure != null) configure();
			});
			// Makes Tobbins the active character, which the Tobbins-specific sounds and prefabs
			// depend on.
			playerManager.OnCharacterToySpawned(Toys.ToyType.Tobbins, player.gameObject);
			EngineHost.Step(3);
		}

		void BuildFarm()
		{
			new GameObject("GeneralInitialization").AddComponent<GeneralInitialization>();
			var managersGo = new GameObject("GlobalFarmManagers");
			managers = managersGo.AddComponent<GlobalFarmManagers>();
			map = managersGo.AddComponent<Map>();
			playerManager = managersGo.AddComponent<PlayerManager>();
			managers.actionButtonNFC = managersGo.AddComponent<ActionButtonNFC>();
			unlockables = managersGo.AddComponent<Unlockables>();
			managers.map = map;
			managers.playerManager = playerManager;
			managers.unlockables = unlockables;
			managers.actionAreaDB = managersGo.AddComponent<ActionAreaDatabase>();
			managersGo.AddComponent<LetterNFC>();

			// The registered prefabs: the Nemie base and one look per letter.
			var register = managersGo.AddComponent<PrefabRegister>();
			// One Nemie base, 26 letter looks and six characters. The characters carry
			// StartOnGround and a StoryAgent, and their names are the ones the spawn test accepts.
			register.prefabs = new[] { EngineHost.CreatePrefab(() => { var n = new GameObject("Nemie"); n.AddComponent<Nemie>(); return n; }) }
				.Concat("ABCDEFGHIJKLMNOPQRSTUVWXYZ".Select(c => EngineHost.CreatePrefab(() => new GameObject("Nemie-" + c))))
				.Concat(new[] { "Frawly", "Zafari", "Crysta", "Grimaldi", "Toozoid", "Rozberry" }.Select(n => EngineHost.CreatePrefab(() =>
				{
					var c = new GameObject(n);
					c.AddComponent<StartOnGround>();
					c.AddComponent<StoryAgent>();
					return c;
				}))).ToArray();

			farmCamera = MakeFarmCamera(out _);
			managers.farmCamera = farmCamera;
			playerManager.FarmCamera = farmCamera;

			var gui = new GameObject("GUI");
			var guiCamera = MakeGuiCamera(gui);
			areaControls = MakeAreaControls(gui);
			BuildFarmGui(gui, guiCamera);
			wordPrompt = MakeWordPrompt(gui, true, out letterArt);
			wordPrompt.transform.position = new Vector3(3f, -2f, 0f);
			BuildStoryText(gui);

			var fade = Scene.Child(gui, "ScreenFade");
			fade.AddComponent<SpriteRenderer>();
			var screenFade = fade.AddComponent<ScreenFade>();
			// The same 0 to 1 curve over 1 s for both directions.
			screenFade.fadeOutCurve = screenFade.fadeInCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
			screenFade.fadeColor = Color.black;

			var playerGo = new GameObject("Player");
			player = playerGo.AddComponent<FarmPlayer>();
			var model = Scene.Child(playerGo, "Model");
			playerAnimator = MakeAnimator(model);
			model.AddComponent<PlayerAnimationControl>();
			model.AddComponent<CustomizeDataHolder>();
			playerEquip = model.AddComponent<CharacterEquip>();
			Scene.Child(Scene.Child(model, "Bip01 Head"), "Bip01 Hat");
			Scene.Child(model, "Bip01 Face");
			managersGo.AddComponent<CustomizeItemRegister>().registerPrefabs = new[] { "CustomItem-PartyHat", "CustomItem-CurlyWig", "CustomItem-Sunglasses" }
				.Select(n => EngineHost.CreatePrefab(() => new GameObject(n))).ToArray();
		}

		void BuildFarmGui(GameObject gui, Camera guiCamera)
		{
			var go = Scene.Child(gui, "FarmGUI");
			var farmGui = go.AddComponent<FarmGUIController>();
			farmGui.guiCamera = guiCamera;

			var popupGo = Scene.Child(go, "UnlockPopup");
			farmGui.UnlockPopup = popupGo.AddComponent<UnlockPopupGUIController>();
			var window = Scene.Child(popupGo, "Window");
			unlockPopup = window.AddComponent<UnlockPopupWindow>();
			unlockPopup.unlockableIcon = window.AddComponent<SpriteRenderer>();
			unlockPopup.popupButton = MakeButton(window, "Button", window, "PopupPressed");
			farmGui.UnlockPopup.unlockablePopup = unlockPopup;
			// Switched off until a reward shows it.
			window.SetActive(false);

			var hudGo = Scene.Child(go, "ChoicesHud");
			choicesHud = hudGo.AddComponent<ChoicesHudGUIController>();
			var choicesWindow = Scene.Child(hudGo, "Window");
			choicesHud.choicesWindow = choicesWindow.AddComponent<GUIWindow>();
			choicesHud.buttons = new Button[3];
			choicesHud.buttonBackgrounds = new Renderer[3];
			for (int i = 0; i < 3; i++)
			{
				// Each button sends "ChoiceButtonPressed" to the HUD with its index, from 0 to 2.
				choicesHud.buttons[i] = MakeButton(choicesWindow, "Choice" + i, hudGo, "ChoiceButtonPressed", i.ToString());
				Scene.Child(choicesHud.buttons[i].gameObject, "Icon").AddComponent<SpriteRenderer>();
				choicesHud.buttonBackgrounds[i] = Scene.Child(choicesWindow, "Background" + i).AddComponent<SpriteRenderer>();
			}
			choicesWindow.SetActive(false);
			farmGui.ChoicesHud = choicesHud;

			var numberGo = Scene.Child(go, "CountingNumber");
			countingNumber = numberGo.AddComponent<CountingHudNumber>();
			countingNumber.numberSprites = new[] { MakeSprite(), MakeSprite(), MakeSprite(), MakeSprite() };
			farmGui.CountingNumber = countingNumber;
		}

		void BuildStoryText(GameObject gui)
		{
			var word = EngineHost.CreatePrefab(() =>
			{
				var w = new GameObject("Word");
				var mesh = w.AddComponent<TextMesh>();
				w.AddComponent<MeshRenderer>();
				var modifier = w.AddComponent<TextMeshModifier>();
				modifier.textMesh = mesh;
				modifier.hitbox = w.AddComponent<BoxCollider>();
				modifier.originalColor = Color.white;
				modifier.targetColor = Color.yellow;
				modifier.highlightColor = Color.red;
				modifier.highlightParticles = Scene.Child(w, "Sparkle").AddComponent<ParticleSystem>();
				return w;
			});

			var go = Scene.Child(gui, "StoryText");
			storyText = go.AddComponent<StoryTextController>();
			storyText.textMesh = word;
			storyText.separators = new[] { " " };
			storyText.wordSeparation = 0.2f;
			storyText.sentenceParent = Scene.Child(go, "Sentence").AddComponent<EmptyGUIObject>();
		}

		// ---- story areas ----

		// A story area as a scene holds it: the StoryActionArea with its StoryActions/Stage<N> and StageFinal
		// children holding the actions and conditions of each stage, and its Actors.
		protected sealed class Area
		{
			public StoryActionArea area;
			public GameObject storyActions, actors, final;
			public GameObject[] stages;

			/// <summary>
			/// A negative stage stands for the final stage.
			/// </summary>
			public GameObject StageObject(int stage) { return stage < 0 ? final : stages[stage]; }

			StoryActionArea.StoryStage Stage(int stage) { return stage < 0 ? area.finalizeStage : area.storyStages[stage]; }

			/// <summary>
			/// Puts the action on a child of the stage object, named after its type unless given a
			/// name, and lists it in that stage's actions in the order of the calls.
			/// </summary>
			public T Action<T>(int stage, string name = null) where T : StoryAction
			{
				T action = Scene.Child(StageObject(stage), name ?? typeof(T).Name).AddComponent<T>();
				Stage(stage).stageActions.Add(action);
				return action;
			}

			public T Condition<T>(int stage, string name = null) where T : StoryCondition
			{
				T condition = Scene.Child(StageObject(stage), name ?? typeof(T).Name).AddComponent<T>();
				Stage(stage).stageConditions.Add(condition);
				return condition;
			}

			public GameObject Actor(string name)
			{
				return Scene.Child(actors, name);
			}
		}

		/// <summary>
		/// Built inside the scene so that setup finishes before the area wakes; one step afterwards
		/// lets it start.
		/// </summary>
		protected Area BuildArea(int stageCount, Action<Area> setup, string key = "test-area", string storyBook = "book")
		{
			var a = new Area();
			EngineHost.BuildScene(() =>
			{
				var go = new GameObject("StoryArea");
				a.area = go.AddComponent<StoryActionArea>();
				a.area.storyStages = Enumerable.Range(0, stageCount).Select(i => new StoryActionArea.StoryStage()).ToArray();
				a.area.areaID.key = key;
				a.area.areaID.storyBook = storyBook;
				// The full id, "com.test." + key, is the one the saved story progress goes by.
				Scene.Set(a.area.areaID, "id", "com.test." + key);
				// "StoryActions" may sit at any depth below the area.
				a.storyActions = Scene.Child(Scene.Child(go, "Story"), "StoryActions");
				// Only stage 0 has the " intro" suffix.
				a.stages = Enumerable.Range(0, stageCount).Select(i => Scene.Child(a.storyActions, "Stage" + i + (i == 0 ? " intro" : ""))).ToArray();
				a.final = Scene.Child(a.storyActions, "StageFinal");
				a.actors = Scene.Child(go, "Actors");
				setup(a);
			});
			EngineHost.Step();
			return a;
		}

		// The map's entry for the area, as the scene lists it, so the map can teleport there.
		protected void PutOnMap(params Area[] areas)
		{
			// Replaces the whole list, so all areas to teleport to must be given in one call.
			map.areas = areas.Select(a =>
			{
				var entry = new Map.Area();
				entry.areaID = a.area.areaID.ID;
				entry.areaKey = a.area.areaID.key;
				entry.storybookKey = a.area.areaID.storyBook;
				entry.areaName = a.area.name;
				entry.teleportArea = a.area;
				return entry;
			}).ToArray();
		}

		protected static void Enter(Area a)
		{
			a.area.EnterArea(false);
		}

		protected static IntStoryVariable Var(Area s, string name)
		{
			return s.Actor(name).AddComponent<IntStoryVariable>();
		}

		/// <summary>
		/// waitFor replaces the action's conditions, with an empty array when none are given.
		/// Callers that set waitForConditions afterwards override it.
		/// </summary>
		protected static SetVariableStoryAction SetVar(Area s, int stage, IntStoryVariable v, IntStoryVariable.AssignTypes type, int value, params StoryCondition[] waitFor)
		{
			var action = s.Action<SetVariableStoryAction>(stage);
			action.varAssignment.variable = v;
			action.varAssignment.assignType = type;
			action.varAssignment.setValue = value;
			action.waitForConditions = waitFor;
			return action;
		}

		// The playing source of the clip, played in the given sound group, or null.
		protected static AudioSource Playing(AudioClip clip, string group)
		{
			return UnityEngine.Object.FindObjectsOfType<AudioSource>().FirstOrDefault(a => a.clip == clip && a.isPlaying
				&& (group == null || (a.GetComponent<SoundGroup>() != null && a.GetComponent<SoundGroup>().groupName == group)));
		}

		/// <summary>
		/// Only exceptions fail a test; ExceptionText also lists errors so the failure message
		/// shows them.
		/// </summary>
		protected static bool Exceptions()
		{
			return EngineHost.Log.Any(l => l.type == LogType.Exception);
		}

		protected static string ExceptionText()
		{
			return string.Join("\n", EngineHost.Log.Where(l => l.type == LogType.Exception || l.type == LogType.Error).Select(l => l.message));
		}
	}
}
