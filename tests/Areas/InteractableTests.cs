using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static Tests.Areas.Parts;

namespace Tests.Areas
{
	// Scene objects the player taps (the player's tap handling hands the press to what it hit).
	public class InteractableTests : EngineTest
	{
		readonly Farm farm;

		/// <summary>
		/// xUnit builds a new instance per test, so every test gets a fresh farm.
		/// </summary>
		public InteractableTests() { farm = Farm.Build(); }

		static T Tappable<T>(string name, Vector3 at, Action<T> fill = null) where T : InteractibleObject
		{
			// Solid runs before fill, so fill can already reach the box collider, as the lily's
			// trigger setup does.
			return Made<T>(name, at, o => { Solid(o, 2f); fill?.Invoke(o); });
		}

		static Renderer Skin(InteractibleObject obj, Material normal, Material swap, float activeTime)
		{
			var renderer = obj.gameObject.AddComponent<MeshRenderer>();
			renderer.sharedMaterial = normal;
			obj.interactionRenderers = new Renderer[] { renderer };
			// The swap is timed only for a positive activeTime; with 0 it stays until something
			// else changes it.
			obj.interactionMaterials = new[] { new InteractibleObject.MaterialUpdate { material = swap, useTimer = activeTime > 0f, activeTime = activeTime } };
			return renderer;
		}

		[Fact]
		public void TappedObjectShowsItsTextPlaysItsSoundSwapsItsLookAndIsReported()
		{
			Material normal = Mat("rock"), shiny = Mat("rock-shiny");
			Renderer renderer = null;
			var rock = Tappable<InteractibleObject>("Rock", new Vector3(0f, 5f, 0f), o =>
			{
				o.interactionText = "rock_text";
				o.interactionSound = Clip("clonk");
				o.analyticEventName = "rock_tapped";
				renderer = Skin(o, normal, shiny, 1f);
			});
			EngineHost.Step();

			farm.Tap(rock);
			Assert.True(farm.notification.gameObject.activeSelf);
			// The notification is expected to show the text key wrapped in braces.
			Assert.Equal("{rock_text}", farm.notification.DescriptionText.text);
			Assert.True(Heard(rock.interactionSound));
			Assert.Same(shiny, renderer.sharedMaterial);
			Assert.True(Logged("[Analytics] Interaction object=Rock event=rock_tapped"));
			EngineHost.StepSeconds(1.1f);
			Assert.Same(normal, renderer.sharedMaterial);
			NoExceptions();
		}

		[Fact]
		public void ParticlesPlayWithTheAnimatorBoolForTheirTimeAndTapsMeanwhileAreRefused()
		{
			var fountain = Tappable<InteractibleParticles>("Fountain", new Vector3(0f, 5f, 0f), o =>
			{
				o.particles = Make<ParticleSystem>("Spray", o.transform);
				o.animator = NewAnimator(o.gameObject);
				o.animatorBoolName = "spraying";
				o.interactionSound = Clip("gush");
			});
			EngineHost.Step();
			Assert.False(fountain.particles.isPlaying);

			farm.Tap(fountain);
			// The second tap lands while the spray runs and must be refused: only one source plays
			// the sound.
			farm.Tap(fountain);
			Assert.True(fountain.particles.isPlaying && fountain.animator.GetBool("spraying"));
			Assert.Equal(1, All<AudioSource>().Count(a => a.clip == fountain.interactionSound));
			EngineHost.StepSeconds(1.5f);
			Assert.False(fountain.particles.isPlaying || fountain.animator.GetBool("spraying"));
		}

		[Fact]
		public void AnimatedObjectFiresOneOfItsTriggersAndSpawnsItsEffect()
		{
			var cow = Tappable<InteractableAnimation>("Cow", new Vector3(2f, 5f, 0f), o =>
			{
				o.animator = NewAnimator(o.gameObject);
				o.animationTriggers = new[] { "moo" };
				o.particleEffectPrefab = Prefab("Hearts", go => go.transform.rotation = Quaternion.Euler(-90f, 0f, 0f));
			});
			EngineHost.Step();

			farm.Tap(cow);
			Assert.Equal(cow.transform.position, Spawned("Hearts").position);
			// The effect keeps its prefab rotation; -90° reads back as 270°.
			Assert.Equal(270f, Spawned("Hearts").eulerAngles.x, 1);
			// A disc bound to the cow pokes it the same way; the trigger is seen in that frame.
			cow.FakeInteraction();
			Assert.True(cow.animator.GetBool("moo"));
		}

