using UnityEngine;
using Xunit;

namespace Tests.Story
{
	// The story moving and posing the player and its actors.
	public class MovementTests : StoryTest
	{
		[Fact]
		public void ThePlayerWalksATrackIsStoppedAndTeleported()
		{
			Transform end = null;
			// The teleport target, keyed "other". PutOnMap puts both areas on the map so the key
			// can be found.
			var other = BuildArea(1, s => { }, "other");
			var a = BuildArea(3, s =>
			{
				var walk = s.Action<PlayerMovementStoryAction>(0);
				var track = Scene.Child(walk.gameObject, "Track").AddComponent<Track>();
				var start = Scene.Child(track.gameObject, "Start").transform;
				end = Scene.Child(track.gameObject, "End").transform;
				end.position = new Vector3(3f, 0f, 0f);
				track.path = new[] { start, end };
				// At 2 units per second, the 3-unit track takes about 1.5 s.
				walk.movementSpeed = 2f;
				walk.snapToGround = false;
				s.Action<PlayerSetStateStoryAction>(1).playerState = PlayerSetStateStoryAction.States.Empty;
				var teleport = s.Action<TeleportStoryAction>(2);
				teleport.areaKey = "other";
				teleport.waitForConditions = new StoryCondition[] { s.Condition<ContinueStoryCondition>(2) };
			});
			PutOnMap(a, other);
			Enter(a);
			EngineHost.StepSeconds(0.5f);
			Assert.IsType<FarmPlayerTrack>(player.stateMachine.state);
			// After 0.5 s, the player is still partway along the track.
			Assert.InRange(player.transform.position.x, 0.1f, 2.9f);
			Assert.True(playerAnimator.GetBool("walk") || playerAnimator.GetBool("run"));

			EngineHost.StepSeconds(2f);
			Assert.Equal(end.position.x, player.transform.position.x, 1);
			// After 2.5 s in total, the walk and the state change are done, and stage 2 waits for
			// continue.
			Assert.Equal(2, a.area.CurrentStageIndex);
			Assert.IsType<FarmPlayerEmpty>(player.stateMachine.state);

			areaControls.rightArrow.SimulateClick();
			// Waits for the area to change and the teleport to end, for up to 5 s.
			EngineHost.StepUntil(() => Map.CurrentArea == other.area && !map.IsTeleporting, 5f);
			Assert.Same(other.area, Map.CurrentArea);
			// Leaving the area deactivates its stage objects.
			Assert.False(a.stages[0].activeSelf);
			Assert.False(Exceptions(), ExceptionText());
		}

		[Fact]
		public void ActorsTurnHideScaleAndShake()
		{
			GameObject fox = null, mouse = null, tree = null, bell = null;
			LookAtPointStoryAction look = null;
			IntStoryVariable spot = null;
			Transform[] holes = new Transform[3];
			var a = BuildArea(1, s =>
			{
				fox = s.Actor("Fox");
				look = s.Action<LookAtPointStoryAction>(0);
				look.storyAgent = fox;
				look.lookAtPoint = s.Actor("Carrot").transform;
				look.lookAtPoint.position = new Vector3(5f, 0f, 0f);
				look.rotationSpeed = 90f;
				look.timeControlled = false;
				// The turn ends when the fox faces the target, not after a set time.
				look.dotProductControlled = true;

				mouse = s.Actor("Mouse");
				mouse.AddComponent<TrackFollower>();
				spot = Var(s, "Spot");
				var hide = s.Action<HideGameStoryAction>(0);
				hide.hideObject = mouse.transform;
				hide.hideIndexVariable = spot;
				for (int i = 0; i < 3; i++)
				{
					holes[i] = s.Actor("Hole" + i).transform;
					holes[i].position = new Vector3(i * 2f, 0f, 4f);
				}
				hide.hideLocations = holes;

				tree = s.Actor("Tree");
				var grow = s.Action<ScaleStoryAction>(0);
				grow.actor = tree.transform;
				grow.targetScale = new Vector3(2f, 2f, 2f);

				bell = s.Actor("Bell");
				bell.transform.localPosition = new Vector3(0f, 1f, 0f);
				var shake = s.Action<ShakeStoryAction>(0);
				shake.actor = bell.transform;
				shake.shakeTime = 1f;
				shake.shakeXlimit = new Vector2(-0.5f, 0.5f);
				shake.shakeYlimit = shake.shakeZlimit = Vector2.zero;
			});
			Enter(a);
			EngineHost.StepSeconds(0.2f);

			// The fox turns from facing forward toward the carrot on its right, and counts as looking once
			// its rotation is close to the target (|dot| above 1 - 0.1).
			Assert.False(look.IsActionDone());
			// The mouse is put at the hole whose index the action wrote to Spot, and its track
			// follower is turned off.
			Assert.Equal(holes[spot.value].position, mouse.transform.position);
			Assert.False(mouse.GetComponent<TrackFollower>().enabled);
			Assert.InRange(bell.transform.localPosition.x, -0.5f, 0.5f);
			EngineHost.StepSeconds(0.4f);
			Assert.True(look.IsActionDone());
			// At 90 degrees per second, 0.6 s turns the fox about 54 degrees, so it may still be
			// short of facing right.
			Assert.InRange(Quaternion.Angle(fox.transform.rotation, Quaternion.LookRotation(Vector3.right)), 0f, 52f);
			// Halfway through growing, the tree is between its start scale of 1 and the target of
			// 2.
			Assert.InRange(tree.transform.localScale.x, 1.05f, 1.95f);

			EngineHost.StepSeconds(0.8f);
			Assert.Equal(new Vector3(2f, 2f, 2f), tree.transform.localScale);
			// Once the 1 s shake ends, the bell is back at its starting local position.
			Assert.Equal(new Vector3(0f, 1f, 0f), bell.transform.localPosition);
			Assert.True(a.area.AreaDone);
			Assert.False(Exceptions(), ExceptionText());
		}
	}
}
