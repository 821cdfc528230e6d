using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Toys;
using UnityEngine;
using Xunit;

namespace Tests.Gui
{
	// An area of the chain for the HUD tests: it does nothing on enter and exit and counts moves.
	public class HudArea : PlayerActionArea
	{
		/// <summary>
		/// Counts calls instead of moving on, so a test can see the right arrow's tap reach the
		/// area.
		/// </summary>
		public int nextPresses;
		public bool Busy { set { isBusy = value; } }
		protected override void OnEnterArea(bool fromPrevious, bool fastForward) { }
		protected override IEnumerator OnExitArea(bool toNext) { yield break; }
		public override void EnterNextArea(bool fastForward = false) { nextPresses++; }
	}

	// The HUDs over the world: area arrows, choices, the party letter bar, the intro camera track, the map marker.
	public class HudTests : GuiTest
	{
		static HudArea NewArea(string name)
		{
			var area = Make<HudArea>(name);
			area.areaID = new ActionAreaID();
			return area;
		}

		[Fact]
		public void AreaArrowsFollowTheCurrentAreaAndSendNext()
		{
			AreaControlsGUIController hud = null;
			HudArea area = null;
			Scene(() =>
			{
				GuiCamera();
				Managers();
				hud = AreaControls();
				// Hidden at the start so the test sees it appear only once startButtonAvailable is
				// set.
				hud.startButton.Hide(false);
				area = NewArea("Area");
				area.NextArea = NewArea("Next");
			});
			// With no current area neither arrow is shown.
			Assert.False(hud.leftArrow.isShown || hud.rightArrow.isShown);
			Map.CurrentArea = area;
			// Half a second lets the arrows finish showing.
			Wait(0.5f);
			Assert.True(hud.rightArrow.isShown);
			Assert.False(hud.leftArrow.isShown);

			// Giving the area a previous one is what brings up the left arrow.
			area.PreviousArea = NewArea("Previous");
			hud.startButtonAvailable = true;
			hud.pulsateRightArrow = true;
			Wait(0.5f);
			Assert.True(hud.leftArrow.isShown && hud.startButton.isShown);
			Assert.True(hud.rightArrow.guiAnimation.IsPlaying(GUIAnimation.AnimationTypes.BumpScaling));

			Tap(hud.rightArrow);
			Assert.Equal(1, area.nextPresses);

			// Once the area is busy the arrows are still up after two frames and gone after four.
			area.Busy = true;
			Step(2);
			Assert.True(hud.rightArrow.isShown);
			Step(2);
			Assert.False(hud.rightArrow.isShown || hud.leftArrow.isShown);
			NoExceptions();
		}

		[Fact]
		public void ChoiceHudLaysOutChoicesAndAnswersTapsAndDiscs()
		{
			ChoicesHudGUIController hud = null;
			Scene(() =>
			{
				GuiCamera();
				Managers();
				hud = Make<ChoicesHudGUIController>("Choices");
				hud.choicesWindow = Make<GUIWindow>("Choices window");
				hud.choicesWindow.gameObject.SetActive(false);
				hud.buttons = new Button[3];
				hud.buttonBackgrounds = new Renderer[3];
				for (int i = 0; i < 3; i++)
				{
					var b = hud.buttons[i] = NewButton("Choice" + i, Vector3.zero, hud.choicesWindow.transform);
					Child("icon", b.transform).AddComponent<SpriteRenderer>();
					b.buttonData = i.ToString();
					b.eventReceivers = new[] { hud.gameObject };
					b.eventMessage = "ChoiceButtonPressed";
					hud.buttonBackgrounds[i] = Child("background" + i, hud.choicesWindow.transform).AddComponent<SpriteRenderer>();
				}
			});
			var wig = Art("art");
			// Two choices are given, one fewer than the buttons, so the third must be switched
			// off.
			hud.SetIcons(new[] { wig, wig }, null, new[] { "WigA", "WigB" });
			// Two choices are centred 160 apart, at -80 and 80.
			Assert.Equal(-80f, hud.buttons[0].transform.localPosition.x);
			Assert.Equal(80f, hud.buttons[1].transform.localPosition.x);
			Assert.False(hud.buttons[2].gameObject.activeSelf || hud.buttonBackgrounds[2].enabled);
			Assert.Same(wig, hud.buttons[1].GetComponentInChildren<SpriteRenderer>(true).sprite);

			var picks = new List<int>();
			hud.DisplayChoices(picks.Add);
			Wait(0.5f);
			Assert.True(hud.choicesWindow.isOpen);
			Tap(hud.buttons[1]);
			Assert.Equal(new[] { 1 }, picks);
			// The analytics event uses the name given to that choice in SetIcons.
			Assert.True(Logged("[Analytics] Button action=click event=WigB"));
			// A disc scan answers as well: Plums picks choice 0.
			ToyEventManager.SimulateScan(ToyType.Plums);
			Assert.Equal(new[] { 1, 0 }, picks);
			// Any other scanned type still picks one of the two shown choices.
			ToyEventManager.SimulateScan((ToyType)67);
			Assert.Equal(3, picks.Count);
			Assert.InRange(picks[2], 0, 1);

			hud.Hide();
			// After Hide, scans no longer pick anything.
			ToyEventManager.SimulateScan(ToyType.Cabbage);
			Assert.Equal(3, picks.Count);
			NoExceptions();
		}

