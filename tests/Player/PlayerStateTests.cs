using System.Linq;
using RenvoVex;
using UnityEngine;
using Xunit;

namespace Tests.Player
{
	// The state machine and the states that hold, turn, walk or feed the player for the game.
	public class PlayerStateTests : PlayerTest
	{
		/// <summary>
		/// Counts the machine's calls to Begin, End and Update.
		/// </summary>
		private class ProbeState : PlayerState
		{
			public int begins;
			public int ends;
			public int updates;

			protected override void Begin() { begins++; }
			protected override void End() { ends++; }
			public override void Update(float dt) { updates++; }
		}

		private FarmPlayer SpawnPlayer(GameObject toy = null)
		{
			BuildWorld();
			FarmPlayer player = Scan(Toys.ToyType.Tobbins, toy ?? MakeToyPrefab("Tobbins"));
			EngineHost.Step();
			return player;
		}

		[Fact]
		public void SwitchStopsTheOldStateAndStartsTheNewOneOnTheNextFrame()
		{
			FarmPlayer player = SpawnPlayer();
			PlayerStateMachine machine = player.stateMachine;
			ProbeState a = new ProbeState();

			// Only the old state starts stopping. The new one stays pending until the next frame,
			// though InState already reports it.
			machine.SetNewState(a);
			Assert.True(machine.stopping);
			Assert.True(machine.InStopping<PlayerStateFree>());
			Assert.True(player.InState<ProbeState>());
			Assert.IsType<PlayerStateFree>(machine.state);
			Assert.Equal(0, a.begins);
			EngineHost.Step();
			Assert.False(machine.stopping);
			Assert.Same(a, machine.state);
			Assert.Same(a, player.GetState<ProbeState>());
			Assert.Equal(1, a.begins);

			// A transition only leaves the state it names; a second switch while the first is
			// stopping drops the pending state without starting or stopping it.
			ProbeState b = new ProbeState();
			ProbeState c = new ProbeState();
			// Transition<T> acts only when the current state is T; otherwise it returns false and
			// does nothing.
			Assert.False(player.Transition<PlayerStateFree>(b));
			Assert.True(player.Transition<ProbeState>(b));
			Assert.True(a.stopped);
			// c replaces b while a is still stopping, so b is neither begun nor ended.
			machine.SetNewState(c);
			int updatesBefore = a.updates;
			EngineHost.Step(3);
			Assert.Equal(1, a.ends);
			// A stopping state gets no further updates.
			Assert.Equal(updatesBefore, a.updates);
			Assert.Equal(0, b.begins);
			Assert.Equal(0, b.ends);
			Assert.Equal(1, c.begins);
			Assert.True(c.updates >= 1);
		}

		[Fact]
		public void EmptyStateHoldsThePlayerStill()
		{
			FarmPlayer player = SpawnPlayer();
			player.stateMachine.SetNewState(new FarmPlayerEmpty());
			EngineHost.Step();
			Vector3 before = player.transform.position;

			TapAt(new Vector3(3f, 0f, 3f));
			EngineHost.StepSeconds(1f);

			Assert.Equal(before, player.transform.position);
			Assert.IsType<FarmPlayerEmpty>(player.stateMachine.state);
			NoExceptions();
		}

		[Fact]
		public void IdleStandsOnTheGroundAndTurnsToFaceItsTarget()
		{
			FarmPlayer player = SpawnPlayer();
			Transform target = new GameObject("Target").transform;
			target.position = new Vector3(5f, 3f, 0f);
			// Raised 1.5 above the ground. Idle puts it back to y 0 with the agent off.
			player.transform.position = new Vector3(0f, 1.5f, 0f);

			player.stateMachine.SetNewState(new FarmPlayerIdle(target));
			EngineHost.Step();
			Assert.Equal(0f, player.transform.position.y, 3);
			Assert.False(player.navMeshAgent.enabled);
			Assert.False(AnimatorOf(player).GetBool("run"));
			EngineHost.StepSeconds(2f);
			// Faces the target across the ground, not up at it.
			Assert.Equal(90f, player.transform.eulerAngles.y, 0);
			Assert.Equal(0f, player.transform.eulerAngles.x, 1);

			// This form turns to a fixed rotation instead of a transform.
			player.stateMachine.SetNewState(new FarmPlayerIdle(Quaternion.Euler(0f, 200f, 0f)));
			EngineHost.StepSeconds(2f);
			Assert.Equal(200f, player.transform.eulerAngles.y, 0);
			NoExceptions();
		}

