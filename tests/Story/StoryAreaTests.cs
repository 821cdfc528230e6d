using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests.Story
{
	// A story area as a whole: its stages in turn, finishing, leaving, resetting and its actors' poses.
	public class StoryAreaTests : StoryTest
	{
		[Fact]
		public void StagesRunInTurnAsTheirActionsFinish()
		{
			IntStoryVariable counter = null;
			Animator actor = null;
			Transform point = null, target = null;
			var next = BuildArea(1, s => { }, "next");
			var a = BuildArea(2, s =>
			{
				var fox = s.Actor("Fox");
				actor = MakeAnimator(fox);
				s.area.storyAgents.Add(fox.AddComponent<StoryAgent>());
				counter = s.Actor("Counter").AddComponent<IntStoryVariable>();
				// Stage 0 adds 1 after 0.5 s, then stage 1 adds 10 right away. So the counter
				// reads 0 at 0.3 s and 1 + 10 = 11 by 0.7 s.
				SetVar(s, 0, counter, IntStoryVariable.AssignTypes.Add, 1).actionDelay = 0.5f;
				SetVar(s, 1, counter, IntStoryVariable.AssignTypes.Add, 10);
				point = Scene.Child(null, "CameraPoint").transform;
				target = Scene.Child(null, "CameraTarget").transform;
				// Entering switches the farm camera to ZONES with these two transforms.
				s.area.cameraPoint = point;
				s.area.cameraTarget = target;
			});
			a.area.NextArea = next.area;
			Assert.False(a.actors.activeSelf || a.stages[0].activeSelf || a.final.activeSelf);

			Enter(a);
			Assert.Same(a.area, Map.CurrentArea);
			Assert.True(a.actors.activeSelf && a.stages[0].activeSelf && a.stages[1].activeSelf && a.final.activeSelf);
			Assert.Equal(GameSettings.CameraMode.ZONES, GameSettings.CameraSetting);
			Assert.Same(point, farmCamera.CameraControlNodes[0]);
			Assert.Same(target, farmCamera.Targets[0].target);

			EngineHost.StepSeconds(0.3f);
			Assert.Equal(0, counter.value);
			// The arrow stays hidden while stages are still running.
			Assert.False(areaControls.rightArrow.isShown);
			EngineHost.StepSeconds(0.4f);
			Assert.Equal(11, counter.value);
			// The area passes the stage index to its agents' animators; 1 is the last stage.
			Assert.Equal(1, actor.GetInteger("StoryStage"));
			Assert.True(a.area.AreaDone);
			// The arrow shows up only a couple of frames after AreaDone.
			EngineHost.Step(2);
			Assert.True(areaControls.rightArrow.isShown);
			Assert.False(Exceptions(), ExceptionText());
		}

		[Fact]
		public void AGroupThatIsNotOptionalHoldsItsStageUntilItsActionsAreDone()
		{
			var a = BuildArea(1, s =>
			{
				var group = s.Action<StoryGroupAction>(0);
				// The group is not marked optional, so the abort setting never applies. The stage
				// waits out look's 1 s: not done at 0.5 s, done at 1.5 s.
				group.allowOptionalAbort = true;
				var look = Scene.Child(group.gameObject, "Look").AddComponent<LookAtPointStoryAction>();
				look.storyAgent = s.Actor("Fox");
				look.activeTime = 1f;
				group.groupStage.stageActions.Add(look);
			});
			Enter(a);
			EngineHost.StepSeconds(0.5f);
			Assert.False(a.area.AreaDone);
			EngineHost.StepSeconds(1f);
			Assert.True(a.area.AreaDone);
		}

		[Fact]
		public void FinishingSavesProgressAndUnlocksTheLeastUnlockedRewardOnce()
		{
			Sprite wigIcon = MakeSprite();
			// Counts hat 2, wig 0, boot 1. Finishing gives one to the least unlocked, the wig,
			// giving {2, 1, 1}.
			unlockables.unlockableItems.AddRange(Rewards(wigIcon));
			var a = BuildArea(1, s =>
			{
				s.area.unlockableRewards = new[] { "hat", "wig", "boot" };
				var again = SetVar(s, 0, s.Actor("Scans").AddComponent<IntStoryVariable>(), IntStoryVariable.AssignTypes.Add, 1);
				// Optional, so this action does not keep the stage from finishing on the first
				// frames.
				again.isOptional = true;
				again.isRepeatable = true;
				var scanned = s.Condition<ActionButtonStoryCondition>(0);
				scanned.actionButton = ActionButtonStoryCondition.ActionButton.Red;
				again.waitForConditions = new StoryCondition[] { scanned };
			});
			Enter(a);
			EngineHost.Step(2);

			Assert.True(a.area.AreaDone);
			Assert.Equal(new[] { 2, 1, 1 }, unlockables.unlockableItems.Select(i => i.unlockedCount));
			Assert.True(unlockPopup.isVisible);
			Assert.Same(wigIcon, unlockPopup.unlockableIcon.sprite);
			Assert.True(PlayerProgression.HasCompletedStory("book", "com.test.test-area"));
			Assert.Single(EngineHost.Log, l => l.message == "[Analytics] ActionArea event=Complete key=test-area");

			// Scanning the red button runs the optional repeatable action of the done stage again: no second reward.
			Toys.ToyEventManager.SimulateScan(Toys.ToyType.ActionButtonRed);
			EngineHost.Step(12);
			// A value above 1 means the action ran again after the area was already done.
			Assert.True(a.area.GetComponentInChildren<IntStoryVariable>(true).value > 1);
			Assert.Equal(new[] { 2, 1, 1 }, unlockables.unlockableItems.Select(i => i.unlockedCount));

			EngineHost.Step(5);
			Restart();
			// The new reward list starts again at {2, 0, 1}, so {2, 1, 1} after the restart has to
			// come from saved progress. configure runs before anything wakes, so loading sees this
			// list.
			StartFarm(() => unlockables.unlockableItems.AddRange(Rewards(null)));
			Assert.Equal(new[] { 2, 1, 1 }, unlockables.unlockableItems.Select(i => i.unlockedCount));
			Assert.True(PlayerProgression.HasCompletedStory("book", "com.test.test-area"));
		}

		static Unlockables.Unlockable[] Rewards(Sprite wigIcon)
		{
			return new[]
			{
				new Unlockables.Unlockable { nameID = "hat", unlockedCount = 2, maxCount = 5 },
				new Unlockables.Unlockable { nameID = "wig", unlockedCount = 0, maxCount = 5, icon = wigIcon },
				new Unlockables.Unlockable { nameID = "boot", unlockedCount = 1, maxCount = 5 },
			};
		}

		[Fact]
		public void TheRightArrowRunsTheFinalStageAndEntersTheNextArea()
		{
			IntStoryVariable finale = null;
			var next = BuildArea(1, s => { }, "next");
			var a = BuildArea(1, s =>
			{
				finale = s.Actor("Finale").AddComponent<IntStoryVariable>();
				// Stage -1 is the final stage, which runs only when the area is left.
				SetVar(s, -1, finale, IntStoryVariable.AssignTypes.Set, 7).actionDelay = 0.5f;
			});
			a.area.NextArea = next.area;
			next.area.PreviousArea = a.area;
			Enter(a);
			EngineHost.Step(3);
			Assert.True(areaControls.rightArrow.isShown);

			areaControls.rightArrow.SimulateClick();
			EngineHost.Step();
			// The 0.5 s delay of the final stage keeps the area busy and current.
			Assert.True(a.area.IsBusy);
			Assert.Same(a.area, Map.CurrentArea);
			EngineHost.StepSeconds(0.6f);
			Assert.Equal(7, finale.value);
			EngineHost.Step(2);
			Assert.Same(next.area, Map.CurrentArea);
			Assert.False(a.stages[0].activeSelf || a.final.activeSelf);
			Assert.True(next.stages[0].activeSelf);
			Assert.True(Logged("[Analytics] ActionArea event=Enter key=next"));
			Assert.Equal(Map.LeaveType.MoveNext, Map.LastAreaLeave);
			Assert.True(Map.LastAreaDone);
			Assert.False(Exceptions(), ExceptionText());
		}

		[Fact]
		public void LeavingAnUnfinishedAutoForwardAreaFadesOutAndForcesItDone()
		{
			BoolStoryCondition never = null;
			var next = BuildArea(1, s => { }, "next");
			var a = BuildArea(1, s =>
			{
				var wait = SetVar(s, 0, s.Actor("V").AddComponent<IntStoryVariable>(), IntStoryVariable.AssignTypes.Set, 1);
				// Nothing sets this condition, so stage 0 never ends by itself.
				never = s.Condition<BoolStoryCondition>(0);
				wait.waitForConditions = new StoryCondition[] { never };
				// canAutoForward lets the right arrow show on an area that is not done.
				s.area.canAutoForward = true;
			});
			a.area.NextArea = next.area;
			var seat = new GameObject("Seat");
			// Seated and sitting, so the test can check that leaving unparents the player and ends
			// the sit.
			player.transform.parent = seat.transform;
			player.animationController.Sit();
			Enter(a);
			EngineHost.Step(3);
			Assert.False(a.area.AreaDone);
			Assert.True(areaControls.rightArrow.isShown);

			areaControls.rightArrow.SimulateClick();
			EngineHost.Step(2);
			Assert.True(ScreenFade.IsFadingOut);
			// Leaving switches areas only once the fade out is over.
			EngineHost.StepSeconds(1.1f);
			Assert.True(a.area.AreaDone);
			Assert.Null(player.transform.parent);
			Assert.IsType<FarmPlayerIdle>(player.stateMachine.state);
			Assert.False(playerAnimator.GetBool("sit"));
			Assert.Same(next.area, Map.CurrentArea);
			EngineHost.StepSeconds(1.2f);
			Assert.True(ScreenFade.IsFadingIn);
			Assert.False(Exceptions(), ExceptionText());
		}

		[Fact]
		public void TheResetButtonRestoresTheAreaAndPlaysItAgain()
		{
			GameObject fox = null;
			Transform spot = null;
			IntStoryVariable progress = null, finale = null;
			var a = BuildArea(2, s =>
			{
				fox = s.Actor("Fox");
				var animator = MakeAnimator(fox);
				var walk = fox.AddComponent<TrackFollower>();
				spot = Scene.Child(s.actors, "Spot").transform;
				spot.position = new Vector3(4f, 0f, 2f);
				progress = s.Actor("Progress").AddComponent<IntStoryVariable>();
				finale = s.Actor("Finale").AddComponent<IntStoryVariable>();
				// Resetting puts the fox back at its pose on entry (the origin, with "happy" off)
				// and restores its components.
				s.area.resetTransforms = new[] { new StoryActionArea.ResetTransform { transform = fox.transform, resetParams = new[] { "happy" } } };
				s.area.resetVariables = new StoryVariable[] { progress };

				// Stage 0 waits for a scan of the blue action button, then moves, cheers and stills the fox.
				var scan = s.Condition<ActionButtonStoryCondition>(0);
				var move = s.Action<TranslateStoryAction>(0);
				move.actor = fox.transform;
				move.translateTo = spot;
				var look = s.Action<AnimateStoryAction>(0);
				look.animator = animator;
				look.parameters = new[] { new AnimateStoryAction.ParameterUpdate { name = "happy", type = AnimateStoryAction.ParameterType.Bool, boolValue = true } };
				var still = s.Action<EnableDisableStoryAction>(0);
				still.component = walk;
				var count = SetVar(s, 0, progress, IntStoryVariable.AssignTypes.Set, 3);
				foreach (StoryAction action in new StoryAction[] { move, look, still, count })
					action.waitForConditions = new StoryCondition[] { scan };
				SetVar(s, -1, finale, IntStoryVariable.AssignTypes.Set, 9);
			});
			// The reset teleports through the map, which needs an entry for this area.
			PutOnMap(a);
			Enter(a);
			EngineHost.Step(3);
			Toys.ToyEventManager.SimulateScan(Toys.ToyType.ActionButtonBlue);
			EngineHost.Step(3);
			var animatorOfFox = fox.GetComponent<Animator>();
			Assert.Equal(new Vector3(4f, 0f, 2f), fox.transform.position);
			Assert.True(animatorOfFox.GetBool("happy"));
			Assert.False(fox.GetComponent<TrackFollower>().enabled);
			Assert.Equal(3, progress.value);
			Assert.True(areaControls.resetButton.isShown);

			areaControls.resetButton.SimulateClick();
			EngineHost.StepUntil(() => !map.IsTeleporting, 5f);
			// Resetting does not run the final stage, so finale stays 0.
			Assert.Equal(0, finale.value);
			Assert.Equal(Vector3.zero, fox.transform.position);
			Assert.False(animatorOfFox.GetBool("happy"));
			Assert.True(fox.GetComponent<TrackFollower>().enabled);
			Assert.Equal(0, progress.value);
			Assert.Same(a.area, Map.CurrentArea);
			Assert.True(Logged("[Analytics] ActionArea event=Teleport key=test-area"));
			EngineHost.Step(3);
			// Stage 0 waits for a new scan, so the fox does not move again.
			Assert.Equal(Vector3.zero, fox.transform.position);
			Assert.False(a.area.AreaDone);
			Assert.False(Exceptions(), ExceptionText());
		}

		[Fact]
		public void ActorsKeepTheirPoseWhileTheirAreaIsUnloaded()
		{
			GameObject fox = null;
			var c = BuildArea(1, s => { }, "c");
			var b = BuildArea(1, s => { }, "b");
			var a = BuildArea(1, s =>
			{
				fox = s.Actor("Fox");
				var animator = MakeAnimator(fox);
				s.area.resetTransforms = new[] { new StoryActionArea.ResetTransform { transform = fox.transform, resetParams = new[] { "sleeping" } } };
				var sleep = s.Action<AnimateStoryAction>(0);
				sleep.animator = animator;
				sleep.parameters = new[] { new AnimateStoryAction.ParameterUpdate { name = "sleeping", type = AnimateStoryAction.ParameterType.Bool, boolValue = true } };
			}, "a");
			a.area.NextArea = b.area;
			b.area.PreviousArea = a.area;
			b.area.NextArea = c.area;
			c.area.PreviousArea = b.area;
			Enter(a);
			EngineHost.Step(3);
			Assert.True(fox.GetComponent<Animator>().GetBool("sleeping"));

			a.area.EnterNextArea();
			EngineHost.StepUntil(() => Map.CurrentArea == b.area && !b.area.IsBusy, 5f);
			EngineHost.Step(3);
			b.area.EnterNextArea();
			EngineHost.StepUntil(() => Map.CurrentArea == c.area && !c.area.IsBusy, 5f);
			// Two areas away, a's actors are switched off.
			Assert.False(a.actors.activeSelf);
			EngineHost.Step(3);
			c.area.EnterPreviousArea();
			EngineHost.StepUntil(() => Map.CurrentArea == b.area && !b.area.IsBusy, 5f);

			Assert.True(a.actors.activeSelf);
			// Coming back next door switches a's actors on with the pose they had.
			Assert.True(fox.GetComponent<Animator>().GetBool("sleeping"));
			Assert.False(Exceptions(), ExceptionText());
		}
	}
}
