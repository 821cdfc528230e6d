using System.Collections.Generic;
using System.Linq;
using RenvoVex;
using UnityEngine;
using Xunit;

namespace Tests.Player
{
	// Moving along tracks: the transition rail between areas, the party walk trail, a story walk
	// along a track, and the path data the tracks give.
	public class PlayerTrackTests : PlayerTest
	{
		private PlayerTransitionArea rail, previous, next;

		private static PlayerTransitionArea Area(string name)
		{
			PlayerTransitionArea area = new GameObject(name).AddComponent<PlayerTransitionArea>();
			area.areaID = new ActionAreaID();
			return area;
		}

		private FarmPlayer BuildRail(bool slide)
		{
			playerSetup = go =>
			{
				FarmPlayer p = go.GetComponent<FarmPlayer>();
				p.SlidingParticles = new GameObject("Smoke").AddComponent<ParticleSystem>();
				ParticleSystem.MainModule smoke = p.SlidingParticles.main;
				// The smoke must not start on its own; it waits for the landing event.
				smoke.playOnAwake = false;
				p.SlidingParticles.transform.parent = go.transform;
				p.SlidingSound = Clip("slide");
			};
			BuildWorld(() =>
			{
				AddAreaSystems();
				previous = Area("Previous area");
				next = Area("Next area");
				rail = Area("Rail");
				rail.Camera = farmCamera;
				rail.slide = slide;
				// 10 m along x in three nodes. The camera path runs parallel, 5 up and 8 back.
				rail.TransitionAreaPath = MakeTrack("Rail path", new Vector3(0f, 0f, 0f), new Vector3(5f, 0f, 0f), new Vector3(10f, 0f, 0f));
				rail.CameraPath = MakeTrack("Rail camera", new Vector3(0f, 5f, -8f), new Vector3(10f, 5f, -8f));
				rail.audioForward = Clip("whoosh forward");
				rail.audioBackward = Clip("whoosh back");
				rail.NextArea = next;
				rail.PreviousArea = previous;
			});
			GameObject toy = EngineHost.CreatePrefab(() =>
			{
				GameObject model = MakeToyPrefab("Tobbins");
				UnitWalkEvents walk = model.AddComponent<UnitWalkEvents>();
				// The model's own source, where the slide sound is checked below to loop.
				walk.walkAudio = model.GetComponent<AudioSource>();
				walk.walkEvents = new UnitWalkEvents.WalkEvents[0];
				walk.feetTransforms = new Transform[0];
				return model;
			});
			FarmPlayer player = Scan(Toys.ToyType.Tobbins, toy);
			EngineHost.Step();
			return player;
		}

		[Fact]
		public void RailRunsIntoTheNextAreaAndWhenReversedIntoThePreviousOne()
		{
			FarmPlayer player = BuildRail(false);
			rail.EnterArea(false);
			EngineHost.Step();
			Assert.IsType<FarmPlayerRail>(player.stateMachine.state);
			Assert.True(rail.IsInTransition);
			Assert.True(Playing("whoosh forward"));
			Assert.Same(player.transform, farmCamera.Targets.Single().target);
			Assert.Equal(GameSettings.CameraMode.TRACK, GameSettings.CameraSetting);
			Assert.Same(rail.CameraPath, farmCamera.currentTrack);

			EngineHost.StepSeconds(1f);
			Assert.True(AnimatorOf(player).GetBool("run"));
			// After 1 s at x 2.5 to 3.5, about 3 m/s.
			Assert.InRange(player.transform.position.x, 2.5f, 3.5f);
			Assert.Equal(90f, player.transform.eulerAngles.y, 0);
			Assert.True(farmCamera.currentTrackPosition > 0.2f);
			// The remaining 7 m at that pace fits well inside 4 s.
			Assert.True(EngineHost.StepUntil(() => Map.CurrentArea == next, 4f));
			Assert.True(Vector3.Distance(player.transform.position, new Vector3(10f, 0f, 0f)) < 0.05f);
			Assert.False(rail.IsInTransition);

			// Held by the next area, then back on the rail, where the child turns round.
			player.stateMachine.SetNewState(new FarmPlayerIdle((Transform)null));
			EngineHost.Step();
			Map.CurrentArea = null;
			rail.EnterArea(false);
			EngineHost.StepSeconds(1.5f);
			float turnedAt = player.transform.position.x;
			// Both the state and the rail are turned, so the run heads back toward x 0.
			player.GetState<FarmPlayerRail>().MoveForward = false;
			rail.IsTransitionForward = false;
			EngineHost.StepSeconds(0.5f);
			Assert.True(player.transform.position.x < turnedAt);
			Assert.True(EngineHost.StepUntil(() => Map.CurrentArea == previous, 4f));
			// The previous area is reached at the rail's start, the origin.
			Assert.True(Vector3.Distance(player.transform.position, Vector3.zero) < 0.05f);
			Assert.Empty(EngineHost.Log.Where(l => l.type == LogType.Exception || l.type == LogType.Error));
		}

