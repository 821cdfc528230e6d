using System.Linq;
using UnityEngine;
using Xunit;
using static Tests.Areas.Parts;

namespace Tests.Areas
{
	// The world's ambient pieces: water, floating things, wildlife, emitters, spawners, fades and lights.
	public class EnvironmentTests : EngineTest
	{
		/// <summary>
		/// The box is one unit thick and centred half a unit below top, so its upper face sits
		/// exactly at y = top; Ground(0.5f) puts the centre at 0 and the face at 0.5.
		/// </summary>
		static void Ground(float top) { Make<BoxCollider>("Ground", null, new Vector3(0f, top - 0.5f, 0f)).size = new Vector3(100f, 1f, 100f); }

		[Fact]
		public void TouchEffectSpawnsAtTheTouchAndTheOceanRipplesThere()
		{
			var farm = Farm.Build();
			var ocean = Make<MeshRenderer>("Ocean");
			ocean.sharedMaterial = Mat("water");
			var touch = Made<InteractEffect>("Shallows", new Vector3(0f, 5f, 0f), o =>
			{
				o.spawnEffect = Prefab("Droplets");
				o.spawnClips = new[] { Clip("plip") };
				o.gameObject.AddComponent<OceanSplash>().oceanRenderer = ocean;
				Solid(o, 2f);
			});

			farm.Tap(touch);
			var drops = Spawned("Droplets").position;
			// The effect is expected where the tap hits, not at the object's centre: z = -1 on the
			// 2-unit solid at z = 0, seen from the camera at z = -10.
			Assert.Equal(-1f, drops.z, 2);
			Assert.True(Heard(touch.spawnClips[0]));
			EngineHost.StepSeconds(0.5f);
			// The first two components carry the hit point in the ocean's x/z plane. The third is
			// expected in 0.9–1.2 after 0.5 s and back at 0 after a further 10 s. The fourth stays
			// at 6.
			Vector4 splash = Vec(ocean.material, "_SplashParams");
			Assert.Equal(new Vector2(drops.x, drops.z), new Vector2(splash.x, splash.y));
			Assert.InRange(splash.z, 0.9f, 1.2f);
			Assert.Equal(6f, splash.w);
			EngineHost.StepSeconds(10f);
			Assert.Equal(0f, Vec(ocean.material, "_SplashParams").z);
		}

		[Fact]
		public void PondWaterWavesItsMaterial()
		{
			var pond = Make<PondWater>("Pond");
			pond.WaterRenderer = pond.gameObject.AddComponent<MeshRenderer>();
			pond.WaterRenderer.sharedMaterials = new[] { Mat("bank"), Mat("water") };
			// Only material slot 1 is driven; slot 0 is checked below to have no wave properties.
			pond.materialIndex = 1;
			pond.WaveMovingSpeed = 2f;
			pond.WaveChangeSpeed = Mathf.PI;
			pond.WaveAxis = new Vector2(1f, 0.5f);

			EngineHost.StepSeconds(0.5f);
			// Renderer.materials hands back per-renderer instances, so the values are read from
			// those rather than from the shared asset.
			Material water = pond.WaterRenderer.materials[1];
			Assert.Equal(1.2f, water.GetFloat("_WaveScale"), 2);
			// Elapsed time is expected to be WaveMovingSpeed times game time, here 2 × Time.time.
			Assert.Equal(2f * Time.time, water.GetFloat("_ElapsedTime"), 3);
			// The Vector2 axis is expected to arrive as a Vector4 with z and w at 0.
			Assert.Equal(new Vector4(1f, 0.5f, 0f, 0f), Vec(water, "_WaveAxis"));
			Assert.False(pond.WaterRenderer.materials[0].HasProperty("_WaveScale"));
		}

