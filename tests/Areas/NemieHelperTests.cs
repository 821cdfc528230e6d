using System.Linq;
using UnityEngine;
using Xunit;
using static Tests.Areas.Parts;

namespace Tests.Areas
{
	// The pieces around the letter creatures: the despawn jet, the body offset, sound and particle
	// feedback, special interactions, the reset volume and the party spawn bar.
	public class NemieHelperTests : EngineTest
	{
		/// <summary>
		/// A two-point track from one position to another, each point its own child object.
		/// </summary>
		static Track Path(string name, Vector3 from, Vector3 to)
		{
			var track = Make<Track>(name);
			track.path = new[] { Go(name + "0", track.transform, from).transform, Go(name + "1", track.transform, to).transform };
			return track;
		}

		[Fact]
		public void JetFliesInSeatsTheNemiesWaitsAndFliesThemAway()
		{
			Make<Camera>("Main").tag = "MainCamera";
			// Only A walks on the ground and jumps, with a jump time of 0.5 s. The test expects
			// both to be cleared once A is seated.
			var a = NewNemie('A', new Vector3(0f, 0f, 0f), go => NewAnimator(go).SetBool("WalkOnGround", true));
			a.gameObject.AddComponent<JumpBehaviour>().jumpTime = 0.5f;
			var b = NewNemie('B', new Vector3(2f, 0f, 0f));
			// Half a second is well past the 0.1 s spawnTime NewNemie sets.
			EngineHost.StepSeconds(0.5f);

			// The jet starts inactive, and Initialize is what shows it.
			var jet = Hidden<NemieDespawnJet>("Jet", null);
			var jetGo = jet.gameObject;
			jet.pickUpTime = 1f;
			jet.enterTrack = Path("In", new Vector3(0f, 10f, -20f), new Vector3(0f, 3f, 0f));
			jet.exitTrack = Path("Out", new Vector3(0f, 3f, 0f), new Vector3(0f, 10f, 20f));
			jet.trackFollower = jetGo.AddComponent<TrackFollower>();
			jet.trackFollower.speed = 20f;
			jet.trackFollower.constantSpeed = true;
			var controller = jetGo.AddComponent<JetController>();
			controller.jetAnimator = NewAnimator(Go("Body", jetGo.transform));
			controller.forwardParticleSystem = new[] { Make<ParticleSystem>("Thrust", jetGo.transform) };
			controller.hoverParticleSystem = new[] { Make<ParticleSystem>("Hover", jetGo.transform) };
			controller.seat = Go("Seat", jetGo.transform, new Vector3(0f, 3f, 0f)).transform;
			// Go placed the seat at world (0,3,0). Zeroing its local position moves it onto the
			// jet's origin, so it follows the jet.
			controller.seat.localPosition = Vector3.zero;
			jet.jetController = controller;

			Assert.True(jet.Initialize(new[] { a, b }));
			// A second Initialize while the jet is already busy is refused.
			Assert.False(jet.Initialize(new[] { b }));
			Assert.True(jetGo.activeSelf);
			Assert.Equal(new Vector3(0f, 10f, -20f), jetGo.transform.position);
			EngineHost.Step();
			Assert.True(controller.forwardParticleSystem[0].isPlaying && !controller.hoverParticleSystem[0].isPlaying);

			Assert.True(EngineHost.StepUntil(() => jet.CurrentState == NemieDespawnJet.State.PickUp, 5f));
			EngineHost.Step();
			Assert.True(controller.jetAnimator.GetBool("open") && controller.hoverParticleSystem[0].isPlaying && !controller.forwardParticleSystem[0].isPlaying);
			Assert.All(new[] { a, b }, n => Assert.True(n.transform.parent == controller.seat && !n.randomMovement && !n.PhysicsActive));
			Assert.False(a.GetComponent<Animator>().GetBool("WalkOnGround"));
			EngineHost.StepSeconds(0.6f);
			// At 0.6 s the 0.5 s jump is over, and A rests 0.7 units above the seat.
			Assert.True((a.transform.position - (controller.seat.position + Vector3.up * 0.7f)).magnitude < 0.01f);

			Assert.True(EngineHost.StepUntil(() => jet.CurrentState == NemieDespawnJet.State.Exiting, 2f));
			Assert.True(controller.forwardParticleSystem[0].isPlaying && !controller.jetAnimator.GetBool("open"));
			Assert.True(EngineHost.StepUntil(() => jet.CurrentState == NemieDespawnJet.State.Idle, 5f));
			EngineHost.Step();
			// Unity's == reports destroyed objects as null, so this checks that both Nemies were
			// destroyed.
			Assert.True(a == null && b == null && !jetGo.activeSelf);
		}