		[Fact]
		public void PartyChoicesBarSendsTheChosenLetterToThePartyArea()
		{
			NemieChoicesBar bar = null;
			PartyActionArea party = null;
			WordPromptStoryAction prompt = null;
			AudioClip right = Clip("right"), wrong = Clip("wrong");
			Scene(() =>
			{
				GuiCamera();
				Managers();
				prompt = Make<WordPromptStoryAction>("Prompt");
				prompt.wordID = "*cat";
				prompt.waitForConditions = new StoryCondition[0];
				prompt.waitForActions = new StoryAction[0];
				prompt.enabled = false;
				party = Make<PartyActionArea>("Party");
				party.areaID = new ActionAreaID();
				party.wordPromptAction = prompt;
				party.unlockableRewards = new PartyActionArea.UnlockableReward[0];
				party.nemieSpawnPoints = new Transform[0];
				Set(party, "correctNemiePromptSound", right);
				Set(party, "incorrectNemiePromptSound", wrong);
				bar = Make<NemieChoicesBar>("Letter bar");
				bar.gameObject.SetActive(false);
				bar.letterButtons = new[] { NewButton("L0", V(-200f, 0f), bar.transform), NewButton("L1", Vector3.zero, bar.transform), NewButton("L2", V(200f, 0f), bar.transform) };
			});
			Map.CurrentArea = party;
			prompt.InitializeAction(false);
			prompt.WaitForExecute(0f);
			Assert.True(prompt.ActionWasExecuted);

			// Two letters for three buttons: the third is switched off and each button's data
			// holds its letter.
			bar.SetLetters(new[] { 'c', 'x' });
			bar.ShowBar();
			Wait(0.5f);
			Assert.True(bar.isShown && bar.letterButtons[1].isShown && !bar.letterButtons[2].gameObject.activeSelf);
			Assert.Equal("x", bar.letterButtons[1].buttonData);

			// A wrong letter counts a failed attempt and plays the incorrect sound; the right one
			// keeps the count and plays the correct sound.
			Tap(bar.letterButtons[1]);
			Assert.Equal(1, prompt.FailedAttempts);
			Assert.True(Playing(wrong));
			Tap(bar.letterButtons[0]);
			Assert.Equal(1, prompt.FailedAttempts);
			Assert.True(Playing(right));

			bar.HideBar();
			Wait(0.5f);
			Assert.False(bar.gameObject.activeSelf);
			NoExceptions();
		}

