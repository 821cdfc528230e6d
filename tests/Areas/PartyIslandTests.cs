using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Tests.Areas.Parts;
using Toy = Toys.ToyType;

namespace Tests.Areas
{
	// The party island: reward animals, arriving and leaving, hunger and the group prompt, the letter
	// prompt with its Nemie, the joker disc, feeding and the happy life, the HUD arrows.
	public class PartyIslandTests : EngineTest
	{
		static Nemie[] Nemies() { return All<Nemie>(); }
		static Toy Disc(char letter) { return (Toy)(letter - 'A' + 1); }
		static Material Skin(PartyIslandAnimal goat, string part) { return goat.transform.Find(part).GetComponent<SkinnedMeshRenderer>().sharedMaterial; }

		// A goat gone hungry at its trough, its group activated by the disc of its side.
		static PartyIslandAnimal PromptedGoat(PartyIsland p)
		{
			p.Arrive();
			var goat = p.Goats.Single();
			Set(goat, "hunger", 10f);
			Assert.True(EngineHost.StepUntil(() => p.group.IsHungryState() && PartyGroupHungryState.IsPromptingLeft, 20f));
			PartyIsland.Scan(Toy.ActionButtonBlue);
			Assert.True(EngineHost.StepUntil(() => p.prompt.ActionWasExecuted, 20f));
			return goat;
		}

		// The prompted goat fed through the joker disc.
		static PartyIslandAnimal FeedingGoat(PartyIsland p)
		{
			var goat = PromptedGoat(p);
			PartyIsland.Scan(Toy.LETTER_ALL);
			Assert.True(EngineHost.StepUntil(() => goat.CurrentState is PartyAnimalFeedingState, 10f));
			return goat;
		}

		[Fact]
		public void RewardAnimalsTakeFreeSpotsInTheirGroupWithTheNextSkins()
		{
			var p = PartyIsland.Build(2);
			p.party.PrepareArea();
			var goats = p.Goats;
			Assert.All(goats, g => Assert.Same(p.group, g.AnimalGroup));
			Assert.Equal(2, goats.Select(g => g.transform.position).Distinct().Count());
			Assert.Equal(new[] { "brown", "white" }, goats.Select(g => Skin(g, "Body").name).OrderBy(n => n));
			Assert.All(goats, g => Assert.Null(Skin(g, "Horns")));

			p.farm.unlockables.UnlockItem("goat", 2);
			p.party.PrepareArea();
			Assert.Equal("black", Skin(p.Goats[2], "Body").name);
			Assert.Equal(Vector3.zero, All<PartyIslandAnimal>().Single(g => g.transform.parent == null).transform.position);
			Assert.True(Logged("Reward [goat] was spawned with no spawn points left."));
			p.party.PrepareArea();
			Assert.Equal(4, All<PartyIslandAnimal>().Length);
		}

		[Fact]
		public void ArrivingPutsThePlayerOnTheTrailWithTheZooCameraPartyMusicAndTheHud()
		{
			var p = PartyIsland.Build(1);
			p.farm.map.SetLastArea(p.start, Map.LeaveType.MoveNext, false);
			p.party.EnterArea(true);
			Assert.Same(p.party, Map.CurrentArea);
			Assert.Equal(Vector3.zero, p.farm.player.transform.position);
			Assert.Equal(p.party.cameraPoint.position, p.farm.camera.transform.position);
			Assert.Equal(Quaternion.LookRotation(p.party.cameraLookAt.position - p.party.cameraPoint.position), p.farm.camera.transform.rotation);
			Assert.Equal(GameSettings.CameraMode.ZOO, GameSettings.CameraSetting);
			Assert.Same(p.farm.player.transform, p.farm.camera.Targets.Single().target);
			Assert.True(p.farm.player.InState<FarmPlayerWalkTrail>() && p.farm.mapGui.mapButtonIsContinue);
			Assert.True(Heard(p.farm.partyMusic));
			EngineHost.StepSeconds(1.1f);
			Assert.Equal(0.5f, SoundGroup.GetGroupVolume("music"), 3);
			Assert.True(p.farm.spawnBar.isShown && p.farm.hud.navLeftButton.isShown && p.farm.hud.navRightButton.isShown);

			// The map hides the bar for a while; the music fades down after ten seconds.
			p.farm.mapGui.Show();
			EngineHost.Step();
			Assert.False(p.farm.spawnBar.isShown);
			p.farm.mapGui.Hide();
			EngineHost.StepSeconds(1f);
			Assert.True(p.farm.spawnBar.isShown);
			EngineHost.StepSeconds(14f);
			Assert.InRange(SoundGroup.GetGroupVolume("music"), 0.3f, 0.45f);
		}