		[Fact]
		public void BodyOffsetFollowsHowTheNemieMoves()
		{
			Make<Camera>("Main").tag = "MainCamera";
			Transform body = null;
			var nemie = NewNemie('W', Vector3.zero, go =>
			{
				var offset = go.AddComponent<NemieOffset>();
				offset.offsetSpeed = 2f;
				var settings = Make<NemieOffsetSettings>("nemie", go.transform, go.transform.position);
				settings.groundMoveOffset = 1f;
				settings.groundCollisionOffset = 0.5f;
				// On the ground the body sits at y 1 and the collider centre at y 0.5. Tossed, the
				// collider centre drops to zero, and the body eases towards -0.5 at speed 2. After
				// 0.25 s that is 1 - 2 × 0.25 = 0.5.
				settings.tossedMoveOffset = -0.5f;
				settings.climbMoveOffset = 1f;
				settings.climbCollisionOffset = 0.25f;
				body = settings.transform;
			});
			nemie.randomMoveOnGround = true;
			var collider = nemie.GetComponent<SphereCollider>();
			var offsetter = nemie.GetComponent<NemieOffset>();
			EngineHost.StepSeconds(0.5f);
			Assert.Equal(new Vector3(0f, 1f, 0f), body.localPosition);
			Assert.Equal(new Vector3(0f, 0.5f, 0f), collider.center);

			nemie.DoInteract(false);
			EngineHost.StepSeconds(0.25f);
			Assert.Equal(Vector3.zero, collider.center);
			Assert.InRange(body.localPosition.y, 0.4f, 0.6f);
			Assert.True(EngineHost.StepUntil(() => !nemie.IsBouncing, 2f));
			Assert.Equal(new Vector3(0f, 0.5f, 0f), collider.center);

			// The state changes only when the current state matches the second argument. The Nemie
			// is walking, so the Flying call does nothing.
			offsetter.SetStateIfState(NemieState.Climbing, NemieState.Flying);
			Assert.Equal(new Vector3(0f, 0.5f, 0f), collider.center);
			offsetter.SetStateIfState(NemieState.Climbing, NemieState.Walking);
			// ForceTranslate applies the climbing offsets at once, without easing. They lie along
			// -z: the collider centre at -0.25 and the body at -1.
			offsetter.ForceTranslate();
			Assert.Equal(new Vector3(0f, 0f, -0.25f), collider.center);
			Assert.Equal(new Vector3(0f, 0f, -1f), body.localPosition);
		}

