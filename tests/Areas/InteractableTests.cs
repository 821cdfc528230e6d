using System.Linq;
using UnityEngine;
using Xunit;
using static Tests.Areas.Parts;

namespace Tests.Areas
{
	// Scene objects the player taps (the player's tap handling hands the press to what it hit).
	public class InteractableTests : AreaTest
	{
		static T Tappable<T>(string name, Vector3 position) where T : InteractibleObject
		{
			var go = Go(name, null, position);
			go.SetActive(false);
			var obj = go.AddComponent<T>();
			Solid(obj, 2f);
			obj.interactionRenderers = new Renderer[0];
			return obj;
		}

		static Renderer Skin(InteractibleObject obj, Material normal, Material swap, float activeTime)
		{
			var renderer = obj.gameObject.AddComponent<MeshRenderer>();
			renderer.sharedMaterial = normal;
			obj.interactionRenderers = new Renderer[] { renderer };
			obj.interactionMaterials = new[] { new InteractibleObject.MaterialUpdate { material = swap, useTimer = activeTime > 0f, activeTime = activeTime } };
			return renderer;
		}

		[Fact]
		public void TappedObjectShowsItsTextPlaysItsSoundSwapsItsLookAndIsReported()
		{
			var farm = Farm.Build();
			var rock = Tappable<InteractibleObject>("Rock", new Vector3(0f, 5f, 0f));
			rock.interactionText = "rock_text";
			rock.interactionSound = Clip("clonk");
			rock.analyticEventName = "rock_tapped";
			Material normal = Mat("rock"), shiny = Mat("rock-shiny");
			var renderer = Skin(rock, normal, shiny, 1f);
			rock.gameObject.SetActive(true);
			EngineHost.Step();

			farm.Tap(rock);

			Assert.True(farm.notification.gameObject.activeSelf);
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
			var farm = Farm.Build();
			var fountain = Tappable<InteractibleParticles>("Fountain", new Vector3(0f, 5f, 0f));
			fountain.particles = Make<ParticleSystem>("Spray", fountain.transform);
			fountain.animator = NewAnimator(fountain.gameObject);
			fountain.animatorBoolName = "spraying";
			fountain.interactionSound = Clip("gush");
			fountain.gameObject.SetActive(true);
			EngineHost.Step();
			Assert.False(fountain.particles.isPlaying);

			farm.Tap(fountain);
			Assert.True(fountain.particles.isPlaying);
			Assert.True(fountain.animator.GetBool("spraying"));
			farm.Tap(fountain);
			Assert.Single(Object.FindObjectsOfType<AudioSource>(), a => a.clip == fountain.interactionSound);

			EngineHost.StepSeconds(1.5f);
			Assert.False(fountain.particles.isPlaying);
			Assert.False(fountain.animator.GetBool("spraying"));
		}

		[Fact]
		public void AnimatedObjectFiresOneOfItsTriggersAndSpawnsItsEffect()
		{
			var farm = Farm.Build();
			var cow = Tappable<InteractableAnimation>("Cow", new Vector3(2f, 5f, 0f));
			cow.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
			cow.animator = NewAnimator(cow.gameObject);
			cow.animationTriggers = new[] { "moo" };
			cow.particleEffectPrefab = Prefab("Hearts", go => go.transform.rotation = Quaternion.Euler(-90f, 0f, 0f));
			cow.gameObject.SetActive(true);
			EngineHost.Step();

			farm.Tap(cow);
			var hearts = Object.FindObjectsOfType<Transform>().Single(t => t.name == "Hearts(Clone)");
			Assert.Equal(cow.transform.position, hearts.position);
			Assert.Equal(Quaternion.Euler(-90f, 0f, 0f).eulerAngles, hearts.rotation.eulerAngles);

			// A disc bound to the cow pokes it the same way; the trigger is seen in that frame.
			cow.FakeInteraction();
			Assert.True(cow.animator.GetBool("moo"));
		}

