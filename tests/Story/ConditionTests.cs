using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests.Story
{
	// What story actions wait for: action buttons, the continue button, and conditions on logic, state and flags.
	public class ConditionTests : StoryTest
	{
		/// <summary>
		/// Adds 1 to v each time the action runs, so v tells whether, and how often, its conditions
		/// were met.
		/// </summary>
		static SetVariableStoryAction Counting(Area s, int stage, IntStoryVariable v, params StoryCondition[] waitFor)
		{
			return SetVar(s, stage, v, IntStoryVariable.AssignTypes.Add, 1, waitFor);
		}

		[Fact]
		public void AScannedActionButtonOfTheRightColourLetsTheStoryGoOn()
		{
			IntStoryVariable red = null, indexed = null, index = null, gate = null, late = null;
			var a = BuildArea(1, s =>
			{
				red = s.Actor("Red").AddComponent<IntStoryVariable>();
				indexed = s.Actor("Indexed").AddComponent<IntStoryVariable>();
				index = s.Actor("Index").AddComponent<IntStoryVariable>();
				gate = s.Actor("Gate").AddComponent<IntStoryVariable>();
				late = s.Actor("Late").AddComponent<IntStoryVariable>();
				var redButton = s.Condition<ActionButtonStoryCondition>(0);
				redButton.actionButton = ActionButtonStoryCondition.ActionButton.Red;
				Counting(s, 0, red, redButton);
				var byIndex = s.Condition<ActionButtonStoryCondition>(0);
				byIndex.actionButtonIndexVar = index;
				Counting(s, 0, indexed, byIndex);
				// The scan holds for ten frames only: an action that also waits for a gate opened later misses it.
				var green = s.Condition<ActionButtonStoryCondition>(0);
				green.actionButton = ActionButtonStoryCondition.ActionButton.Green;
				var open = s.Condition<VariableStoryCondition>(0);
				open.condition.variable = gate;
				open.condition.compareType = IntStoryVariable.CompareTypes.EqualTo;
				open.condition.compareValue = 1;
				Counting(s, 0, late, green, open);
			});
			// Index 2 selects the button that the blue scan triggers; the red scan below does not
			// meet it.
			index.value = 2;
			Enter(a);
			EngineHost.Step(2);

			Toys.ToyEventManager.SimulateScan(Toys.ToyType.ActionButtonGreen);
			// Twelve steps outlast the ten-frame hold of the green scan, so opening the gate
			// afterwards is too late.
			EngineHost.Step(12);
			gate.value = 1;
			Toys.ToyEventManager.SimulateScan(Toys.ToyType.ActionButtonRed);
			EngineHost.Step(2);
			Assert.Equal(new[] { 1, 0, 0 }, new[] { red.value, indexed.value, late.value });
			Assert.True(Logged("ActionButtonStoryCondition condition activated using Red"));

			Toys.ToyEventManager.SimulateScan(Toys.ToyType.ActionButtonBlue);
			EngineHost.Step(2);
			Assert.Equal(1, indexed.value);

			// The action disc triggers whichever action button is awaited.
			Toys.ToyEventManager.SimulateScan(Toys.ToyType.NFC_Action_Disc);
			EngineHost.Step(2);
			Assert.Equal(1, late.value);
			Assert.True(a.area.AreaDone);
			Assert.False(Exceptions(), ExceptionText());
		}

		[Fact]
		public void TheContinueButtonShowsWhileAwaitedAndMeetsItsConditionWhenPressed()
		{
			IntStoryVariable first = null, together = null;
			var a = BuildArea(2, s =>
			{
				first = s.Actor("First").AddComponent<IntStoryVariable>();
				together = s.Actor("Together").AddComponent<IntStoryVariable>();
				Counting(s, 0, first, s.Condition<ContinueStoryCondition>(0));
				var one = s.Condition<ContinueStoryCondition>(1);
				var two = s.Condition<ContinueStoryCondition>(1);
				// With skipQueuing on both, one press meets them together instead of one per
				// press.
				one.skipQueuing = two.skipQueuing = true;
				Counting(s, 1, together, one);
				Counting(s, 1, together, two);
			});
			Enter(a);
			EngineHost.Step(10);
			// Only stage 0's single continue condition is awaited, so the count is 1.
			Assert.Equal(1, areaControls.extraContinueCount);
			Assert.True(areaControls.rightArrow.isShown);

			areaControls.rightArrow.SimulateClick();
			EngineHost.Step(10);
			Assert.Equal(1, first.value);
			// Stage 1 now awaits its two continue conditions.
			Assert.Equal(2, areaControls.extraContinueCount);

			// The action disc presses the continue button; both skip-queuing conditions are met by one press.
			Toys.ToyEventManager.SimulateScan(Toys.ToyType.NFC_Action_Disc);
			EngineHost.Step(3);
			Assert.Equal(2, together.value);
			Assert.Equal(0, areaControls.extraContinueCount);
			Assert.True(a.area.AreaDone);
			Assert.False(Exceptions(), ExceptionText());
		}

		[Fact]
		public void TheContinueButtonShowsForAnActionWaitingForAnyOfItsActionsOnceALaterOneIsDone()
		{
			IntStoryVariable after = null;
			var a = BuildArea(1, s =>
			{
				var closed = s.Condition<VariableStoryCondition>(0);
				closed.condition.variable = Var(s, "Gate");
				closed.condition.compareValue = 1;
				after = Var(s, "After");
				var action = Counting(s, 0, after, s.Condition<ContinueStoryCondition>(0));
				// With waitForAnyAction, one finished action in the list is enough, even while the
				// other keeps waiting.
				action.waitForActions = new StoryAction[] { Counting(s, 0, Var(s, "Never"), closed), Counting(s, 0, Var(s, "Done")) };
				action.waitForAnyAction = true;
			});
			Enter(a);
			EngineHost.Step(10);
			Assert.Equal(1, areaControls.extraContinueCount);
			areaControls.rightArrow.SimulateClick();
			EngineHost.Step(3);
			Assert.Equal(1, after.value);
		}

		[Fact]
		public void ConditionsOnLogicStateAndFlagsGateTheirActions()
		{
			IntStoryVariable score = null, tobbins = null, sofia = null, before = null, notWhile = null, twoOfThree = null, tapped = null, keyed = null;
			StoryAction slow = null, second = null;
			var a = BuildArea(1, s =>
			{
				IntStoryVariable Var(string n) => s.Actor(n).AddComponent<IntStoryVariable>();
				score = Var("Score"); tobbins = Var("Tobbins"); sofia = Var("Sofia"); before = Var("Before");
				notWhile = Var("NotWhile"); twoOfThree = Var("TwoOfThree"); tapped = Var("Tapped"); keyed = Var("Keyed");

				var add = s.Action<SetVariableStoryAction>(0);
				add.varAssignment.variable = score;
				add.varAssignment.assignType = IntStoryVariable.AssignTypes.Add;
				add.varAssignment.setValue = 3;
				var atLeast = s.Condition<VariableStoryCondition>(0);
				atLeast.condition.variable = score;
				atLeast.condition.compareType = IntStoryVariable.CompareTypes.GreaterThanOrEqual;
				atLeast.condition.compareValue = 3;
				// Starting from 0, add makes Score 3, which meets >= 3, and this action adds 1 for
				// a total of 4.
				second = Counting(s, 0, score, atLeast);

				var isTobbins = s.Condition<CharacterStoryCondition>(0);
				isTobbins.characterType = Toys.ToyType.Tobbins;
				Counting(s, 0, tobbins, isTobbins);
				var isSofia = s.Condition<CharacterStoryCondition>(0);
				isSofia.characterType = Toys.ToyType.Sofia;
				// Optional: the player is Tobbins, so this never counts, yet the area can still
				// finish.
				Counting(s, 0, sofia, isSofia).isOptional = true;

				// slow runs for a while (a wait of 1 s on the fox), then two more wait on it.
				var fox = s.Actor("Fox");
				var look = s.Action<LookAtPointStoryAction>(0);
				look.storyAgent = fox;
				look.activeTime = 1f;
				slow = look;
				var notBefore = s.Condition<BeforeActionsStoryCondition>(0);
				notBefore.actions = new[] { slow };
				// Met while slow has not finished, so it counts at once and stays at 1.
				Counting(s, 0, before, notBefore);
				var idle = s.Condition<NotWhenActionsRunStoryCondition>(0);
				idle.actions = new[] { slow };
				var afterSlow = Counting(s, 0, notWhile, idle);
				afterSlow.actionDelay = 0.2f;
				// add and second finish early, which makes two of the three without waiting for
				// slow.
				var two = s.Condition<WaitActionsStoryCondition>(0);
				two.actions = new[] { slow, add, second };
				two.waitForCount = 2;
				Counting(s, 0, twoOfThree, two);

				var tap = s.Condition<BoolStoryCondition>(0);
				Counting(s, 0, tapped, tap);
				// player.OnInteraction meets the conditions in this list.
				player.interactionActivates.Add(tap);
				var key = s.Condition<DebugWaitKeyCondition>(0);
				key.keyCode = KeyCode.Keypad1;
				Counting(s, 0, keyed, key);
			});
			Enter(a);
			EngineHost.Step(3);
			Assert.Equal(4, score.value);
			Assert.Equal(1, tobbins.value);
			Assert.Equal(0, sofia.value);
			Assert.Equal(1, before.value);
			Assert.Equal(1, twoOfThree.value);
			// slow is still running, so the action waiting for it to stop has not counted yet.
			Assert.Equal(0, notWhile.value);
			Assert.True(Logged("DebugWaitKeyCondition is still being used"));

			player.OnInteraction(null);
			EngineHost.PressKey(KeyCode.Keypad1);
			EngineHost.Step(2);
			Assert.Equal(1, tapped.value);
			Assert.Equal(1, keyed.value);
			// Not done yet: slow runs for 1 s, and notWhile waits for it to end.
			Assert.False(a.area.AreaDone);

			EngineHost.StepSeconds(1.3f);
			Assert.Equal(1, notWhile.value);
			Assert.Equal(1, before.value);
			Assert.True(a.area.AreaDone);
			Assert.False(Exceptions(), ExceptionText());
		}

		[Fact]
		public void VariableAssignmentsAndComparisonsFollowTheirOperation()
		{
			var v = new GameObject("V").AddComponent<IntStoryVariable>();
			var other = new GameObject("Other").AddComponent<IntStoryVariable>();
			var set = new IntStoryVariable.Assignment { variable = v };
			int Assign(IntStoryVariable.AssignTypes type, int value) { set.assignType = type; set.setValue = value; set.Assign(); return v.value; }
			// 6 | 3 = 7, 7 & 13 = 5 (0111 & 1101), 5 & ~1 = 4, 4 + 5 = 9, and 9 - 2 = 7.
			Assert.Equal(6, Assign(IntStoryVariable.AssignTypes.Set, 6));
			Assert.Equal(7, Assign(IntStoryVariable.AssignTypes.BitwiseOr, 3));
			Assert.Equal(5, Assign(IntStoryVariable.AssignTypes.BitwiseAnd, 13));
			Assert.Equal(4, Assign(IntStoryVariable.AssignTypes.BitwiseAndNot, 1));
			Assert.Equal(9, Assign(IntStoryVariable.AssignTypes.Add, 5));
			Assert.Equal(7, Assign(IntStoryVariable.AssignTypes.Subtract, 2));

			// A random pick covers both ends of its range; "not the current one" never repeats the value.
			set.assignType = IntStoryVariable.AssignTypes.RandomizeSet;
			set.randomizeMinimum = 1;
			set.randomizeMaximum = 3;
			// 200 draws all fall between the minimum and maximum, both included.
			var seen = Enumerable.Range(0, 200).Select(_ => { set.Assign(); return v.value; }).Distinct().OrderBy(x => x);
			Assert.Equal(new[] { 1, 2, 3 }, seen);
			set.dontRandomizeCurrent = true;
			for (int i = 0; i < 50; i++)
			{
				int before = v.value;
				set.Assign();
				Assert.NotEqual(before, v.value);
				Assert.InRange(v.value, 1, 3);
			}

			// A maximum below the minimum is raised to it, with a warning that says so.
			set.randomizeMaximum = 0;
			// VerifySetup still returns true after correcting the maximum.
			Assert.True(set.VerifySetup(null));
			Assert.Equal(1, set.randomizeMaximum);
			Assert.True(Logged("The randomize maximum value is lower than the randomize minimum value."));

			// Bit tests: 6 has a bit of 3 but not both; another variable replaces the value compared with.
			v.value = other.value = 6;
			var c = new IntStoryVariable.Condition { variable = v, compareValue = 3 };
			bool Is(IntStoryVariable.CompareTypes type) { c.compareType = type; return c.IsTrue(); }
			// 6 & 3 = 2: some bit of 3 is set, but not all of them.
			Assert.Equal(new[] { true, false, false }, new[] { Is(IntStoryVariable.CompareTypes.BitwiseAndAny), Is(IntStoryVariable.CompareTypes.BitwiseAnd), Is(IntStoryVariable.CompareTypes.BitwiseAndNot) });
			c.compareWithVariable = other;
			// Now 6 is compared with other's 6, not with the fixed 3.
			Assert.True(Is(IntStoryVariable.CompareTypes.EqualTo));
		}

		[Fact]
		public void ListsWithAMissingActionNameTheirOwnConditionInTheWarning()
		{
			var a = BuildArea(1, s =>
			{
				s.Condition<NotWhenActionsRunStoryCondition>(0).actions = new StoryAction[] { null };
				s.Condition<WaitActionsStoryCondition>(0).actions = new StoryAction[] { null };
				// One action listed in two stages.
				var shared = s.Action<SetVariableStoryAction>(0);
				shared.varAssignment.variable = s.Actor("V").AddComponent<IntStoryVariable>();
				// Replaces the stage list with stage 0 plus an empty stage 1, then lists the
				// shared action again in stage 1.
				s.area.storyStages = new[] { s.area.storyStages[0], new StoryActionArea.StoryStage() };
				s.area.storyStages[1].stageActions.Add(shared);
			});
			Enter(a);
			Assert.True(Logged("NotWhenActionsRunStoryCondition has action at index 0 set to null!"));
			Assert.True(Logged("WaitActionsStoryCondition has action at index 0 set to null!"));
			Assert.True(Logged("A story action is referred multiple times in the story action area! Current Stage: 0 New Stage: 1"));
		}
	}
}