		[Fact]
		public void LeavingTeleportsBackRestoresMusicAndHudAndClearsTheNemies()
		{
			var p = PartyIsland.Build(1);
			p.Arrive();
			foreach (char c in "BCDE") PartyIsland.Scan(Disc(c));
			var spawned = Nemies();
			Assert.Equal(4, spawned.Length);
			EngineHost.Step();
			// More than three: three of them are handed to the jet.
			Assert.Equal(NemieDespawnJet.State.Entering, p.jet.CurrentState);
			Assert.Equal(3, spawned.Count(n => n.forceBusy));
			Assert.Equal(1, "BCDE".Count(c => p.party.IsNemieSpawned(c)));

			p.party.EnterNextArea(true);
			Assert.True(EngineHost.StepUntil(() => Map.CurrentArea == p.start, 5f));
			Assert.All(spawned, n => Assert.True(n == null));
			Assert.False(p.jet.gameObject.activeSelf);
			Assert.True(Heard(p.farm.originalMusic) && !p.farm.mapGui.mapButtonIsContinue);
			EngineHost.StepSeconds(1.5f);
			Assert.Equal(1f, SoundGroup.GetGroupVolume("music"), 3);
			Assert.False(p.farm.spawnBar.isShown || p.farm.hud.navLeftButton.isShown);

			// Arrived by teleport from somewhere the map does not know: the map opens instead.
			p.party.EnterArea(true);
			p.farm.map.SetLastArea(p.party, Map.LeaveType.Teleport, false);
			p.party.EnterNextArea(true);
			Assert.True(Logged("Unable to find area to teleport back to. Opening map."));
			Assert.True(p.farm.mapGui.IsOpen);
		}

		[Fact]
		public void HungryGoatGoesToItsTroughAndItsGroupPromptsOnItsSideOfTheScreen()
		{
			var p = PartyIsland.Build(1);
			p.Arrive();
			var goat = p.Goats.Single();
			Set(goat, "hunger", 10f);
			Assert.True(EngineHost.StepUntil(() => goat.CurrentState is PartyAnimalHungryState, 2f));
			Assert.True(Logged("Hungry Goat") && goat.GetComponent<Animator>().GetBool("sad"));

			Assert.True(EngineHost.StepUntil(() => goat.IsHungryAndReady, 20f));
			Assert.True((goat.transform.position - new Vector3(-4f, 0f, 4f)).magnitude < 0.6f);
			Assert.Equal(180f, goat.transform.eulerAngles.y, 1);
			Assert.True(EngineHost.StepUntil(() => PartyGroupHungryState.IsPromptingLeft, 2f));
			var icon = All<ObjectGUILocator>().Single();
			Assert.Equal("Party-Icon-Blue(Clone)", icon.name);
			Assert.True(EngineHost.StepUntil(() => icon.GetComponentInChildren<Button>(true).isShown, 1f));
			Assert.True(!p.farm.hud.navLeftButton.isShown && p.farm.hud.navRightButton.isShown);

			PartyIsland.Scan(Toy.ActionButtonGreen);
			EngineHost.Step(2);
			Assert.True(p.group.IsHungryState());
			PartyIsland.Scan(Toy.ActionButtonBlue);
			EngineHost.Step(2);
			Assert.IsType<PartyAnimalPromptState>(goat.CurrentState);
			Assert.False(PartyGroupHungryState.IsPromptingLeft);
			Assert.True(EngineHost.StepUntil(() => icon == null, 2f));
		}