		[Fact]
		public void ConditionObjectActsOnlyWhenItsRequirementsHoldThenStaysBusyAndSetsItsVariableOnce()
		{
			var farm = Farm.Build();
			var gate = Tappable<InteractableActivateCondition>("Gate", new Vector3(0f, 5f, 0f));
			var hasKey = Make<IntStoryVariable>("HasKey");
			var opened = Make<IntStoryVariable>("Opened");
			var knocks = Make<IntStoryVariable>("Knocks");
			opened.value = -1;
			gate.requirements = new[] { new IntStoryVariable.Condition { variable = hasKey, compareType = IntStoryVariable.CompareTypes.EqualTo, compareValue = 1 } };
			gate.assignments = new[] { new IntStoryVariable.Assignment { variable = knocks, assignType = IntStoryVariable.AssignTypes.Set, setValue = 7 } };
			gate.variable = opened;
			gate.variableValue = 1;
			gate.onlyIfVarNotSet = true;
			gate.triggers = new BaseTrigger[0];
			gate.interactionSound = Clip("creak");
			gate.gameObject.SetActive(true);
			EngineHost.Step();

			farm.Tap(gate);
			Assert.Equal(-1, opened.value);
			Assert.Equal(0, knocks.value);
			Assert.False(Heard(gate.interactionSound));

			hasKey.value = 1;
			farm.Tap(gate);
			Assert.Equal(1, opened.value);
			Assert.Equal(7, knocks.value);
			Assert.True(Heard(gate.interactionSound));

			opened.value = 5;
			knocks.value = 0;
			farm.Tap(gate);
			Assert.Equal(0, knocks.value);
			EngineHost.StepSeconds(2.1f);
			farm.Tap(gate);
			Assert.Equal(7, knocks.value);
			Assert.Equal(5, opened.value);
		}

		[Fact]
		public void TriggerObjectFiresAllItsTriggersOnlyWhenNoneIsStillRunning()
		{
			var farm = Farm.Build();
			var lever = Tappable<InteractableTrigger>("Lever", new Vector3(0f, 5f, 0f));
			var sparks = Make<TriggerPlayParticles>("Sparks", lever.transform);
			sparks.particles = Make<ParticleSystem>("SparkFx", sparks.transform);
			var smoke = Make<TriggerPlayParticles>("Smoke", lever.transform);
			smoke.particles = Make<ParticleSystem>("SmokeFx", smoke.transform);
			lever.collectTriggersInRuntime = true;
			lever.gameObject.SetActive(true);
			sparks.particles.Stop();
			smoke.particles.Stop();
			var sparksMain = sparks.particles.main;
			sparksMain.loop = false;
			sparksMain.duration = 0.5f;
			EngineHost.Step();

			farm.Tap(lever);
			Assert.True(sparks.particles.isPlaying);
			Assert.True(smoke.particles.isPlaying);

			smoke.particles.Stop();
			farm.Tap(lever);
			Assert.False(smoke.particles.isPlaying);

			EngineHost.StepSeconds(0.6f);
			farm.Tap(lever);
			Assert.True(smoke.particles.isPlaying);
			Assert.True(sparks.particles.isPlaying);
		}

		[Fact]
		public void ParentOptionsObjectOpensTheParentOptionsUnlessTheParentLockIsUp()
		{
			var farm = Farm.Build();
			var sign = Tappable<InteractableOpenParentOptions>("ParentsSign", new Vector3(0f, 5f, 0f));
			sign.gameObject.SetActive(true);
			EngineHost.Step();

			farm.parentLock.SetOpen(true, false);
			farm.Tap(sign);
			Assert.False(farm.parentOptions.isOpen);

			farm.parentLock.SetOpen(false, false);
			EngineHost.Step();
			farm.Tap(sign);
			Assert.True(farm.parentOptions.isOpen);
		}

