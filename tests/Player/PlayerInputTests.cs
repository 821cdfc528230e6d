using System.Collections.Generic;
using System.Linq;
using RenvoVex;
using UnityEngine;
using Xunit;

namespace Tests.Player
{
	// Taps and the joystick as the active character takes them: walking to the ground, reacting
	// to what was tapped, controlled movement and the idle emotes of an untouched screen.
	public class PlayerInputTests : PlayerTest
	{
		/// <summary>
		/// Picks up the PlayerPressedEvent message by name, so the method stays private and is
		/// never called here. It records each sender so a test can count presses.
		/// </summary>
		private class PressedRecorder : MonoBehaviour
		{
			public readonly List<GameObject> pressedBy = new List<GameObject>();
			private void PlayerPressedEvent(GameObject by) { pressedBy.Add(by); }
		}

		/// <summary>
		/// The extra frame after the scan lets the new character run before a test taps.
		/// </summary>
		private FarmPlayer SpawnPlayer(GameObject toy = null)
		{
			FarmPlayer player = Scan(Toys.ToyType.Tobbins, toy ?? MakeToyPrefab("Tobbins"));
			EngineHost.Step();
			return player;
		}

		[Fact]
		public void TapOnTheGroundWalksThePlayerThereUnderTheMarker()
		{
			GameObject ramp = null;
			GameObject marker = null;
			BuildWorld(() =>
			{
				ramp = Box("Ramp", new Vector3(-8f, 0f, 4f), new Vector3(4f, 1f, 4f));
				ramp.transform.rotation = Quaternion.Euler(0f, 0f, 20f);
				marker = new GameObject("Marker");
			});
			FarmPlayer player = SpawnPlayer();
			// The marker is given after spawning. The step lets the player hide it while there is
			// no tap path.
			player.MovementMarker = marker;
			EngineHost.Step();
			Assert.False(marker.activeSelf);

			Vector3 target = new Vector3(5f, 0f, 0f);
			TapAt(target);
			Assert.True(marker.activeSelf);
			// The ground box is 1 tall and centred at y -0.5, so its top is at y 0, where the
			// target lies.
			Assert.True(Vector3.Distance(marker.transform.position, target) < 0.01f);
			Assert.True(Vector3.Distance(marker.transform.up, Vector3.up) < 0.01f);
			EngineHost.StepSeconds(0.5f);
			Assert.True(AnimatorOf(player).GetBool("run"));
			// Heading toward +x is a yaw of 90 degrees.
			Assert.Equal(90f, player.transform.eulerAngles.y, 0);
			// The marker hides on arrival. 5 m at walkSpeed 3 takes about 1.7 s, well inside 5 s.
			Assert.True(EngineHost.StepUntil(() => !marker.activeSelf, 5f));
			Assert.True(Flat(player.transform.position, target) < 0.05f);
			Assert.False(AnimatorOf(player).GetBool("run"));

			// On a slope the marker lies along the ground.
			TapAt(new Vector3(-8f, 0f, 4f) + ramp.transform.up * 0.5f);
			Assert.True(marker.activeSelf);
			Assert.True(Vector3.Distance(marker.transform.up, ramp.transform.up) < 0.01f);
			NoExceptions();
		}

		[Fact]
		public void TapOnAnInteractableMakesItReactInsteadOfWalking()
		{
			InteractibleObject crate = null;
			BuildWorld(() =>
			{
				// Centred at y 0.5 with size 1, the crate sits on the ground. The tap below hits
				// its top face at y 1.
				GameObject box = Box("Crate", new Vector3(4f, 0.5f, 4f), Vector3.one);
				crate = box.AddComponent<InteractibleObject>();
				// With no renderers there is nothing to highlight, so the sound is the reaction to
				// check.
				crate.interactionRenderers = new Renderer[0];
				crate.interactionSound = Clip("creak");
			});
			FarmPlayer player = SpawnPlayer();

			TapAt(crate.transform.position + Vector3.up * 0.5f);
			Assert.True(Playing("creak"));
			EngineHost.StepSeconds(1f);
			// With no spawn point set, the player stays at the origin where it spawned.
			Assert.True(Flat(player.transform.position, Vector3.zero) < 0.01f);
			Assert.IsType<PlayerStateFree>(player.stateMachine.state);
			NoExceptions();
		}