		[Fact]
		public void PromptOffersTheLetterAmongThreeAndTheRightDiscSpawnsTheNemieThatCompletesIt()
		{
			var p = PartyIsland.Build(1);
			var goat = PromptedGoat(p);
			char answer = p.prompt.Word.Letters[0];
			var offered = p.farm.choicesBar.letterButtons.Select(b => b.buttonData[0]).ToArray();
			Assert.True(p.farm.choicesBar.isShown && p.farm.wordPrompt.gameObject.activeSelf);
			Assert.Contains(answer, offered);
			Assert.Equal(3, offered.Distinct().Count());
			Assert.DoesNotContain('Q', offered);

			char wrong = offered.First(c => c != answer);
			PartyIsland.Scan(Disc(wrong));
			Assert.True(Heard(p.incorrect) && Nemies().Length == 0);

			PartyIsland.Scan(Disc(answer));
			var nemie = Nemies().Single();
			Assert.True(Heard(p.correct) && nemie.completeAfterStart && p.party.IsNemieSpawned(answer));
			Assert.Equal(answer.ToString(), nemie.nemieCharacter);
			Assert.True(EngineHost.StepUntil(() => goat.CurrentState is PartyAnimalFeedingState, 10f));
			Assert.True(p.prompt.Word.IsWordCompleted());
			Assert.True(EngineHost.StepUntil(() => nemie == null, 2f));
		}

		[Fact]
		public void ChoicesBarPickActsAsAScanAndThreeWrongPicksSendTheGoatBackHungry()
		{
			var p = PartyIsland.Build(1);
			var goat = PromptedGoat(p);
			char answer = p.prompt.Word.Letters[0];
			var buttons = p.farm.choicesBar.letterButtons;
			var wrong = buttons.First(b => b.buttonData[0] != answer);
			for (int i = 0; i < 3; i++) wrong.SimulateClick();
			EngineHost.Step(2);
			Assert.IsType<PartyAnimalHungryState>(goat.CurrentState);
			Assert.True(p.farm.spawnBar.isShown && !p.farm.choicesBar.isShown);

			// The player walks back to the trail, and the still hungry group prompts again.
			Assert.True(EngineHost.StepUntil(() => p.farm.player.InState<FarmPlayerWalkTrail>() && PartyGroupHungryState.IsPromptingLeft, 20f));
			PartyIsland.Scan(Toy.ActionButtonBlue);
			Assert.True(EngineHost.StepUntil(() => p.prompt.ActionWasExecuted && p.farm.choicesBar.isShown, 20f));
			answer = p.prompt.Word.Letters[0];
			buttons.First(b => b.buttonData[0] == answer).SimulateClick();
			Assert.Equal(answer.ToString(), Nemies().Single().nemieCharacter);
			Assert.True(EngineHost.StepUntil(() => goat.CurrentState is PartyAnimalFeedingState, 10f));
		}

		// The prompt read the player's position every frame while no player had come.
		[Fact]
		public void GoatPromptedBeforeThePlayerArrivesWaitsForThePlayer()
		{
			var p = PartyIsland.Build(1);
			p.party.PrepareArea();
			var goat = p.Goats.Single();
			EngineHost.Step();
			goat.SetState("Prompt", true);
			EngineHost.Step(3);
			NoExceptions();
			Assert.IsType<PartyAnimalPromptState>(goat.CurrentState);
		}

		[Fact]
		public void PromptNeverLeavesOutZAmongTheWrongChoices()
		{
			Random.InitState(7);
			var p = PartyIsland.Build(1);
			var goat = PromptedGoat(p);
			var wrongs = new HashSet<char>();
			for (int i = 0; i < 150; i++)
			{
				goat.SetState("Prompt", true);
				EngineHost.Step();
				char answer = p.prompt.Word.Letters[0];
				wrongs.UnionWith(p.farm.choicesBar.letterButtons.Select(b => b.buttonData[0]).Where(c => c != answer));
			}
			Assert.Equal("ABCDEFGHIJKLMNOPRSTUVWXYZ", new string(wrongs.OrderBy(c => c).ToArray()));
		}

