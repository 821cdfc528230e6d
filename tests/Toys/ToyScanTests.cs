using System;
using System.Linq;
using Toys;
using UnityEngine;
using Xunit;

namespace Tests.ToyJobs
{
	// A toy placed on the reader: delivered to every enabled RalvonexNFC receiver, routed by ActionButtonNFC to
	// buttons, story conditions and interactables, read by LetterNFC as letter and action discs, and queued
	// by ToySpawnManager, which also spawns the default character at start.
	public class ToyScanTests : FarmTest
	{
		ToySpawnManager spawnManager;

		/// <summary>
		/// Drains the queue. Pop with true removes each toy, so a second call returns an empty
		/// array.
		/// </summary>
		static ToyType[] Queue(ToySpawnManager manager)
		{
			var scans = new System.Collections.Generic.List<ToyType>();
			while (manager.PollScannedToys()) scans.Add(manager.PopScannedToy(true));
			return scans.ToArray();
		}

		// A button that a toy presses: shown, so it listens to the action toys.
		Button ToyButton(string name, ToyType toy, bool extended = false)
		{
			// The analytic event name is the button name, which is what Clicked looks for in the
			// log.
			Button button = MakeButton(gui, name, null, "On" + name);
			button.actionNFCEnabled = true;
			button.actionNFC = toy;
			button.extendedAction = extended;
			button.analyticEventName = name;
			return button;
		}

		static bool Clicked(string name) { return Logged("[Analytics] Button action=click event=" + name); }

		[Fact]
		public void AScan_ReachesEveryEnabledReceiver_AlphaTagsSendTheirMappedTypeFirst()
		{
			Button bark = null;
			BuildFarm(() =>
			{
				spawnManager = managers.gameObject.AddComponent<ToySpawnManager>();
				bark = ToyButton("Bark", ToyType.In_a_Bark);
			});
			// Only a shown button listens to action toys.
			bark.Show(false, true);

			ToyEventManager.SimulateScan(ToyType.In_a_Bark);
			Assert.True(Clicked("Bark"));
			Assert.Equal(new[] { ToyType.In_a_Bark }, Queue(spawnManager));

			// With the button receiver disabled the button no longer clicks, but the spawn manager
			// still queues the toy. Each receiver is separate.
			actionButtons.enabled = false;
			EngineHost.Log.Clear();
			ToyEventManager.SimulateScan(ToyType.In_a_Bark);
			Assert.False(Clicked("Bark"));
			Assert.Equal(new[] { ToyType.In_a_Bark }, Queue(spawnManager));

			ToyEventManager.SimulateScan(ToyType.AlphaNemieC);
			// An alpha tag queues its mapped base type first and then itself.
			Assert.Equal(new[] { ToyType.NemieC, ToyType.AlphaNemieC }, Queue(spawnManager));
		}