		[Fact]
		public void SplashObjectSplashesAndVanishesWhenTappedOrHitAfterItsFirstMoment()
		{
			var farm = Farm.Build();
			var splashSound = Clip("sploosh");
			var bubble = Tappable<ClickSplashInteractable>("Bubble", new Vector3(0f, 5f, 0f));
			bubble.splashSounds = new[] { splashSound };
			bubble.splashEffect = Prefab("Splash");
			var lily = Tappable<ClickSplashInteractable>("Lily", new Vector3(6f, 0f, 10f));
			lily.splashSounds = new[] { splashSound };
			lily.GetComponent<BoxCollider>().isTrigger = true;
			bubble.gameObject.SetActive(true);
			lily.gameObject.SetActive(true);
			EngineHost.Step();

			farm.Tap(bubble);
			Assert.True(Heard(splashSound));
			Assert.Equal(1, Count("Splash"));
			Assert.True(bubble.transform.localScale.x < 1f);
			EngineHost.StepSeconds(0.2f);
			Assert.True(bubble == null);

			// A falling stone reaches the lily pad after its first 0.3 s and splashes it.
			var stone = Make<SphereCollider>("Stone", null, new Vector3(6f, 3f, 10f));
			stone.gameObject.AddComponent<Rigidbody>();
			Assert.True(EngineHost.StepUntil(() => lily == null, 3f));
			Assert.Equal(2, Object.FindObjectsOfType<AudioSource>().Count(a => a.clip == splashSound));
		}

		[Fact]
		public void BeachBallIsPushedUnderSplashesBobsBackAndFloatsAgain()
		{
			var farm = Farm.Build();
			var ball = Tappable<BeachBall>("BeachBall", new Vector3(0f, 5f, 0f));
			ball.floatingObj = ball.gameObject.AddComponent<FloatingObject>();
			ball.floatingObj.floatingLengthHeight = 0f;
			ball.floatingObj.floatingLengthSides = 0f;
			ball.waterReflectPower = 1000f;
			ball.waterResistance = 0.95f;
			ball.splashSound = Clip("splash");
			ball.splashEffect = Prefab("Splash");
			ball.interactionSound = Clip("boing");
			ball.gameObject.SetActive(true);
			EngineHost.Step();

			farm.Tap(ball);
			Assert.False(ball.floatingObj.enabled);
			EngineHost.StepSeconds(0.4f);
			Assert.True(ball.transform.position.y < 3f, "pushed under by its push-down speed, y=" + ball.transform.position.y);
			Assert.True(EngineHost.StepUntil(() => Heard(ball.splashSound), 2f));
			Assert.Equal(1, Count("Splash"));

			farm.Tap(ball);
			Assert.Equal(2, Object.FindObjectsOfType<AudioSource>().Count(a => a.clip == ball.interactionSound));
			Assert.True(EngineHost.StepUntil(() => ball.floatingObj.enabled, 30f));
			Assert.InRange(ball.transform.position.y, 4f, 6f);
		}

		[Fact]
		public void TurtleEggSinksToTheGroundAndHatchesWhenTappedOrWhenItsTimeIsUp()
		{
			var farm = Farm.Build();
			Make<BoxCollider>("Beach", null, new Vector3(0f, 3f, 0f)).size = new Vector3(20f, 1f, 20f);
			var turtle = Prefab("BabyTurtle");
			var egg = Tappable<TurtleEgg>("Egg", new Vector3(0f, 5f, 0f));
			Object.Destroy(egg.GetComponent<BoxCollider>());
			Make<SphereCollider>("Shell", egg.transform, egg.transform.position + Vector3.up * 0.6f).radius = 0.5f;
			egg.eggTransform = egg.transform.GetChild(0);
			egg.babyTurtlePrefab = turtle;
			egg.interactionSound = Clip("crack");
			var lateEgg = Tappable<TurtleEgg>("LateEgg", new Vector3(8f, 3.6f, 0f));
			lateEgg.eggTransform = lateEgg.transform;
			lateEgg.babyTurtlePrefab = turtle;
			lateEgg.aliveTime = 6f;
			egg.gameObject.SetActive(true);
			lateEgg.gameObject.SetActive(true);

			EngineHost.StepSeconds(3.5f);
			Assert.InRange(egg.transform.position.y, 3.5f, 3.7f);
			Assert.Equal(0, Count("BabyTurtle"));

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
			var farm = Farm.Build();
			var path = Make<Track>("RocketPath");
			path.path = new[] { Go("P0", path.transform, new Vector3(0f, 5f, 0f)).transform, Go("P1", path.transform, new Vector3(0f, 9f, 0f)).transform };
			var ship = Tappable<Spaceship>("Rocket", new Vector3(0f, 5f, 0f));
			ship.spaceshipPath = path;
			ship.acceleration = 0.5f;
			var animator = NewAnimator(Go("Model", ship.transform));
			ship.ThrustingParticles = Make<ParticleSystem>("Thrust", ship.transform);
			ship.IdleParticles = Make<ParticleSystem>("Idle", ship.transform);
			ship.LandingParticles = Make<ParticleSystem>("Landing", ship.transform);
			ship.flyingAudio = Clip("whoosh");
			var audio = ship.gameObject.AddComponent<AudioSource>();
			ship.gameObject.SetActive(true);
			EngineHost.Step();
			Assert.True(animator.GetBool("idle"));
			Assert.False(ship.ThrustingParticles.isPlaying);
			Assert.True(ship.IdleParticles.isPlaying);

			farm.Tap(ship);
			Assert.True(animator.GetBool("flying"));
			Assert.True(ship.ThrustingParticles.isPlaying);
			Assert.False(ship.IdleParticles.isPlaying);
			Assert.True(audio.isPlaying && audio.loop && audio.clip == ship.flyingAudio);

			EngineHost.StepSeconds(1f);
			float speed = animator.GetFloat("speed");
			Assert.True(ship.transform.position.y > 5f);
			farm.Tap(ship);
			Assert.InRange(animator.GetFloat("speed"), speed * 1.45f, speed * 1.6f + 0.1f);

			Assert.True(EngineHost.StepUntil(() => animator.GetBool("landing"), 10f));
			Assert.True(ship.LandingParticles.isPlaying);
			Assert.True(EngineHost.StepUntil(() => animator.GetBool("idle"), 20f));
			Assert.Equal(new Vector3(0f, 5f, 0f), ship.transform.position);
			Assert.False(audio.isPlaying);
		}