		[Fact]
		public void JokerStandsForTheFirstLetterWakesHungryGroupsOrLeavesTheParty()
		{
			var p = PartyIsland.Build(1);
			var goat = PromptedGoat(p);
			PartyIsland.Scan(Toy.LETTER_ALL);
			Assert.Equal(p.prompt.Word.Letters[0].ToString(), Nemies().Single().nemieCharacter);
			Assert.True(EngineHost.StepUntil(() => goat.CurrentState is PartyAnimalFeedingState, 10f));

			goat.SetState("Hungry");
			Assert.True(EngineHost.StepUntil(() => PartyGroupHungryState.IsPromptingLeft && p.farm.player.InState<FarmPlayerWalkTrail>(), 20f));
			PartyIsland.Scan(Toy.LETTER_ALL);
			EngineHost.Step(2);
			Assert.IsType<PartyAnimalPromptState>(goat.CurrentState);

			goat.SetState("Happy");
			EngineHost.Step(2);
			p.prompt.DeinitializeAction();
			Set(p.prompt, "executedAction", false);
			PartyIsland.Scan(Toy.LETTER_ALL);
			Assert.True(EngineHost.StepUntil(() => Map.CurrentArea == p.start, 5f));
		}

		[Fact]
		public void FedGoatEatsTwoThrownPortionsThenTheGroupIsHappyAndThePlayerWalksBack()
		{
			var p = PartyIsland.Build(1);
			var goat = FeedingGoat(p);
			EngineHost.Step(2);
			Assert.Equal(GameSettings.CameraMode.SET_POINT, GameSettings.CameraSetting);
			Assert.Equal(new Vector3(-4f, 3f, -2f), p.farm.camera.CameraControlNodes.Single().position);
			Assert.True(!p.farm.spawnBar.isShown && !p.farm.choicesBar.isShown && Heard(p.munch));

			// The goat turns to the player, and the carrot flies from the player's hand in an arc.
			var animator = goat.GetComponent<Animator>();
			Assert.True(EngineHost.StepUntil(() => Spawned("Carrot") != null, 3f));
			var carrot = Spawned("Carrot");
			EngineHost.StepSeconds(0.75f);
			Assert.True(carrot.position.y > 0.5f);
			Assert.True(EngineHost.StepUntil(() => animator.GetBool("eating"), 2f));
			Assert.Equal(goat.transform.TransformPoint(0f, 0f, 1f), carrot.position);
			Vector3 toPlayer = p.farm.player.transform.position - goat.transform.position;
			toPlayer.y = 0f;
			Assert.True(Vector3.Dot(goat.transform.forward, toPlayer.normalized) > 0.99f);

			// The eating animation's events: the first portion is eaten, a second is thrown.
			goat.SendMessage("DespawnFoodEvent");
			goat.SendMessage("FinishedEatingEvent");
			Assert.False(animator.GetBool("eating"));
			Assert.True(EngineHost.StepUntil(() => animator.GetBool("eating"), 3f));
			goat.SendMessage("FinishedEatingEvent");
			EngineHost.Step(2);
			Assert.IsType<PartyAnimalHappyState>(goat.CurrentState);
			Assert.Equal("Happy", p.group.CurrentState.StateName);
			Assert.True(!Heard(p.munch) && Count("Carrot") == 0 && p.farm.spawnBar.isShown);
			Assert.Equal(GameSettings.CameraMode.ZOO, GameSettings.CameraSetting);
			Assert.True(EngineHost.StepUntil(() => p.farm.player.InState<FarmPlayerWalkTrail>(), 10f));

			// Leaving now does not make the fed goat hungry again.
			p.party.EnterNextArea(true);
			Assert.True(EngineHost.StepUntil(() => Map.CurrentArea == p.start, 5f));
			EngineHost.Step(2);
			Assert.IsType<PartyAnimalHappyState>(goat.CurrentState);
		}