		[Fact]
		public void RailSlideSmokesFromTheLandingUntilTheSlideEnds()
		{
			FarmPlayer player = BuildRail(true);
			AudioSource modelAudio = player.avatar.current.GetComponent<AudioSource>();
			rail.EnterArea(false);
			EngineHost.Step(3);
			// Sliding sets slide, not run. The smoke waits for OnLand.
			Assert.True(AnimatorOf(player).GetBool("slide"));
			Assert.False(AnimatorOf(player).GetBool("run"));
			Assert.False(player.SlidingParticles.isPlaying);

			// Sent by hand: the empty controller plays no clips to raise the event.
			player.avatar.current.SendMessage("OnLand", new AnimationEvent());
			Assert.True(player.SlidingParticles.isPlaying);
			Assert.True(modelAudio.isPlaying);
			Assert.True(modelAudio.loop);
			Assert.Equal("slide", modelAudio.clip.name);

			Assert.True(EngineHost.StepUntil(() => Map.CurrentArea == next, 5f));
			// Leaving the rail state stops the slide animation, the smoke and the loop.
			player.stateMachine.SetNewState(new FarmPlayerIdle((Transform)null));
			EngineHost.Step();
			Assert.False(AnimatorOf(player).GetBool("slide"));
			Assert.False(player.SlidingParticles.isPlaying);
			Assert.False(modelAudio.isPlaying);
			Assert.Empty(EngineHost.Log.Where(l => l.type == LogType.Exception || l.type == LogType.Error));
		}

		[Fact]
		public void LeavingTheRailEarlyFadesOutAndPutsThePlayerAtTheEnd()
		{
			FarmPlayer player = BuildRail(false);
			rail.EnterArea(false);
			EngineHost.StepSeconds(1f);
			// Leaving mid-rail clears the area at once. Behind the fade the player is put at the
			// rail's end.
			rail.LeaveArea(true);
			Assert.Null(Map.CurrentArea);
			Assert.True(EngineHost.StepUntil(() => ScreenFade.IsFaded, 2f));
			// Two frames after the fade for the move to land.
			EngineHost.Step(2);
			Assert.True(Vector3.Distance(player.transform.position, new Vector3(10f, 0f, 0f)) < 0.05f);
			Assert.IsType<FarmPlayerIdle>(player.stateMachine.state);
			Assert.False(rail.IsInTransition);
			Assert.True(EngineHost.StepUntil(() => !ScreenFade.IsFaded && !ScreenFade.IsBusy, 3f));
			Assert.Empty(EngineHost.Log.Where(l => l.type == LogType.Exception || l.type == LogType.Error));
		}

		private WalkTrail trail;
		private PartyIslandHud hud;
		private Track[] cameraTracks;