		[Fact]
		public void JoystickMovesThePlayerAlongTheCameraAndCancelsATapPath()
		{
			BuildWorld();
			FarmPlayer player = SpawnPlayer();
			TapAt(new Vector3(6f, 0f, 0f));
			// Five frames give the agent its path, which the stick must then clear.
			EngineHost.Step(5);
			Assert.True(player.navMeshAgent.hasPath);
			Vector3 start = player.transform.position;

			player.JoystickActive = true;
			player.JoystickInput = new Vector3(0f, 0f, -1f);
			EngineHost.Step();
			Assert.False(player.navMeshAgent.hasPath);
			EngineHost.StepSeconds(1f);
			// walkSpeed 3 from the prefab covers at most about 3 m in one second. The range leaves
			// room for speeding up.
			Vector3 moved = player.transform.position - start;
			// The camera looks along +z: the stick moves the player on that axis at walk speed.
			Assert.InRange(moved.z, 2.4f, 3.2f);
			Assert.InRange(moved.x, -0.5f, 0.5f);
			Assert.Equal(0f, player.transform.eulerAngles.y, 0);
			Assert.True(AnimatorOf(player).GetBool("run"));

			player.JoystickActive = false;
			// Three frames to come to rest; after that the position must not change at all.
			EngineHost.Step(3);
			Vector3 stopped = player.transform.position;
			EngineHost.StepSeconds(0.5f);
			Assert.Equal(stopped, player.transform.position);
			Assert.False(AnimatorOf(player).GetBool("run"));
			NoExceptions();
		}

		[Fact]
		public void ControlledMovementWalksToTapsAndCheersAtMostEveryTwentySeconds()
		{
			BuildWorld();
			FarmPlayer player = SpawnPlayer();
			// The spy is set up before controlled movement starts, so the cheer made on entry is
			// caught.
			TriggerSpy spy = TriggerSpy.Watch(AnimatorOf(player), "happy");
			player.EnablePlayerControlledMovement();
			EngineHost.Step(2);
			Assert.IsType<PlayerStateAI>(player.stateMachine.state);
			Assert.Equal(1, EngineHost.Log.Count(l => l.message == "Did special behaviour"));

			EngineHost.StepSeconds(2.5f);
			Vector3 target = new Vector3(-5f, 0f, 5f);
			TapAt(target);
			EngineHost.StepSeconds(0.5f);
			Assert.True(AnimatorOf(player).GetBool("run"));
			Assert.True(EngineHost.StepUntil(() => Flat(player.transform.position, target) < 0.2f, 5f));
			EngineHost.StepSeconds(5f);
			Assert.False(AnimatorOf(player).GetBool("run"));
			// About 10 s since the first cheer (2.5 + 0.5 + a 7 m walk of about 2.4 s + 5), so
			// there is no second one yet.
			Assert.Equal(1, EngineHost.Log.Count(l => l.message == "Did special behaviour"));
			EngineHost.StepSeconds(12f);
			// Now past 20 s, the second cheer has come, with a happy trigger for each.
			Assert.Equal(2, EngineHost.Log.Count(l => l.message == "Did special behaviour"));
			Assert.Equal(2, spy.seen.Count);

			player.DisablePlayerControlledMovement();
			EngineHost.Step(2);
			Assert.IsType<PlayerStateFree>(player.stateMachine.state);
			NoExceptions();
		}