		[Fact]
		public void NemieSoundsAndSparklesFollowItsSpawnScanCatchAndSnap()
		{
			Make<Camera>("Main").tag = "MainCamera";
			AudioClip spawn = Clip("spawn"), tap = Clip("tap"), loop = Clip("drag-loop"), done = Clip("snap"), scan = Clip("scan");
			var nemie = NewNemie('S', new Vector3(0f, 0f, 5f), go =>
			{
				go.AddComponent<AudioSource>();
				go.AddComponent<SoundGroup>();
				var sound = go.AddComponent<NemieSoundController>();
				sound.nemieSpawnSound = spawn;
				sound.nemieTapSound = tap;
				sound.nemieLoopSound = loop;
				sound.nemieCompleteSound = done;
				sound.nemieNFCScannedSound = scan;
				var sparkles = Make<NemieParticleController>("Sparkles", go.transform);
				sparkles.dragParticleEffect = Make<ParticleSystem>("Trail", sparkles.transform);
				var main = sparkles.dragParticleEffect.main;
				// With playOnAwake off, the trail plays only when the controller starts it.
				main.playOnAwake = false;
			});
			var audio = nemie.GetComponent<AudioSource>();
			var trail = nemie.GetComponentInChildren<NemieParticleController>().dragParticleEffect;
			EngineHost.Step();
			Assert.True(audio.isPlaying && audio.clip == spawn && !trail.isPlaying);

			// Once the spawn sound is over, the idle loop fades out and stops.
			EngineHost.StepSeconds(1.1f);
			Assert.Same(loop, audio.clip);
			Assert.True(EngineHost.StepUntil(() => !audio.isPlaying, 1f));

			nemie.DoInteract(false);
			Assert.True(audio.isPlaying && audio.clip == tap && !audio.loop);
			// This outlasts the one-second tap clip.
			EngineHost.StepSeconds(1.5f);

			nemie.DoInteract(true);
			Assert.True(Heard(scan) && trail.isPlaying);

			nemie.SimulateCaught(0);
			EngineHost.Step(2);
			Assert.True(audio.isPlaying && audio.clip == loop && audio.loop && audio.volume == 1f && trail.isPlaying);
			Assert.True(EngineHost.StepUntil(() => Heard(done), 3f));
			Assert.True(trail.isPlaying);
			EngineHost.StepSeconds(0.6f);
			Assert.True(nemie == null);
		}

		[Fact]
		public void TappedNemiePicksASpecialInteractionWithPartnersOrItsDefault()
		{
			Make<Camera>("Main").tag = "MainCamera";
			NemieBehaviour dance = null, spin = null, sulk = null;
			var a = NewNemie('A', Vector3.zero, go =>
			{
				NewAnimator(go);
				var special = Make<NemieSpecialInteraction>("Special", go.transform);
				NemieBehaviour Act(string trigger) { var act = special.gameObject.AddComponent<NemieBehaviour>(); act.animatorTrigger = trigger; return act; }
				dance = Act("dance");
				sulk = Act("sulk");
				spin = Act("spin");
				// The order of the entries matters. "C" may be done alone but only by a Nemie
				// defining "grumpy". "B" needs a B partner. Otherwise spin, the default at chance
				// 1, is used.
				special.interactionEntries = new[]
				{
					new NemieSpecialInteraction.BehaviourEntry { nemieInteractionLetters = "C", canDoAlone = true, onlyWithDefines = new[] { "grumpy" }, availableBehaviours = new[] { sulk } },
					new NemieSpecialInteraction.BehaviourEntry { nemieInteractionLetters = "B", availableBehaviours = new[] { dance } },
				};
				special.defaultBehaviours = new[] { new NemieSpecialInteraction.DefaultBehaviourEntry { chance = 1f, behaviour = spin } };
			});
			var animator = a.GetComponent<Animator>();
			EngineHost.StepSeconds(0.5f);

			a.DoInteract(false);
			Assert.True(animator.GetBool("spin") && !animator.GetBool("dance") && !animator.GetBool("sulk") && !a.IsBouncing);
			EngineHost.Step();

			// With B three units away, the partner entry applies, and both play dance.
			var b = NewNemie('B', new Vector3(3f, 0f, 0f), go => NewAnimator(go));
			EngineHost.StepSeconds(0.5f);
			a.DoInteract(false);
			Assert.True(animator.GetBool("dance") && b.GetComponent<Animator>().GetBool("dance"));
			EngineHost.Step();

			a.defines = new[] { "grumpy" };
			a.DoInteract(false);
			// The grumpy entry wins even with B present, and B does not join in.
			Assert.True(animator.GetBool("sulk") && !b.GetComponent<Animator>().GetBool("sulk"));
		}