		// Feeding's full hide, made while the map had the bars hidden for a while, did not stick: the
		// choices bar came back when the map closed.
		[Fact]
		public void FeedingThatStartsBehindTheMapKeepsTheBarsHiddenWhenItCloses()
		{
			var p = PartyIsland.Build(1);
			var goat = PromptedGoat(p);
			p.farm.mapGui.Show();
			EngineHost.Step(2);
			PartyIsland.Scan(Toy.LETTER_ALL);
			Assert.True(EngineHost.StepUntil(() => goat.CurrentState is PartyAnimalFeedingState, 10f));
			p.farm.mapGui.Hide();
			EngineHost.StepSeconds(1f);
			Assert.False(p.farm.choicesBar.isShown || p.farm.spawnBar.isShown);
		}

		[Fact]
		public void LeavingDuringFeedingLetsTheGoatEatOnWithoutThePlayer()
		{
			var p = PartyIsland.Build(1);
			var goat = FeedingGoat(p);
			// Turned away, the goat is still turning to the player when the player has gone.
			goat.transform.rotation = Quaternion.Euler(0f, 270f, 0f);
			p.party.EnterNextArea(true);
			Assert.True(EngineHost.StepUntil(() => goat.GetComponent<Animator>().GetBool("eating"), 5f));
			NoExceptions();
		}

		[Fact]
		public void HappyGoatWandersAndALookWithNothingToSeeEndsAtOnce()
		{
			Random.InitState(11);
			var p = PartyIsland.Build(1);
			p.Arrive();
			var goat = p.Goats.Single();
			var happy = goat.GetComponent<PartyAnimalHappyState>();
			happy.doAnimationChance = 0f;
			happy.lookAroundChance = 1f;
			var sight = Go("Kite", null, goat.transform.position + new Vector3(3f, 0f, 0f));
			sight.tag = "PartyInterest";
			Set(goat, "hunger", 0f);
			Assert.True(EngineHost.StepUntil(() => goat.GetComponent<UnityEngine.AI.NavMeshAgent>().hasPath, 5f));
			sight.SetActive(false);

			// Counts the pauses between walks that last a whole look (a second or more).
			int longPauses = 0, walks = 0, still = 0;
			Vector3 last = goat.transform.position;
			for (int i = 0; i < 30 * 60 && walks < 12; i++)
			{
				EngineHost.Step();
				bool moved = (goat.transform.position - last).sqrMagnitude > 1e-6f;
				last = goat.transform.position;
				if (!moved) still++;
				else
				{
					if (still > 0) walks++;
					if (still >= 28) longPauses++;
					still = 0;
				}
			}
			Assert.True(walks >= 12, "walks " + walks);
			Assert.InRange(longPauses, 0, 7);
		}

		[Fact]
		public void HudArrowsWalkThePlayerAlongTheTrail()
		{
			var p = PartyIsland.Build(1);
			p.Arrive();
			var hud = p.farm.hud;
			Listen(hud.navLeftButton, hud, "OnNavigationLeft");
			Listen(hud.navRightButton, hud, "OnNavigationRight");
			EngineHost.Step();

			hud.navLeftButton.SimulateClick();
			Assert.True(EngineHost.StepUntil(() => p.farm.player.transform.position.x < -5.5f, 10f));
			hud.navRightButton.SimulateClick();
			Assert.True(EngineHost.StepUntil(() => p.farm.player.GetState<FarmPlayerWalkTrail>().IsPathDone && p.farm.player.transform.position.x > -0.5f, 10f));
			Assert.Equal(0f, p.farm.player.transform.position.x, 1);
			hud.navRightButton.SimulateClick();
			Assert.True(EngineHost.StepUntil(() => p.farm.player.transform.position.x > 5.5f, 15f));
		}
	}
}