		[Fact]
		public void ActionToys_AreRoutedToButtonsConditionsAndInteractables()
		{
			Button bark = null, jay = null, jayPlain = null, gone = null, meowButton = null;
			ActionButtonStoryCondition green = null;
			InteractibleObject cat = null;
			BuildFarm(() =>
			{
				gone = ToyButton("Gone", ToyType.In_a_Bark);
				bark = ToyButton("Bark", ToyType.In_a_Bark);
				meowButton = ToyButton("Meow", ToyType.MeowMeow);
				jay = ToyButton("Jay", ToyType.Jay, true);
				jayPlain = ToyButton("JayPlain", ToyType.Jay);
				green = new GameObject("GreenButtonCondition").AddComponent<ActionButtonStoryCondition>();
				green.actionButton = ActionButtonStoryCondition.ActionButton.Green;
				cat = new GameObject("Cat").AddComponent<InteractibleObject>();
				cat.interactionText = "Meow!";
				startArea.nfcInteractables.Add(new PlayerActionArea.NFCInteractables { interactables = new[] { cat }, nfcDisk = ToyType.MeowMeow });
			});
			// The player, the shown buttons, the set-up condition and the entered area must all be
			// in place before the scans.
			SpawnPlayer(ToyType.Tobbins);
			foreach (Button b in new[] { gone, bark, meowButton, jay, jayPlain }) b.Show(false, true);
			green.InitializeCondition();
			startArea.EnterArea(false);
			EngineHost.Step();

			// Base types go to the plain listeners only.
			ToyEventManager.SimulateScan(ToyType.In_a_Bark);
			Assert.True(Clicked("Bark") && Clicked("Gone"));
			Assert.False(Clicked("Jay"));

			// Extended types go to the extended listeners only.
			ToyEventManager.SimulateScan(ToyType.Jay);
			Assert.True(Clicked("Jay"));
			Assert.False(Clicked("JayPlain"));

			// Any other type goes to the plain listeners: the story's green button.
			ToyEventManager.SimulateScan(ToyType.ActionButtonRed);
			Assert.False(green.IsConditionMet());
			ToyEventManager.SimulateScan(ToyType.ActionButtonGreen);
			Assert.True(green.IsConditionMet());
			// The press lasts only a short time: eleven frames later the condition is no longer
			// met.
			EngineHost.Step(11);
			Assert.False(green.IsConditionMet());

			// The area's interactable for the cat toy (a plain listener) acts as if tapped.
			ToyEventManager.SimulateScan(ToyType.MeowMeow);
			Assert.True(Clicked("Meow"));
			Assert.Contains("Meow!", notification.DescriptionText.text);
			Assert.True(notification.gameObject.activeSelf);

			// A hidden button no longer listens; a destroyed one is dropped with a warning and the
			// listener after it still hears the toy.
			EngineHost.Log.Clear();
			jay.Hide(false);
			ToyEventManager.SimulateScan(ToyType.Jay);
			Assert.False(Clicked("Jay"));
			// Destroyed at once, while the listener list still holds it, so the next scan meets
			// the dead listener.
			UnityEngine.Object.DestroyImmediate(gone.gameObject);
			ToyEventManager.SimulateScan(ToyType.In_a_Bark);
			Assert.True(Clicked("Bark"));
			Assert.Contains(EngineHost.Log, l => l.type == LogType.Warning && l.message.StartsWith("Error when trying to broadcast: ") && l.message.EndsWith("... removing listener."));
			EngineHost.Log.Clear();
			ToyEventManager.SimulateScan(ToyType.In_a_Bark);
			// The dead listener was removed on the last scan, so this scan warns no more.
			Assert.DoesNotContain(EngineHost.Log, l => l.type == LogType.Warning);
		}

		[Fact]
		public void Start_SpawnsTheDefaultCharacter_AndQueuesScans()
		{
			var icon = MakeSprite("mary-icon");
			var maryModel = EngineHost.CreatePrefab(() => new GameObject("BamToyMaryModel"));
			BuildFarm(() =>
			{
				playerManager.PlayerPrefab = PlayerPrefab();
				spawnManager = managers.gameObject.AddComponent<ToySpawnManager>();
				spawnManager.ToyTypes.Add(new ToySpawnManager.NFCToyType
				{
					type = ToyType.BamToyMary, toyPrefab = maryModel, icon = icon, shortName = "Mary",
					productType = ToysHelper.ProductType.Character, spawnLocation = Scene.Child(null, "MarySpawn").transform,
				});
				// Set after the entry is added, through the transform the entry holds.
				spawnManager.ToyTypes[0].spawnLocation.position = new Vector3(3f, 0f, 1f);
			});
			// Three steps let the manager start and spawn the default character.
			EngineHost.Step(3);

			var mary = playerManager.GetCurrentActiveCharacter();
			Assert.Equal(ToyType.BamToyMary, mary.characterType);
			Assert.Equal(new Vector3(3f, 0f, 1f), mary.characterObject.transform.position);
			Assert.Equal("BamToyMaryModel(Clone)", mary.characterObject.GetComponent<RenvoVex.PlayerAvatar>().current.name);
			Assert.Equal("Mary", notification.DescriptionText.text);
			Assert.Same(icon, notification.IconImage.sprite);

			ToyEventManager.SimulateScan(ToyType.Sofia);
			// UNKNOWN is not queued.
			ToyEventManager.SimulateScan(ToyType.UNKNOWN);
			ToyEventManager.SimulateScan(ToyType.LETTER_B);
			// Pop with false only looks: Sofia is still at the head of the queue afterwards.
			Assert.Equal(ToyType.Sofia, spawnManager.PopScannedToy(false));
			Assert.Equal(new[] { ToyType.Sofia, ToyType.LETTER_B }, Queue(spawnManager));
			// Popping an empty queue gives UNKNOWN.
			Assert.Equal(ToyType.UNKNOWN, spawnManager.PopScannedToy(true));
			Assert.DoesNotContain(EngineHost.Log, l => l.type == LogType.Exception);
		}