		[Fact]
		public void ConditionObjectActsOnlyWhenItsRequirementsHoldThenStaysBusyAndSetsItsVariableOnce()
		{
			var hasKey = Make<IntStoryVariable>("HasKey");
			var opened = Make<IntStoryVariable>("Opened");
			var knocks = Make<IntStoryVariable>("Knocks");
			opened.value = -1;
			var gate = Tappable<InteractableActivateCondition>("Gate", new Vector3(0f, 5f, 0f), o =>
			{
				o.requirements = new[] { new IntStoryVariable.Condition { variable = hasKey, compareType = IntStoryVariable.CompareTypes.EqualTo, compareValue = 1 } };
				o.assignments = new[] { new IntStoryVariable.Assignment { variable = knocks, assignType = IntStoryVariable.AssignTypes.Set, setValue = 7 } };
				o.variable = opened;
				o.variableValue = 1;
				o.onlyIfVarNotSet = true;
				o.interactionSound = Clip("creak");
			});
			EngineHost.Step();

			farm.Tap(gate);
			// Without the key the tap changes nothing and plays no sound.
			Assert.Equal(new[] { -1, 0 }, new[] { opened.value, knocks.value });
			Assert.False(Heard(gate.interactionSound));

			hasKey.value = 1;
			farm.Tap(gate);
			// With the key, opened moves from -1 to the set value 1 and knocks is assigned 7.
			Assert.Equal(new[] { 1, 7 }, new[] { opened.value, knocks.value });
			Assert.True(Heard(gate.interactionSound));

			// Busy for two seconds; after that the assignments run again but the set variable stays.
			opened.value = 5;
			knocks.value = 0;
			farm.Tap(gate);
			// A tap within two seconds of the last is refused, so knocks stays 0.
			Assert.Equal(0, knocks.value);
			EngineHost.StepSeconds(2.1f);
			farm.Tap(gate);
			Assert.Equal(new[] { 5, 7 }, new[] { opened.value, knocks.value });
		}

		[Fact]
		public void TriggerObjectFiresAllItsTriggersOnlyWhenNoneIsStillRunning()
		{
			// The trigger children are added after creation but before the first step, so they are
			// collected at runtime.
			var lever = Tappable<InteractableTrigger>("Lever", new Vector3(0f, 5f, 0f), o => o.collectTriggersInRuntime = true);
			var fx = new[] { "Sparks", "Smoke" }.Select(n => Make<TriggerPlayParticles>(n, lever.transform)).ToArray();
			foreach (var t in fx)
			{
				t.particles = Make<ParticleSystem>(t.name + "Fx", t.transform);
				t.particles.Stop();
			}
			// Only sparks is a one-shot of 0.5 s; smoke keeps its default looping.
			var sparks = fx[0].particles.main;
			sparks.loop = false;
			sparks.duration = 0.5f;
			EngineHost.Step();

			farm.Tap(lever);
			Assert.True(fx.All(t => t.particles.isPlaying));
			fx[1].particles.Stop();
			// Sparks is still running, so this tap must not restart the stopped smoke.
			farm.Tap(lever);
			Assert.False(fx[1].particles.isPlaying);
			EngineHost.StepSeconds(0.6f);
			// After 0.6 s sparks has ended, so the tap fires both again.
			farm.Tap(lever);
			Assert.True(fx.All(t => t.particles.isPlaying));
		}

		[Fact]
		public void ParentOptionsObjectOpensTheParentOptionsUnlessTheParentLockIsUp()
		{
			var sign = Tappable<InteractableOpenParentOptions>("ParentsSign", new Vector3(0f, 5f, 0f));
			farm.parentLock.SetOpen(true, false);
			farm.Tap(sign);
			Assert.False(farm.parentOptions.isOpen);

			farm.parentLock.SetOpen(false, false);
			farm.Tap(sign);
			Assert.True(farm.parentOptions.isOpen);
		}