		private FarmPlayer BuildTrail()
		{
			PartyActionArea partyArea = null;
			BuildWorld(() =>
			{
				AddAreaSystems();
				trail = new GameObject("Walk trail").AddComponent<WalkTrail>();
				cameraTracks = new[]
				{
					MakeTrack("Camera 0", new Vector3(0f, 5f, -8f), new Vector3(4f, 5f, -8f)),
					MakeTrack("Camera 1", new Vector3(4f, 5f, -8f), new Vector3(12f, 5f, -8f)),
					MakeTrack("Camera 2", new Vector3(12f, 5f, -8f), new Vector3(16f, 5f, -8f)),
				};
				trail.tracks = new[]
				{
					new WalkTrail.TrackEntry { moveTrack = MakeTrack("Trail 0", new Vector3(0f, 0f, 0f), new Vector3(4f, 0f, 0f)), cameraTrack = cameraTracks[0] },
					new WalkTrail.TrackEntry { moveTrack = MakeTrack("Trail 1", new Vector3(4f, 0f, 0f), new Vector3(8f, 0f, 0f), new Vector3(12f, 0f, 0f)), cameraTrack = cameraTracks[1] },
					new WalkTrail.TrackEntry { moveTrack = MakeTrack("Trail 2", new Vector3(12f, 0f, 0f), new Vector3(16f, 0f, 0f)), cameraTrack = cameraTracks[2] },
				};
				// A chance of 1 makes the idle emote certain.
				trail.idleEmotes = new[] { new WalkTrail.IdleEmote { emoteID = EmoteIDs.Dancing, emoteChance = 1f } };

				GameObject hudObject = new GameObject("Party HUD");
				hud = hudObject.AddComponent<PartyIslandHud>();
				hud.navLeftButton = new GameObject("Left").AddComponent<Button>();
				hud.navRightButton = new GameObject("Right").AddComponent<Button>();
				hud.navLeftButton.noNormalState = true;
				hud.navRightButton.noNormalState = true;
				// AddAreaSystems made this controller.
				Object.FindObjectOfType<FarmGUIController>().PartyIslandHud = hud;

				GameObject party = new GameObject("Party area");
				// Made inactive before adding, so the area's Awake does not run. The test takes
				// the player in itself.
				party.SetActive(false);
				partyArea = party.AddComponent<PartyActionArea>();
				partyArea.walkTrail = trail;
			});
			// The area is set directly rather than entered.
			Map.CurrentArea = partyArea;
			FarmPlayer player = Scan(Toys.ToyType.Tobbins, MakeToyPrefab("Tobbins"));
			EngineHost.Step();
			// As the party area takes the player in.
			player.EnablePlayerControlledMovement(trail);
			trail.InitializePlayer(player);
			EngineHost.Step();
			return player;
		}

		/// Runs frames until the walk stops; returns the largest move of one frame.
		private static float WalkUntilStopped(FarmPlayer player, float seconds = 8f)
		{
			float largest = 0f;
			Vector3 last = player.transform.position;
			for (float t = 0f; t < seconds; t += EngineHost.FrameTime)
			{
				EngineHost.Step();
				// The largest single-frame move shows any jump along the way.
				largest = Mathf.Max(largest, Vector3.Distance(last, player.transform.position));
				last = player.transform.position;
				if (player.GetState<FarmPlayerWalkTrail>().IsPathDone)
				{
					break;
				}
			}
			return largest;
		}