		[Fact]
		public void FloatingThingsBobAroundWhereTheyStarted()
		{
			var buoy = Make<FloatingObject>("Buoy", null, new Vector3(3f, 0f, 3f));
			buoy.floatingSpeedHeight = Mathf.PI;
			buoy.floatingLengthHeight = 0.5f;
			buoy.spinAxis = new Vector3(0f, 90f, 0f);
			var leaf = Make<FloatingTransformEffect>("Leaf", null, new Vector3(0f, 2f, 0f));
			leaf.size = 0.25f;
			leaf.speed = Mathf.PI;

			var heights = Enumerable.Range(0, 60).Select(i =>
			{
				EngineHost.Step();
				// With size 0.25 the leaf must stay within 2 ± 0.25 every step; the extra 0.001
				// absorbs float error.
				Assert.InRange(leaf.transform.position.y, 1.749f, 2.251f);
				return buoy.transform.position.y;
			}).ToArray();
			// A height amplitude of 0.5 should reach close to both extremes within 60 steps.
			Assert.InRange(heights.Max(), 0.45f, 0.5f);
			Assert.InRange(heights.Min(), -0.5f, -0.45f);
			// Spinning and side drift must keep the buoy within 1.5 of its start.
			Assert.True(Vector3.Distance(new Vector3(3f, 0f, 3f), buoy.transform.position) < 1.5f);

			// The leaf bobs around a new rest point once its base is moved.
			leaf.transform.localPosition = new Vector3(0f, 10f, 0f);
			// Moving the transform alone is not expected to change the rest point;
			// UpdateBasePosition is called before stepping.
			leaf.UpdateBasePosition();
			EngineHost.Step();
			Assert.InRange(leaf.transform.position.y, 9.749f, 10.251f);
		}

		[Fact]
		public void BirdPoopSplashesWhereItLandsAndIsGone()
		{
			Ground(0f);
			var splat = Clip("splat");
			var poop = Make<SphereCollider>("Poop", null, new Vector3(2f, 3f, 0f));
			poop.radius = 0.1f;
			poop.gameObject.AddComponent<Rigidbody>();
			var bird = poop.gameObject.AddComponent<BirdPoop>();
			bird.splashSounds = new[] { splat };
			bird.splashEffect = Prefab("Splat");

			// The poop must be destroyed on landing within 3 s. The splash must sit near the
			// ground face at y = 0 and keep its x of 2.
			Assert.True(EngineHost.StepUntil(() => poop == null, 3f));
			Assert.True(Heard(splat));
			Assert.InRange(Spawned("Splat").position.y, -0.2f, 0.3f);
			Assert.Equal(2f, Spawned("Splat").position.x, 3);
		}

		[Fact]
		public void FishBubbleSetsOffForwardAndPopsWhenTappedOrWhenItsTimeIsUp()
		{
			var farm = Farm.Build();
			var pop = Clip("pop");
			FishBubble Bubble(Vector3 at, float speed)
			{
				return Made<FishBubble>("Bubble", at, b =>
				{
					// Gravity is off, so only the initial forward push moves the bubble.
					b.gameObject.AddComponent<Rigidbody>().useGravity = false;
					b.gameObject.AddComponent<SphereCollider>().radius = 1f;
					b.popSound = pop;
					b.popParticleEffect = Prefab("PopFx");
					b.initialForwardVelocity = speed;
					b.automaticallyPopTime = 2f;
				});
			}
			var near = Bubble(new Vector3(0f, 5f, 0f), 0.5f);
			// The far bubble sits well away from the near one, so tapping the near one cannot hit
			// it.
			var far = Bubble(new Vector3(20f, 5f, 20f), 10f);
			EngineHost.Step(2);
			// Two steps are expected to leave almost all of the 10 units/s along +z, the unrotated
			// forward.
			Assert.True(far.GetComponent<Rigidbody>().velocity.z > 9f);

			farm.Tap(near);
			Assert.True(near == null && far != null);
			Assert.True(Heard(pop));
			Assert.Equal(1, Count("PopFx"));
			// The untouched bubble must pop on its own within automaticallyPopTime (2 s), adding a
			// second pop effect.
			Assert.True(EngineHost.StepUntil(() => far == null, 2f));
			Assert.Equal(2, Count("PopFx"));
		}

		[Fact]
		public void BabyTurtleWalksTowardItsTargetAlongTheGround()
		{
			Ground(1f);
			var turtle = Make<BabyTurtle>("BabyTurtle", null, new Vector3(0f, 1f, 0f));
			// A mask of -1 has every bit set, so every layer counts as ground.
			turtle.groundLayer = -1;
			turtle.acceleration = 2f;
			EngineHost.Step();
			// The target is picked in the first step and read from a non-public field.
			Vector3 target = Get<Vector3>(turtle, "movementTarget");
			float start = Vector3.Distance(turtle.transform.position, target);

			EngineHost.StepSeconds(2f);
			Assert.True(Vector3.Distance(turtle.transform.position, target) < start - 1.5f);
			// The turtle must stay on the ground face at y = 1 while walking.
			Assert.Equal(1f, turtle.transform.position.y, 3);
		}