		[Fact]
		public void IntroCameraTrackEndsInCharacterSelection()
		{
			TrackCamera intro = null;
			HudArea start = null;
			PlayerManager players = null;
			FarmMenu menu = null;
			var toys = new List<GameObject>();
			Scene(() =>
			{
				var managers = Managers();
				managers.map = Make<Map>("Map");
				players = managers.playerManager;
				var farmCamera = NewFarmCamera();
				farmCamera.enabled = false;
				// One rig is shared by the managers and the player manager; disabled so it stays
				// still during the intro.
				managers.farmCamera = players.FarmCamera = farmCamera;
				start = NewArea("Start");

				var receiver = Make<MenuEventReceiver>("Menu events");
				managers.menuEventReceiver = receiver.gameObject;
				receiver.toyTypes = ToysHelper.PlayableCharacters;
				foreach (ToyType type in ToysHelper.PlayableCharacters)
				{
					toys.Add(new GameObject(type.ToString()));
				}
				receiver.toys = toys.ToArray();
				receiver.startArea = start;
				// The chosen character object ends up as the parent of that toy's object.
				receiver.playerPrefab = EngineHost.CreatePrefab(() => new GameObject("Player", typeof(FarmPlayer)));

				var gui = Make<FarmGUIController>("GUI");
				menu = gui.FarmMenu = Make<FarmMenu>("Menu");
				menu.gameObject.AddComponent<GUITapLayer>();
				menu.playButton = NewButton("Play", Vector3.zero);
				menu.connectToyButton = NewButton("Connect", Vector3.zero);

				var track = Make<Track>("Intro track");
				track.path = new[] { Child("p0", track.transform).transform, Child("p1", track.transform).transform };
				track.path[0].position = V(0f, 10f, -20f);
				track.path[1].position = V(0f, 5f, -10f);
				intro = Make<Camera>("Intro camera").gameObject.AddComponent<TrackCamera>();
				intro.track = track;
				// With a 1 s duration, at 0.5 s the camera is between the path points (y between
				// 10 and 5); after 1.2 s it rests on the last one and the character has been
				// selected.
				intro.duration = 1f;
			});
			Wait(0.5f);
			Assert.InRange(intro.transform.position.y, 5.5f, 9.5f);
			// No area is entered while the track is still running.
			Assert.Null(Map.CurrentArea);
			Wait(0.7f);

			Near(V(0f, 5f, -10f), intro.transform.position);
			var chosen = players.GetCurrentActiveCharacter();
			Assert.NotNull(chosen);
			Assert.Contains(chosen.characterType, ToysHelper.PlayableCharacters);
			Assert.True(Logged("[Analytics] Character event=Select toyType=" + chosen.characterType.ToString().ToLower()));
			Assert.Same(chosen.characterObject, toys.First(t => t.name == chosen.characterType.ToString()).transform.parent.gameObject);
			Assert.Same(start, Map.CurrentArea);
			Assert.False(menu.connectToyButton.isShown);
			NoExceptions();
		}

		[Fact]
		public void MapMarkerShowsTheCharacterAndBobsItsArrow()
		{
			MapPlayerMarker marker = null;
			GUIAnimation arrow = null;
			var sofia = Art("art");
			Scene(() =>
			{
				marker = Make<MapPlayerMarker>("Marker");
				marker.noNormalState = true;
				marker.gameObject.AddComponent<SpriteRenderer>();
				marker.characterSprites = new[] { new MapPlayerMarker.CharacterMarker { id = "sofia", sprite = sofia } };
				// The arrow rests at y 40 and bobs to about 60, high near 1.15 s and 3.15 s and
				// low near 2.05 s.
				arrow = Make<GUIAnimation>("Arrow", marker.transform, V(0f, 40f));
				marker.arrowAnim = arrow;
			});
			marker.SetCurrentCharacter("sofia");
			Assert.Same(sofia, marker.GetComponent<SpriteRenderer>().sprite);

			Wait(1.15f);
			Assert.InRange(arrow.transform.localPosition.y, 57f, 60.5f);
			Wait(0.9f);
			Assert.InRange(arrow.transform.localPosition.y, 40f, 43f);
			Wait(1.1f);
			Assert.InRange(arrow.transform.localPosition.y, 57f, 60.5f);
		}
	}
}