		[Fact]
		public void SplashObjectSplashesAndVanishesWhenTappedOrHitAfterItsFirstMoment()
		{
			var splash = Clip("sploosh");
			var bubble = Tappable<ClickSplashInteractable>("Bubble", new Vector3(0f, 5f, 0f), o => { o.splashSounds = new[] { splash }; o.splashEffect = Prefab("Splash"); });
			// The lily sits away from the tap ray; its trigger collider lets the stone pass into
			// it.
			var lily = Tappable<ClickSplashInteractable>("Lily", new Vector3(6f, 0f, 10f), o => { o.splashSounds = new[] { splash }; o.GetComponent<BoxCollider>().isTrigger = true; });
			EngineHost.Step();

			farm.Tap(bubble);
			Assert.True(Heard(splash));
			Assert.Equal(1, Count("Splash"));
			Assert.True(bubble.transform.localScale.x < 1f);
			EngineHost.StepSeconds(0.2f);
			Assert.True(bubble == null);

			// A falling stone reaches the lily pad after its first 0.3 s and splashes it.
			Make<Rigidbody>("Stone", null, new Vector3(6f, 3f, 10f)).gameObject.AddComponent<SphereCollider>();
			Assert.True(EngineHost.StepUntil(() => lily == null, 3f));
			Assert.Equal(2, All<AudioSource>().Count(a => a.clip == splash));
		}

		[Fact]
		public void BeachBallIsPushedUnderSplashesBobsBackAndFloatsAgain()
		{
			var ball = Tappable<BeachBall>("BeachBall", new Vector3(0f, 5f, 0f), o =>
			{
				o.floatingObj = o.gameObject.AddComponent<FloatingObject>();
				// Zero float amplitudes keep the floating component from moving the ball during
				// the test.
				o.floatingObj.floatingLengthHeight = o.floatingObj.floatingLengthSides = 0f;
				o.waterReflectPower = 1000f;
				o.waterResistance = 0.95f;
				o.splashSound = Clip("splash");
				o.splashEffect = Prefab("Splash");
				o.interactionSound = Clip("boing");
			});
			EngineHost.Step();

			farm.Tap(ball);
			Assert.False(ball.floatingObj.enabled);
			EngineHost.StepSeconds(0.4f);
			Assert.True(ball.transform.position.y < 3f, "pushed under by its push-down speed, y=" + ball.transform.position.y);
			Assert.True(EngineHost.StepUntil(() => Heard(ball.splashSound), 2f));
			Assert.Equal(1, Count("Splash"));

			// A second tap plays the interaction sound again, giving two sources with that clip.
			farm.Tap(ball);
			Assert.Equal(2, All<AudioSource>().Count(a => a.clip == ball.interactionSound));
			Assert.True(EngineHost.StepUntil(() => ball.floatingObj.enabled, 30f));
			// Floating resumes near the ball's start height of 5.
			Assert.InRange(ball.transform.position.y, 4f, 6f);
		}

		[Fact]
		public void TurtleEggSinksToTheGroundAndHatchesWhenTappedOrWhenItsTimeIsUp()
		{
			// The beach's top face is at 3.5, so the egg is expected to settle just above it.
			Make<BoxCollider>("Beach", null, new Vector3(0f, 3f, 0f)).size = new Vector3(20f, 1f, 20f);
			var turtle = Prefab("BabyTurtle");
			var egg = Made<TurtleEgg>("Egg", new Vector3(0f, 5f, 0f), o =>
			{
				o.eggTransform = Make<SphereCollider>("Shell", o.transform, o.transform.position + Vector3.up * 0.6f).transform;
				o.babyTurtlePrefab = turtle;
				o.interactionSound = Clip("crack");
			});
			// The late egg starts almost on the beach and must hatch by itself after aliveTime 6
			// s.
			var lateEgg = Tappable<TurtleEgg>("LateEgg", new Vector3(8f, 3.6f, 0f), o => { o.eggTransform = o.transform; o.babyTurtlePrefab = turtle; o.aliveTime = 6f; });

			EngineHost.StepSeconds(3.5f);
			Assert.InRange(egg.transform.position.y, 3.5f, 3.7f);
			Assert.Equal(0, Count("BabyTurtle"));

			// The tap lands on the shell child, not the egg's root.
			farm.Tap(egg.eggTransform);
			Assert.Equal(1, Count("BabyTurtle"));
			Assert.True(Heard(egg.interactionSound));
			EngineHost.StepSeconds(1.1f);
			Assert.True(egg == null);
			Assert.True(EngineHost.StepUntil(() => lateEgg == null, 3f));
			Assert.Equal(2, Count("BabyTurtle"));
		}