		[Fact]
		public void BalloonIsPulledToItsPointAndSwingsBackHome()
		{
			var farm = Farm.Build();
			var balloon = Made<BalloonInteractible>("Balloon", new Vector3(0f, 5f, 0f), o =>
			{
				o.interactionTarget = Go("Up", null, new Vector3(0f, 8f, 0f)).transform;
				o.timeForMoving = 0.2f;
				Solid(o, 2f);
			});
			farm.Tap(balloon);
			Assert.True(EngineHost.StepUntil(() => balloon.transform.position.y > 7.85f, 3f));
			// Unity's Vector3 == compares within a small tolerance, so this waits for the balloon
			// to settle back at its start.
			Assert.True(EngineHost.StepUntil(() => balloon.transform.position == new Vector3(0f, 5f, 0f), 5f));
		}

		[Fact]
		public void EmitterLeavesGrowingPiecesOnTheGroundAlongItsWayAndRemovesThemAll()
		{
			Ground(0.5f);
			var trail = Go("Trail").transform;
			var emitter = Make<ObjectEmitter>("Emitter", null, new Vector3(0f, 2f, 0f));
			emitter.objectBase = trail;
			// A mask of -1 lets the placement ray hit every layer.
			emitter.hitLayers = -1;
			emitter.prefabs = new[] { Prefab("Flower", f => f.AddComponent<SpawnGrow>().growTime = 0.5f) };
			EngineHost.Step();

			emitter.transform.position = new Vector3(3.5f, 2f, 0f);
			EngineHost.Step(2);
			var pieces = trail.Cast<Transform>().ToArray();
			// Travelling from x = 0 to 3.5 should leave one piece per whole unit crossed, at x =
			// 1, 2 and 3.
			Assert.Equal(new[] { 1f, 2f, 3f }, pieces.Select(p => System.MathF.Round(p.position.x, 3)));
			// Pieces are expected on the ground face at y = 0.5, not at the emitter's height of 2.
			Assert.All(pieces, p => Assert.Equal(0.5f, p.position.y, 3));
			Assert.All(pieces, p => Assert.True(p.localScale.x < 0.2f));

			// Crossing x = 4 adds a fourth piece. `pieces` still holds only the first three, so
			// the scale checks ignore the new one.
			emitter.transform.position = new Vector3(4.6f, 2f, 0f);
			EngineHost.StepSeconds(0.6f);
			Assert.Equal(4, trail.childCount);
			// 0.6 s exceeds the 0.5 s growTime, so the first three are expected at full scale.
			Assert.All(pieces, p => Assert.Equal(1f, p.localScale.x, 3));

			emitter.RemoveAll();
			EngineHost.Step();
			Assert.All(pieces, p => Assert.True(p.localScale.x < 1f));
			// Removal is a shrink, not an instant destroy; every child must be gone within a
			// further 0.2 s.
			EngineHost.StepSeconds(0.2f);
			Assert.Equal(0, trail.childCount);
		}

		[Fact]
		public void SpawnerPlacesItsPrefabFadedOutAndResetPutsItsEffectsBack()
		{
			var spawner = Made<SpawnObject>("ChestSpot", new Vector3(5f, 0f, 0f), s =>
			{
				s.prefab = Prefab("Chest", go =>
				{
					new GameObject("Glitter").AddComponent<ParticleSystem>().transform.parent = go.transform;
					var dust = new GameObject("Dust").AddComponent<ParticleSystem>();
					dust.transform.parent = go.transform;
					var main = dust.main;
					main.playOnAwake = false;
					var fade = go.AddComponent<ColorFadeInOut>();
					fade.renderers = new Renderer[] { go.AddComponent<MeshRenderer>() };
					fade.renderers[0].sharedMaterial = Mat("chest");
					fade.fadeTime = 0.5f;
				});
				s.localPosition = new Vector3(0f, 1f, 0f);
				s.localRotation = new Vector3(0f, 90f, 0f);
			});
			EngineHost.Step();

			var chest = spawner.transform.GetChild(0);
			// Local placement is relative to the spawner: (5, 0, 0) + (0, 1, 0) = (5, 1, 0).
			Assert.Equal(new Vector3(5f, 1f, 0f), chest.position);
			Assert.Equal(90f, chest.eulerAngles.y, 2);
			var fader = chest.GetComponent<ColorFadeInOut>();
			EngineHost.StepSeconds(0.6f);
			// The spawned chest must end faded out once its 0.5 s fade has run.
			Assert.True(fader.isFadedOut);

			ParticleSystem glitter = chest.Find("Glitter").GetComponent<ParticleSystem>(), dust = chest.Find("Dust").GetComponent<ParticleSystem>();
			// Glitter plays on awake and dust does not. Each is flipped here so the reset has
			// something to undo.
			glitter.Stop();
			dust.Play();
			fader.FadeIn();
			EngineHost.StepSeconds(0.6f);
			spawner.ResetObject();
			// The reset is expected to put each system back to its playOnAwake state and to fade
			// the chest out again.
			Assert.True(glitter.isPlaying && !dust.isPlaying);
			EngineHost.StepSeconds(0.6f);
			Assert.True(fader.isFadedOut);
		}