		// A story area as the scene holds it: StoryActions/Stage<N> children holding each stage's actions.
		StoryActionArea StoryArea(int stages, Action<StoryActionArea, GameObject[]> setup)
		{
			StoryActionArea area = null;
			EngineHost.BuildScene(() =>
			{
				var go = new GameObject("StoryArea");
				area = go.AddComponent<StoryActionArea>();
				// One StoryStage for each Stage<N> child.
				area.storyStages = Enumerable.Range(0, stages).Select(i => new StoryActionArea.StoryStage()).ToArray();
				area.areaID.key = "story";
				area.areaID.storyBook = "book";
				// The id field is private, so it is set by Scene.Set.
				Scene.Set(area.areaID, "id", "com.test.story");
				var actions = Scene.Child(go, "StoryActions");
				var stageObjects = Enumerable.Range(0, stages).Select(i => Scene.Child(actions, "Stage" + i)).ToArray();
				// A StageFinal child sits beside the numbered stages, as in the scene.
				Scene.Child(actions, "StageFinal");
				setup(area, stageObjects);
			});
			EngineHost.Step();
			return area;
		}

		[Fact]
		public void LetterDiscs_InAWordPrompt_PokeTheLettersSpawner_AndTheActionDiscCatchesOne()
		{
			BuildFarm(() => managers.gameObject.AddComponent<LetterNFC>());
			SpawnPlayer(ToyType.Tobbins);
			var spawned = new System.Collections.Generic.Dictionary<char, IntStoryVariable>();
			StoryActionArea area = StoryArea(1, (a, stages) =>
			{
				a.storyStages[0].stageActions.Add(Scene.Child(stages[0], "WordPrompt").AddComponent<WordPromptStoryAction>());
				((WordPromptStoryAction)a.storyStages[0].stageActions[0]).wordID = "*CAT";
				// One spawner for each letter of CAT. Activating a spawner sets its own variable
				// to 1, so the values show which spawners were poked.
				a.letterSpawnObjects = "CAT".Select(c =>
				{
					var spawner = Scene.Child(a.gameObject, "Spawner" + c);
					spawner.AddComponent<BoxCollider>();
					var trigger = spawner.AddComponent<InteractableActivateCondition>();
					trigger.variable = spawned[c] = spawner.AddComponent<IntStoryVariable>();
					trigger.variableValue = 1;
					return new StoryActionArea.LetterSpawnObject { character = c.ToString(), spawner = spawner };
				}).ToArray();
			});
			area.EnterArea(false);
			EngineHost.Step(3);
			Assert.True(WordPromptStoryAction.IsAnyActive);

			ToyEventManager.SimulateScan(ToyType.LETTER_A);
			ToyEventManager.SimulateScan(ToyType.LETTER_Z);
			// A pokes only A's spawner. Z is not in the word and pokes none, giving 0,1,0.
			Assert.Equal(new[] { 0, 1, 0 }, "CAT".Select(c => spawned[c].value).ToArray());

			ToyEventManager.SimulateScan(ToyType.NFC_Action_Disc);
			Assert.True(WordPromptStoryAction.ActiveWordPrompt.AutoCatchOne);
			EngineHost.Step();
			// The catch happens on the next frame and takes C, the letter not yet poked, giving
			// 1,1,0.
			Assert.Equal(new[] { 1, 1, 0 }, "CAT".Select(c => spawned[c].value).ToArray());
			Assert.DoesNotContain(EngineHost.Log, l => l.type == LogType.Exception);
		}