		[Fact]
		public void WalkTrailFollowsTheHudArrowsAndTapsAndLooksAroundWhenStopped()
		{
			FarmPlayer player = BuildTrail();
			Assert.True(player.InState<FarmPlayerWalkTrail>());
			Assert.True(hud.NavigationEnabled);
			Transform sight = new GameObject("Balloon") { tag = "PartyInterest" }.transform;
			sight.position = new Vector3(12f, 1f, 5f);
			TriggerSpy spy = TriggerSpy.Watch(AnimatorOf(player), "dancing");

			// Sent as the HUD's right button would.
			hud.SendMessage("OnNavigationRight");
			EngineHost.StepSeconds(0.5f);
			Assert.True(AnimatorOf(player).GetBool("walk") || AnimatorOf(player).GetBool("run"));
			Assert.Equal(90f, player.transform.eulerAngles.y, 0);
			WalkUntilStopped(player);
			// One right press ends at track 0's end, x 4, and the camera moves to track 1.
			Assert.True(Vector3.Distance(player.transform.position, new Vector3(4f, 0f, 0f)) < 0.1f);
			Assert.Same(cameraTracks[1], farmCamera.currentTrack);

			hud.SendMessage("OnNavigationRight");
			EngineHost.Step();
			WalkUntilStopped(player);
			Assert.True(Vector3.Distance(player.transform.position, new Vector3(12f, 0f, 0f)) < 0.1f);
			// The next press runs all of track 1 to x 12, which belongs to track 2.
			Assert.Equal(2, player.GetState<FarmPlayerWalkTrail>().CurrentIndex);

			// Stopped, it plays an idle emote and turns to the sight nearby (or to the camera).
			EngineHost.StepSeconds(1.5f);
			Assert.NotEmpty(spy.seen);
			Vector3 facing = player.transform.forward;
			Vector3 toSight = (sight.position - player.transform.position).normalized;
			Vector3 toCamera = (farmCamera.transform.position - player.transform.position).normalized;
			Assert.True(Vector3.Dot(facing, new Vector3(toSight.x, 0f, toSight.z).normalized) > 0.95f
				|| Vector3.Dot(facing, new Vector3(toCamera.x, 0f, toCamera.z).normalized) > 0.95f);

			// The tap lands beside the trail and the player walks to its closest point, (15, 0,
			// 0).
			TapAt(new Vector3(15f, 0f, 1f));
			WalkUntilStopped(player);
			Assert.True(Vector3.Distance(player.transform.position, new Vector3(15f, 0f, 0f)) < 0.2f);

			// Left from mid-track goes back to the start of that track, then across the longer
			// track before it without a jump.
			hud.SendMessage("OnNavigationLeft");
			EngineHost.Step();
			WalkUntilStopped(player);
			Assert.True(Vector3.Distance(player.transform.position, new Vector3(12f, 0f, 0f)) < 0.1f);
			hud.SendMessage("OnNavigationLeft");
			EngineHost.Step();
			float largestStep = WalkUntilStopped(player);
			Assert.True(Vector3.Distance(player.transform.position, new Vector3(4f, 0f, 0f)) < 0.1f);
			// Any snap across track 1's 8 m would far exceed 0.2 m in one frame.
			Assert.InRange(largestStep, 0f, 0.2f);

			player.DisablePlayerControlledMovement();
			EngineHost.Step(2);
			Assert.IsType<PlayerStateFree>(player.stateMachine.state);
			Assert.False(hud.NavigationEnabled);
			Assert.Empty(EngineHost.Log.Where(l => l.type == LogType.Exception || l.type == LogType.Error));
		}

		[Fact]
		public void TakingTheTrailBackWhileLeavingItKeepsThePlayersPlace()
		{
			FarmPlayer player = BuildTrail();
			// Half of track 2, which runs from 12 to 16, is x 14.
			player.GetState<FarmPlayerWalkTrail>().SetStopAt(2, 0.5f);
			WalkUntilStopped(player);
			Vector3 place = player.transform.position;
			Assert.True(Vector3.Distance(place, new Vector3(14f, 0f, 0f)) < 0.2f);

			// Leaving and taking the trail again keeps index 2 and the spot at x 14 instead of
			// restarting.
			player.DisablePlayerControlledMovement();
			player.EnablePlayerControlledMovement(trail);
			EngineHost.Step(2);
			Assert.True(player.InState<FarmPlayerWalkTrail>());
			Assert.Equal(2, player.GetState<FarmPlayerWalkTrail>().CurrentIndex);
			Assert.True(Vector3.Distance(place, player.transform.position) < 0.05f);
		}

		private class StoryReceiver : MonoBehaviour { }