		[Fact]
		public void ResetVolumeHoldsABouncingNemieThenSendsItStraightDown()
		{
			Make<Camera>("Main").tag = "MainCamera";
			var nemie = NewNemie('R', Vector3.zero);
			// The trigger spans y 0.8 to 1.2. A sphere of radius 0.5 reaches it once its centre
			// passes 0.3, so it is held between 0.25 and 0.45.
			var ceiling = Make<BoxCollider>("Ceiling", null, new Vector3(0f, 1f, 0f));
			ceiling.size = new Vector3(2f, 0.4f, 2f);
			ceiling.isTrigger = true;
			ceiling.gameObject.AddComponent<NemieResetTrigger>().returnInSecs = 0.5f;
			EngineHost.StepSeconds(0.5f);

			nemie.DoInteract(false);
			Assert.True(EngineHost.StepUntil(() => nemie.transform.position.y > 0.25f, 1f));
			EngineHost.Step(2);
			float held = nemie.transform.position.y;
			Assert.InRange(held, 0.25f, 0.45f);
			// 0.35 s is inside the 0.5 s returnInSecs; by 0.65 s the Nemie must be falling.
			EngineHost.StepSeconds(0.35f);
			Assert.Equal(held, nemie.transform.position.y, 3);
			EngineHost.StepSeconds(0.3f);
			Assert.True(nemie.transform.position.y < held - 0.1f && nemie.IsBouncing);
			Assert.True(EngineHost.StepUntil(() => !nemie.IsBouncing, 1f));
			Assert.Equal(0f, nemie.transform.position.y, 3);
		}
	
		[Fact]
		public void SpawnBarShowsAPageOfLettersSpawnsATappedOneAndScrollsToTheLastPage()
		{
			var p = PartyIsland.Build(0);
			var bar = p.farm.spawnBar;
			// Six letters 120 units apart, shown three to a page. A page starting at letter i has
			// the container at x = -180 - 120i. That is -180 for ABC, -300 for BCD and -540 for
			// DEF, matching the scroll limits.
			bar.lettersPerPage = 3;
			bar.letters = "ABCDEF".Select((c, i) =>
			{
				var letter = Make<PartyIslandLetter>("Letter" + c, bar.letterContainer.transform, new Vector3(120f * i, 0f, 0f));
				letter.letterButton = NewButton("Button" + c, letter.transform, c.ToString());
				Solid(letter.letterButton, 100f);
				Listen(letter.letterButton, bar, "LetterButtonPressed");
				letter.activeObject = Go("on", letter.transform);
				letter.inactiveObject = Go("off", letter.transform);
				return letter;
			}).ToArray();
			bar.touchScroll.min = -540f;
			bar.touchScroll.max = -180f;
			var scrollRight = NewButton("ScrollRight", bar.transform);
			Listen(scrollRight, bar, "ScrollRightButton");
			// A letter counts as shown while its button collider is enabled. The first character
			// of its button data names it.
			string Shown() { return new string(bar.letters.Where(l => l.letterButton.GetComponent<Collider>().enabled).Select(l => l.letterButton.buttonData[0]).ToArray()); }
			p.Arrive();
			EngineHost.Step();
			Assert.Equal("ABC", Shown());

			bar.letters[1].letterButton.SimulateClick();
			Assert.Equal("B", All<Nemie>().Single().nemieCharacter);
			scrollRight.SimulateClick();
			Assert.Equal("BCD", Shown());
			Assert.True(bar.letters[1].activeObject.activeSelf && !bar.letters[1].inactiveObject.activeSelf && !bar.letters[2].activeObject.activeSelf);
			EngineHost.StepSeconds(1f);
			Assert.Equal(-300f, bar.letterContainer.transform.localPosition.x, 1);

			// Dragged right past its end, the bar wraps to its last full page.
			for (int i = 0; i < 3; i++) scrollRight.SimulateClick();
			Assert.Equal("ABC", Shown());
			EngineHost.StepSeconds(1f);
			// The drag covers 400 pixels to the right, ten steps long.
			EngineHost.Drag(new Vector2(640f, 60f), new Vector2(1040f, 60f), 10);
			EngineHost.Step(12);
			Assert.Equal("DEF", Shown());
			EngineHost.StepSeconds(4f);
			Assert.Equal(-540f, bar.letterContainer.transform.localPosition.x, 1);
		}
	}
}