		[Fact]
		public void LetterDiscs_InAPartyArea_AreTheLettersAndTheJoker()
		{
			AudioClip right = MakeClip("right", 0.2f), wrong = MakeClip("wrong", 0.2f);
			PartyActionArea party = null;
			WordPromptStoryAction prompt = null;
			BuildFarm(() =>
			{
				managers.gameObject.AddComponent<LetterNFC>();
				party = new GameObject("PartyArea").AddComponent<PartyActionArea>();
				prompt = Scene.Child(party.gameObject, "WordPrompt").AddComponent<WordPromptStoryAction>();
				prompt.wordID = "*CAT";
				party.wordPromptAction = prompt;
				Scene.Set(party, "correctNemiePromptSound", right);
				Scene.Set(party, "incorrectNemiePromptSound", wrong);
			});
			SpawnPlayer(ToyType.Tobbins);
			// The party's word prompt is running in the party area.
			prompt.InitializeAction(false);
			// Started with no delay and set as the current area, so LetterNFC sees a running party
			// prompt.
			prompt.WaitForExecute(0f);
			Map.CurrentArea = party;
			EngineHost.Step();

			Func<AudioClip, bool> playing = clip => UnityEngine.Object.FindObjectsOfType<AudioSource>().Any(s => s.clip == clip && s.isPlaying);
			Action<ToyType, AudioClip> scan = (toy, clip) =>
			{
				// The 0.2-second clips from the last scan end within this half second, so only the
				// new scan's sound can be playing.
				EngineHost.StepSeconds(0.5f);
				Assert.False(playing(right) || playing(wrong));
				ToyEventManager.SimulateScan(toy);
				Assert.True(playing(clip), toy + " should play " + clip.name);
				Assert.False(playing(clip == right ? wrong : right));
			};
			scan(ToyType.LETTER_C, right);
			scan(ToyType.LETTER_Z, wrong);
			// The action disc counts as a wrong letter in the party, and LETTER_ALL counts as
			// right.
			scan(ToyType.NFC_Action_Disc, wrong);
			scan(ToyType.LETTER_ALL, right);
		}

		[Fact]
		public void ActionDisc_InAnIdleStory_PressesAReadyActionButton_OrContinues()
		{
			BuildFarm(() => managers.gameObject.AddComponent<LetterNFC>());
			SpawnPlayer(ToyType.Tobbins);
			GameObject door = null;
			ActionButtonStoryCondition blue = null;
			StoryActionArea area = StoryArea(1, (a, stages) =>
			{
				blue = Scene.Child(stages[0], "BlueButton").AddComponent<ActionButtonStoryCondition>();
				a.storyStages[0].stageConditions.Add(blue);
				var open = Scene.Child(stages[0], "OpenDoor").AddComponent<EnableDisableStoryAction>();
				door = Scene.Child(a.gameObject, "Door");
				door.SetActive(false);
				open.gameObj = door;
				open.enableOrDisable = true;
				open.waitForConditions = new StoryCondition[] { blue };
				a.storyStages[0].stageActions.Add(open);
			});
			// The continue arrow leads to the start area.
			area.NextArea = startArea;
			area.EnterArea(false);
			EngineHost.Step(3);
			// There is no continue arrow while the story's button is still waiting.
			Assert.False(areaControls.rightArrowAvailable);

			// Not while the choices window is open.
			choicesHud.choicesWindow.SetOpen(true, false);
			ToyEventManager.SimulateScan(ToyType.NFC_Action_Disc);
			EngineHost.Step(3);
			Assert.False(door.activeSelf);
			choicesHud.choicesWindow.SetOpen(false, false);

			// A letter disc does not press the action button.
			ToyEventManager.SimulateScan(ToyType.LETTER_B);
			EngineHost.Step(3);
			Assert.False(door.activeSelf);

			// With the choices window closed, the action disc presses the ready blue button. The
			// door opens and the story ends.
			ToyEventManager.SimulateScan(ToyType.NFC_Action_Disc);
			EngineHost.Step(3);
			Assert.True(door.activeSelf);
			Assert.True(area.AreaDone);
			Assert.True(EngineHost.StepUntil(() => areaControls.rightArrowAvailable, 2f));

			// With the story done the disc presses the continue arrow: on to the next area.
			ToyEventManager.SimulateScan(ToyType.NFC_Action_Disc);
			Assert.True(area.IsExiting);
			Assert.True(EngineHost.StepUntil(() => Map.CurrentArea == startArea, 10f));
		}
	}
}