		[Fact]
		public void ScriptedWalkArrivesThenRunsItsCallbackOrFacesItsTarget()
		{
			FarmPlayer player = SpawnPlayer();
			Vector3 destination = new Vector3(6f, 0f, 0f);
			int calls = 0;
			player.EnablePlayerControlledMovement();
			player.MoveToDestinationWithCallback(destination, () =>
			{
				calls++;
				// As a party feeding state hands control back on arrival.
				player.EnablePlayerControlledMovement();
			});
			EngineHost.StepSeconds(0.5f);
			Assert.IsType<FarmPlayerPathFind>(player.stateMachine.state);
			Assert.True(AnimatorOf(player).GetBool("run"));
			Assert.True(EngineHost.StepUntil(() => calls > 0, 5f));
			Assert.True(Flat(player.transform.position, destination) < 0.2f);
			EngineHost.Step(3);
			// Re-enabling inside the callback does not run it again: it ran once, three frames on.
			Assert.Equal(1, calls);
			Assert.IsType<PlayerStateAI>(player.stateMachine.state);

			Transform look = new GameObject("Look at").transform;
			look.position = new Vector3(6f, 0f, 10f);
			// From (6, 0, 0) it walks to (6, 0, 4), then faces (6, 0, 10): yaw 0.
			player.MoveToDestination(new Vector3(6f, 0f, 4f), look);
			Assert.True(EngineHost.StepUntil(() => player.stateMachine.state is FarmPlayerIdle, 5f));
			EngineHost.StepSeconds(2f);
			Assert.Equal(0f, player.transform.eulerAngles.y, 0);
			Assert.False(player.navMeshAgent.enabled);

			// Sent back by the character menu: runs all the way, playback scaled to the speed.
			player.stateMachine.SetNewState(new FarmPlayerPathFind(Vector3.zero, true));
			EngineHost.StepSeconds(0.5f);
			Assert.True(AnimatorOf(player).GetBool("run"));
			// The animator speed follows the run speed, so it is no longer 1.
			Assert.NotEqual(1f, AnimatorOf(player).speed);
			Assert.True(EngineHost.StepUntil(() => player.stateMachine.state is FarmPlayerIdle, 5f));
			NoExceptions();
		}

		[Fact]
		public void FeedingHoldsTheFoodThenThrowsItInAnArcAndMovesOnOnceEaten()
		{
			GameObject toy = EngineHost.CreatePrefab(() =>
			{
				GameObject model = MakeToyPrefab("Tobbins");
				GameObject hand = new GameObject("LeftHandSlot");
				hand.transform.parent = model.transform;
				hand.transform.localPosition = new Vector3(0f, 1f, 0f);
				return model;
			});
			FarmPlayer player = SpawnPlayer(toy);
			Animator animator = AnimatorOf(player);
			TriggerSpy spy = TriggerSpy.Watch(animator, "sayinghi", "feelinggreat1");
			GameObject food = EngineHost.CreatePrefab(() => new GameObject("Food"));
			Vector3 place = new Vector3(4f, 0f, 0f);
			// Once the food is eaten, the feed hands over to this state.
			FarmPlayerFeed feed = new FarmPlayerFeed(place, food, new FarmPlayerEmpty());

			player.stateMachine.SetNewState(feed);
			EngineHost.Step(2);
			// The food sits on the model's hand slot, found by name under the player.
			Transform hand = player.transform.Search("LeftHandSlot");
			Assert.Same(hand, feed.FoodObject.transform.parent);
			// Still held at 1.5 s; it is thrown within the next second.
			EngineHost.StepSeconds(1.5f);
			Assert.Same(hand, feed.FoodObject.transform.parent);

			Assert.True(EngineHost.StepUntil(() => feed.FoodObject.transform.parent == null, 1f));
			Vector3 from = hand.position;
			EngineHost.StepSeconds(0.5f);
			// Halfway through the 1 s flight the food is halfway there and up in the air.
			Vector3 middle = feed.FoodObject.transform.position;
			float progress = (middle.x - from.x) / (place.x - from.x);
			Assert.InRange(progress, 0.4f, 0.6f);
			Assert.True(middle.y > from.y);
			// It lands exactly on the place by the end of the flight.
			Assert.True(EngineHost.StepUntil(() => feed.IsDone, 1f));
			Assert.Equal(place, feed.FoodObject.transform.position);

			// It does not move on until the food is collected.
			EngineHost.StepSeconds(3f);
			Assert.Same(feed, player.stateMachine.state);
			feed.OnFoodCollected();
			EngineHost.StepSeconds(1.5f);
			Assert.Same(feed, player.stateMachine.state);
			Assert.True(EngineHost.StepUntil(() => player.stateMachine.state is FarmPlayerEmpty, 1f));
			Assert.Equal(new[] { "sayinghi", "feelinggreat1" }, spy.seen);
			// The eaten food is destroyed and its reference cleared.
			Assert.Null(feed.FoodObject);
			Assert.Empty(Object.FindObjectsOfType<Transform>().Where(t => t.name == "Food(Clone)"));
			NoExceptions();
		}
	}
}