		[Fact]
		public void SeagullDropsItsPoopWhereItSits()
		{
			var farm = Farm.Build();
			var gull = Tappable<SeagullPoopInteraction>("Seagull", new Vector3(1f, 6f, 0f));
			gull.poopPrefab = Prefab("Poop");
			gull.interactionSound = Clip("squawk");
			gull.gameObject.SetActive(true);
			EngineHost.Step();

			farm.Tap(gull);
			var poop = Object.FindObjectsOfType<Transform>().Single(t => t.name == "Poop(Clone)");
			Assert.Equal(gull.transform.position, poop.position);
			Assert.True(Heard(gull.interactionSound));
		}

		[Fact]
		public void TimedLookSwapRevertsOnEveryKindThatHasItsOwnStartAndUpdate()
		{
			var farm = Farm.Build();
			var path = Make<Track>("RocketPath");
			path.path = new[] { Go("P0", path.transform, new Vector3(6f, 5f, 0f)).transform, Go("P1", path.transform, new Vector3(6f, 9f, 0f)).transform };
			var lever = Tappable<InteractableTrigger>("Lever", new Vector3(-6f, 5f, 0f));
			lever.triggers = new BaseTrigger[0];
			var gate = Tappable<InteractableActivateCondition>("Gate", new Vector3(-2f, 5f, 0f));
			gate.triggers = new BaseTrigger[0];
			gate.assignments = new IntStoryVariable.Assignment[0];
			var egg = Tappable<TurtleEgg>("Egg", new Vector3(2f, 5f, 0f));
			egg.eggTransform = egg.transform;
			var ship = Tappable<Spaceship>("Rocket", new Vector3(6f, 5f, 0f));
			ship.spaceshipPath = path;
			NewAnimator(ship.gameObject);
			var kinds = new InteractibleObject[] { lever, gate, egg, ship };
			Material normal = Mat("normal"), lit = Mat("lit");
			var renderers = kinds.Select(k => Skin(k, normal, lit, 0.5f)).ToArray();
			foreach (var k in kinds) k.gameObject.SetActive(true);
			EngineHost.Step();

			foreach (var k in kinds) farm.Tap(k);
			Assert.All(renderers.Take(3), r => Assert.Same(lit, r.sharedMaterial));
			EngineHost.StepSeconds(0.6f);
			Assert.All(renderers, r => Assert.Same(normal, r.sharedMaterial));
		}
	}
}