		[Fact]
		public void StoryWalkFollowsTheTrackFromWhereThePlayerStandsAndReportsTheEndOnce()
		{
			PlayerMovementStoryAction action = null;
			BuildWorld(() =>
			{
				action = new GameObject("Walk to the well").AddComponent<PlayerMovementStoryAction>();
				// The track runs 1 m above the ground. The player stands at (-1, 0, 1), off its
				// first node.
				Track track = MakeTrack("Story path", new Vector3(0f, 1f, 2f), new Vector3(0f, 1f, 6f), new Vector3(4f, 1f, 6f));
				// Parented under the action; the action is given no other reference to it.
				track.transform.parent = action.transform;
				action.movementSpeed = 1f;
			});
			FarmPlayer player = Scan(Toys.ToyType.Tobbins, MakeToyPrefab("Tobbins"));
			EngineHost.Step();
			player.transform.position = new Vector3(-1f, 0f, 1f);
			EngineHost.Step();

			action.InitializeAction(false);
			action.ExecuteAction();
			EngineHost.Step(2);
			Assert.IsType<FarmPlayerTrack>(player.stateMachine.state);
			// It starts where it stands instead of jumping to the first node.
			Assert.True(Vector3.Distance(player.transform.position, new Vector3(-1f, 0f, 1f)) < 0.5f);
			EngineHost.StepSeconds(1f);
			// Snapped down onto the ground from the track's height, turned along the way.
			Assert.Equal(0f, player.transform.position.y, 3);
			Assert.True(player.transform.forward.z > 0.7f);
			Assert.True(AnimatorOf(player).GetBool("walk") || AnimatorOf(player).GetBool("run"));
			Assert.False(action.IsActionDone());

			Assert.True(EngineHost.StepUntil(() => action.IsActionDone(), 3f));
			Assert.True(Vector3.Distance(player.transform.position, new Vector3(4f, 0f, 6f)) < 0.05f);
			Assert.False(AnimatorOf(player).GetBool("walk"));
			Assert.False(AnimatorOf(player).GetBool("run"));
			EngineHost.StepSeconds(1f);
			// It holds the end point after reporting done.
			Assert.True(Vector3.Distance(player.transform.position, new Vector3(4f, 0f, 6f)) < 0.05f);
			NoExceptions();
		}

		[Fact]
		public void PathDataGivesConnectedPathsAndTheClosestTrailPoint()
		{
			PathConnector connector = null, single = null, none = null;
			BuildWorld(() =>
			{
				connector = new GameObject("Crossing").AddComponent<PathConnector>();
				connector.paths = new[] { MakeTrack("A", Vector3.zero, Vector3.right), MakeTrack("B", Vector3.zero, Vector3.forward) };
				single = new GameObject("Dead end").AddComponent<PathConnector>();
				single.paths = new[] { connector.paths[0] };
				none = new GameObject("Nowhere").AddComponent<PathConnector>();
				none.paths = new Track[0];
				trail = new GameObject("Trail").AddComponent<WalkTrail>();
				trail.tracks = new[]
				{
					new WalkTrail.TrackEntry { moveTrack = MakeTrack("T0", new Vector3(0f, 0f, 0f), new Vector3(4f, 0f, 0f)) },
					new WalkTrail.TrackEntry { moveTrack = MakeTrack("T1", new Vector3(4f, 0f, 0f), new Vector3(8f, 0f, 0f), new Vector3(8f, 0f, 4f)) },
				};
			});

			var picked = new HashSet<Track>();
			for (int i = 0; i < 50; i++)
			{
				// Over fifty draws every path is expected; one path always gives itself, none
				// gives null.
				picked.Add(connector.GetRandomPath());
			}
			Assert.Equal(connector.paths.ToHashSet(), picked);
			Assert.Same(connector.paths[0], single.GetRandomPath());
			Assert.Null(none.GetRandomPath());

			int index;
			float s;
			Vector3 point;
			trail.GetClosest(new Vector3(2f, 0f, 1f), out index, out s, out point);
			Assert.Equal(0, index);
			// (2, 0, 1) projects to (2, 0, 0), halfway along T0's 4 m, so s is 0.5.
			Assert.Equal(0.5f, s, 2);
			Assert.True(Vector3.Distance(point, new Vector3(2f, 0f, 0f)) < 0.05f);
			// The joint between two tracks belongs to the track that starts there.
			trail.GetClosest(new Vector3(4f, 0f, -1f), out index, out s, out point);
			Assert.Equal(1, index);
			// (4, 0, -1) is closest to the joint (4, 0, 0): index 1 at s 0.
			Assert.Equal(0f, s, 2);
			// (9, 0, 4) is nearest T1's last node, (8, 0, 4).
			Assert.True(Vector3.Distance(trail.GetClosestPoint(new Vector3(9f, 0f, 4f)), new Vector3(8f, 0f, 4f)) < 0.05f);
		}
	}
}