		[Fact]
		public void ColourFadeBlendsItsRenderersBetweenItsColoursOverItsTime()
		{
			var lamp = Make<MeshRenderer>("Lamp");
			lamp.sharedMaterial = Mat("lamp");
			var fade = lamp.gameObject.AddComponent<ColorFadeInOut>();
			fade.renderers = new Renderer[] { lamp };
			fade.start = Color.black;
			fade.fadeTime = 1f;
			// A fade is expected to start in the faded-in state before any call.
			Assert.True(fade.IsFadedIn);

			fade.FadeOut();
			EngineHost.StepSeconds(0.5f);
			// Halfway through the 1 s fade from white to black, red should be about 0.5.
			Assert.Equal(0.5f, lamp.material.GetColor("_Color").r, 1);
			EngineHost.StepSeconds(0.6f);
			Assert.True(fade.isFadedOut);
			Assert.Equal(Color.black, lamp.material.GetColor("_Color"));
			fade.FadeIn();
			EngineHost.StepSeconds(1.1f);
			Assert.Equal(Color.white, lamp.material.GetColor("_Color"));
		}

		[Fact]
		public void ParticleObjectIsRemovedOnceNoneOfItsParticlesPlay()
		{
			var fx = Made<ParticleDespawn>("Firework", Vector3.zero, d =>
			{
				foreach (float length in new[] { 0.5f, 1f })
				{
					var main = Make<ParticleSystem>("Burst", d.transform).main;
					main.loop = false;
					main.duration = length;
				}
			});
			// The bursts last 0.5 s and 1 s. At 0.8 s the longer one still plays; by 1.1 s neither
			// does and the object is gone.
			EngineHost.StepSeconds(0.8f);
			Assert.True(fx != null);
			EngineHost.StepSeconds(0.3f);
			Assert.True(fx == null);
		}

		[Fact]
		public void LatestSunDrivesTheRealtimeLightsAndHandsBackWhenDisabled()
		{
			var light = Go("Realtime");
			light.tag = "RealtimeLight";
			var morning = Make<SunLightSource>("Morning", null, new Vector3(1f, 10f, 0f));
			morning.transform.rotation = Quaternion.Euler(30f, 0f, 0f);
			var evening = Make<SunLightSource>("Evening", null, new Vector3(-1f, 10f, 0f));
			// Evening was made last and is expected to drive the tagged light.
			EngineHost.Step();
			Assert.Equal(evening.transform.position, light.transform.position);

			// Once evening is disabled, morning must take over both its new position and its 30°
			// tilt.
			evening.gameObject.SetActive(false);
			morning.transform.position = new Vector3(2f, 12f, 0f);
			EngineHost.Step();
			Assert.Equal(new Vector3(2f, 12f, 0f), light.transform.position);
			Assert.Equal(30f, light.transform.eulerAngles.x, 2);
		}

		[Fact]
		public void PlaygroundWindAndSnowRunWithGameTimeOnce()
		{
			var driver = Make<PlaygroundShaderDriver>("Playground");
			driver.wind = new Vector3(1f, 0f, 0.5f);
			driver.windFrequency = 0.25f;
			driver.windSpatialFrequency = new Vector3(0.1f, 0.2f, 0.3f);
			// The time scale is set before the steps so the wind phase runs on scaled game time.
			Time.timeScale = 0.5f;

			EngineHost.Step(30);
			Vector4 wind = Shader.GetGlobalVector("_Wind");
			Assert.Equal(new Vector4(1f, 0f, 0.5f, wind.w), wind);
			// The phase rate is windFrequency × timeScale × 2π = 0.25 × 0.5 × 2π ≈ 0.785.
			Assert.Equal(0.125f * 2f * Mathf.PI, wind.w, 3);
			Assert.Equal(new Vector4(0.1f, 0.2f, 0.3f, 0f), Shader.GetGlobalVector("_Wind2"));
			Assert.Equal(0.025f, Shader.GetGlobalFloat("_SnowPeriod1"), 4);
			Assert.Equal(0.025f * 1.5472f, Shader.GetGlobalFloat("_SnowPeriod2"), 4);
		}
	}
}