		[Fact]
		public void TapOnThePlayerMakesItReactAndActivatesWaitingConditions()
		{
			BoolStoryCondition waiting = null, idle = null;
			// This must be set before BuildWorld, which builds the player prefab with it.
			playerSetup = go => go.AddComponent<PressedRecorder>();
			EngineHost.RegisterResource("Sounds/MC/tobbins/mc_tobbins_hi", Clip("mc_tobbins_hi"));
			BuildWorld(() =>
			{
				waiting = new GameObject("Waiting condition").AddComponent<BoolStoryCondition>();
				idle = new GameObject("Idle condition").AddComponent<BoolStoryCondition>();
			});
			GameObject toy = EngineHost.CreatePrefab(() =>
			{
				GameObject model = MakeToyPrefab("Tobbins");
				UnitInteraction unit = model.AddComponent<UnitInteraction>();
				unit.unitType = "tobbins";
				// With no sounds listed, only the Hi clip registered above is found. Hence the Bye
				// message below.
				unit.sounds = new List<UnitInteraction.Sound>();
				return model;
			});
			FarmPlayer player = SpawnPlayer(toy);
			TriggerSpy spy = TriggerSpy.Watch(AnimatorOf(player), "wave", "dancing");
			UnitInteraction interaction = player.GetComponentInChildren<UnitInteraction>();
			interaction.SetInteractionEvents(new[]
			{
				new UnitInteraction.InteractEvent
				{
					animTriggerName = "wave",
					animEmote = EmoteIDs.Dancing,
					audioClips = new[] { new UnitInteraction.InteractSound { soundID = UnitInteraction.SoundIDs.Hi, startOffset = 0.5f } },
					busyTime = 2f,
				}
			});
			Assert.True(Logged("Unable to find audio [Bye] for character [tobbins]."));
			// waiting is started before the tap so the tap can meet it. idle is never started and
			// stays in the list.
			waiting.InitializeCondition();
			waiting.StartWaitingFor(null);
			player.interactionActivates.Add(waiting);
			player.interactionActivates.Add(idle);

			Vector3 body = player.transform.position + Vector3.up;
			TapAt(body);
			Assert.Equal(new[] { "wave", "dancing" }, spy.seen);
			Assert.False(Playing("mc_tobbins_hi"));
			// 0.6 s passes the sound's 0.5 s start offset.
			EngineHost.StepSeconds(0.6f);
			Assert.True(Playing("mc_tobbins_hi"));
			Assert.True(waiting.IsConditionMet());
			Assert.Equal(new[] { idle }, player.interactionActivates);
			Assert.Single(player.GetComponent<PressedRecorder>().pressedBy);
			Assert.True(Flat(player.transform.position, Vector3.zero) < 0.01f);

			// Busy for its busy time: a second tap gets no reaction until then.
			TapAt(body);
			// Inside the 2 s busy time there are no new triggers, but the press is still sent.
			Assert.Equal(2, spy.seen.Count);
			EngineHost.StepSeconds(2f);
			TapAt(body);
			Assert.Equal(new[] { "wave", "dancing", "wave", "dancing" }, spy.seen);
			// Three taps give three presses: the press goes out even while busy.
			Assert.Equal(3, player.GetComponent<PressedRecorder>().pressedBy.Count);
			Assert.Empty(EngineHost.Log.Where(l => l.type == LogType.Exception));
		}

		[Fact]
		public void UntouchedScreenMakesTheActiveCharacterPlayAnIdleEmote()
		{
			playerSetup = go =>
			{
				FarmPlayer p = go.GetComponent<FarmPlayer>();
				p.inactiveEmotes = new[] { new FarmPlayer.PlayerInactiveEmote { emote = EmoteIDs.Sad, sound = Clip("yawn") } };
			};
			BuildWorld();
			FarmPlayer player = SpawnPlayer();
			TriggerSpy spy = TriggerSpy.Watch(AnimatorOf(player), "sad");
			AudioSource voice = player.GetComponent<AudioSource>();

			EngineHost.StepSeconds(10f);
			// This tap restarts the untouched count. Without it, 20 s would already have brought
			// an emote.
			TapAt(new Vector3(0f, 0f, 1f));
			EngineHost.StepSeconds(10f);
			Assert.Empty(spy.seen);
			// 10 s after the tap there is none, at 15.5 s there is one, so the wait lies between
			// those.
			EngineHost.StepSeconds(5.5f);
			Assert.Single(spy.seen);
			Assert.True(voice.isPlaying);
			// The next one comes 15 to 20 s later.
			EngineHost.StepSeconds(14.5f);
			Assert.Single(spy.seen);
			Assert.True(EngineHost.StepUntil(() => spy.seen.Count == 2, 6f));
			NoExceptions();
		}
	}
}