		[Fact]
		public void SpaceshipFliesItsPathWhenTappedSpeedsUpOnATapAndLandsBackAtTheStart()
		{
			var path = Make<Track>("RocketPath");
			path.path = new[] { Go("P0", path.transform, new Vector3(0f, 5f, 0f)).transform, Go("P1", path.transform, new Vector3(0f, 9f, 0f)).transform };
			Animator animator = null;
			AudioSource audio = null;
			var ship = Tappable<Spaceship>("Rocket", new Vector3(0f, 5f, 0f), o =>
			{
				o.spaceshipPath = path;
				o.acceleration = 0.5f;
				animator = NewAnimator(Go("Model", o.transform));
				o.ThrustingParticles = Make<ParticleSystem>("Thrust", o.transform);
				o.IdleParticles = Make<ParticleSystem>("Idle", o.transform);
				o.LandingParticles = Make<ParticleSystem>("Landing", o.transform);
				o.flyingAudio = Clip("whoosh");
				audio = o.gameObject.AddComponent<AudioSource>();
			});
			EngineHost.Step();
			Assert.True(animator.GetBool("idle") && ship.IdleParticles.isPlaying && !ship.ThrustingParticles.isPlaying);

			farm.Tap(ship);
			Assert.True(animator.GetBool("flying") && ship.ThrustingParticles.isPlaying && !ship.IdleParticles.isPlaying);
			Assert.True(audio.isPlaying && audio.loop && audio.clip == ship.flyingAudio);
			EngineHost.StepSeconds(1f);
			float speed = animator.GetFloat("speed");
			Assert.True(ship.transform.position.y > 5f);
			farm.Tap(ship);
			// A tap during flight should raise the speed by roughly half again.
			Assert.InRange(animator.GetFloat("speed"), speed * 1.45f, speed * 1.6f + 0.1f);

			Assert.True(EngineHost.StepUntil(() => animator.GetBool("landing"), 10f));
			Assert.True(ship.LandingParticles.isPlaying);
			Assert.True(EngineHost.StepUntil(() => animator.GetBool("idle"), 20f));
			// The ship must land back on the path's first point, which is also its start.
			Assert.Equal(new Vector3(0f, 5f, 0f), ship.transform.position);
			Assert.False(audio.isPlaying);
		}

		[Fact]
		public void SeagullDropsItsPoopWhereItSits()
		{
			var gull = Tappable<SeagullPoopInteraction>("Seagull", new Vector3(1f, 6f, 0f), o => { o.poopPrefab = Prefab("Poop"); o.interactionSound = Clip("squawk"); });
			farm.Tap(gull);
			Assert.Equal(gull.transform.position, Spawned("Poop").position);
			Assert.True(Heard(gull.interactionSound));
		}

		[Fact]
		public void TimedLookSwapRevertsOnEveryKindThatHasItsOwnStartAndUpdate()
		{
			var path = Make<Track>("RocketPath");
			path.path = new[] { Go("P0", path.transform, new Vector3(6f, 5f, 0f)).transform, Go("P1", path.transform, new Vector3(6f, 9f, 0f)).transform };
			Material normal = Mat("normal"), lit = Mat("lit");
			// Every kind shares the same 0.5 s swap. The lazy Select only taps them when ToArray
			// runs, before any waiting.
			var kinds = new InteractibleObject[]
			{
				Tappable<InteractableTrigger>("Lever", new Vector3(-6f, 5f, 0f), o => Skin(o, normal, lit, 0.5f)),
				Tappable<InteractableActivateCondition>("Gate", new Vector3(-2f, 5f, 0f), o => Skin(o, normal, lit, 0.5f)),
				Tappable<TurtleEgg>("Egg", new Vector3(2f, 5f, 0f), o => { o.eggTransform = o.transform; Skin(o, normal, lit, 0.5f); }),
				Tappable<Spaceship>("Rocket", new Vector3(6f, 5f, 0f), o => { o.spaceshipPath = path; NewAnimator(o.gameObject); Skin(o, normal, lit, 0.5f); }),
			};
			var renderers = kinds.Select(k =>
			{
				farm.Tap(k);
				Assert.Same(lit, k.interactionRenderers[0].sharedMaterial);
				return k.interactionRenderers[0];
			}).ToArray();
			// 0.6 s covers the 0.5 s swap for the first kind tapped and for the last.
			EngineHost.StepSeconds(0.6f);
			Assert.All(renderers, r => Assert.Same(normal, r.sharedMaterial));
		}
	}
}
