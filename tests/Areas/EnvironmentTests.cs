using System.Linq;
using UnityEngine;
using Xunit;
using static Tests.Areas.Parts;

namespace Tests.Areas
{
	// The world's ambient pieces: water, floating things, wildlife, emitters, spawners, fades and lights.
	public class EnvironmentTests : AreaTest
	{
		static BoxCollider Ground(float top = 0f)
		{
			var ground = Make<BoxCollider>("Ground", null, new Vector3(0f, top - 0.5f, 0f));
			ground.size = new Vector3(100f, 1f, 100f);
			return ground;
		}

		[Fact]
		public void TouchEffectSpawnsAtTheTouchAndTheOceanRipplesThere()
		{
			var farm = Farm.Build();
			var ocean = Make<MeshRenderer>("Ocean");
			ocean.sharedMaterial = Mat("water");
			var go = Go("Shallows", null, new Vector3(0f, 5f, 0f));
			go.SetActive(false);
			var touch = go.AddComponent<InteractEffect>();
			touch.interactionRenderers = new Renderer[0];
			touch.spawnEffect = Prefab("Droplets");
			touch.spawnClips = new[] { Clip("plip") };
			go.AddComponent<OceanSplash>().oceanRenderer = ocean;
			Solid(touch, 2f);
			go.SetActive(true);
			EngineHost.Step();

			farm.Tap(touch);
			var drops = Object.FindObjectsOfType<Transform>().Single(t => t.name == "Droplets(Clone)");
			Assert.Equal(-1f, drops.position.z, 2);
			Assert.True(Heard(touch.spawnClips[0]));
			EngineHost.StepSeconds(0.5f);
			Vector4 splash = Vec(ocean.material, "_SplashParams");
			Assert.Equal(drops.position.x, splash.x, 2);
			Assert.Equal(drops.position.z, splash.y, 2);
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
			pond.materialIndex = 1;
			pond.WaveMovingSpeed = 2f;
			pond.WaveChangeSpeed = Mathf.PI;
			pond.WaveAxis = new Vector2(1f, 0.5f);

			EngineHost.StepSeconds(0.5f);
			Material water = pond.WaterRenderer.materials[1];
			Assert.Equal(1.2f, water.GetFloat("_WaveScale"), 2);
			Assert.Equal(2f * Time.time, water.GetFloat("_ElapsedTime"), 3);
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

			float top = float.MinValue, bottom = float.MaxValue;
			for (int i = 0; i < 60; i++)
			{
				EngineHost.Step();
				top = Mathf.Max(top, buoy.transform.position.y);
				bottom = Mathf.Min(bottom, buoy.transform.position.y);
				Assert.InRange(leaf.transform.position.y, 1.749f, 2.251f);
			}
			Assert.InRange(top, 0.45f, 0.5f);
			Assert.InRange(bottom, -0.5f, -0.45f);
			Assert.InRange(Vector3.Distance(new Vector3(3f, 0f, 3f), buoy.transform.position), 0f, 1.5f);

			// The leaf bobs around a new rest point once its base is moved.
			leaf.transform.localPosition = new Vector3(0f, 10f, 0f);
			leaf.UpdateBasePosition();
			EngineHost.Step();
			Assert.InRange(leaf.transform.position.y, 9.749f, 10.251f);
		}

		[Fact]
		public void BirdPoopSplashesWhereItLandsAndIsGone()
		{
			Ground();
			var splat = Clip("splat");
			var poop = Make<SphereCollider>("Poop", null, new Vector3(2f, 3f, 0f));
			poop.radius = 0.1f;
			poop.gameObject.AddComponent<Rigidbody>();
			var bird = poop.gameObject.AddComponent<BirdPoop>();
			bird.splashSounds = new[] { splat };
			bird.splashEffect = Prefab("Splat");

			Assert.True(EngineHost.StepUntil(() => poop == null, 3f));
			Assert.True(Heard(splat));
			var mark = Object.FindObjectsOfType<Transform>().Single(t => t.name == "Splat(Clone)");
			Assert.InRange(mark.position.y, -0.2f, 0.3f);
			Assert.Equal(2f, mark.position.x, 3);
		}

		[Fact]
		public void FishBubbleSetsOffForwardAndPopsWhenTappedOrWhenItsTimeIsUp()
		{
			var farm = Farm.Build();
			var pop = Clip("pop");
			var bubbleFx = Prefab("PopFx");
			FishBubble Bubble(string name, Vector3 at)
			{
				var go = Go(name, null, at);
				go.SetActive(false);
				go.AddComponent<Rigidbody>().useGravity = false;
				go.AddComponent<SphereCollider>().radius = 1f;
				var b = go.AddComponent<FishBubble>();
				b.interactionRenderers = new Renderer[0];
				b.popSound = pop;
				b.popParticleEffect = bubbleFx;
				b.initialForwardVelocity = 0.5f;
				b.automaticallyPopTime = 2f;
				go.SetActive(true);
				return b;
			}
			var near = Bubble("NearBubble", new Vector3(0f, 5f, 0f));
			var far = Bubble("FarBubble", new Vector3(20f, 5f, 20f));
			far.initialForwardVelocity = 10f;
			EngineHost.Step(2);
			Assert.True(far.GetComponent<Rigidbody>().velocity.z > 9f);

			farm.Tap(near);
			Assert.True(near == null);
			Assert.True(Heard(pop));
			Assert.Equal(1, Count("PopFx"));
			Assert.True(far != null);

			Assert.True(EngineHost.StepUntil(() => far == null, 2f));
			Assert.Equal(2, Count("PopFx"));
		}

		[Fact]
		public void BabyTurtleWalksTowardItsTargetAlongTheGround()
		{
			Ground(1f);
			var turtle = Make<BabyTurtle>("BabyTurtle", null, new Vector3(0f, 1f, 0f));
			turtle.groundLayer = -1;
			turtle.acceleration = 2f;
			EngineHost.Step();
			Vector3 target = Get<Vector3>(turtle, "movementTarget");
			float start = Vector3.Distance(turtle.transform.position, target);

			EngineHost.StepSeconds(2f);
			Assert.True(Vector3.Distance(turtle.transform.position, target) < start - 1.5f);
			Assert.Equal(1f, turtle.transform.position.y, 3);
		}

		[Fact]
		public void BalloonIsPulledToItsPointAndSwingsBackHome()
		{
			var farm = Farm.Build();
			var go = Go("Balloon", null, new Vector3(0f, 5f, 0f));
			go.SetActive(false);
			var balloon = go.AddComponent<BalloonInteractible>();
			balloon.interactionRenderers = new Renderer[0];
			balloon.interactionTarget = Go("Up", null, new Vector3(0f, 8f, 0f)).transform;
			balloon.timeForMoving = 0.2f;
			Solid(balloon, 2f);
			go.SetActive(true);
			EngineHost.Step();

			farm.Tap(balloon);
			Assert.True(EngineHost.StepUntil(() => balloon.transform.position.y > 7.85f, 3f));
			Assert.True(EngineHost.StepUntil(() => balloon.transform.position == new Vector3(0f, 5f, 0f), 5f));
		}

		[Fact]
		public void EmitterLeavesGrowingPiecesOnTheGroundAlongItsWayAndRemovesThemAll()
		{
			Ground(0.5f);
			var flower = Prefab("Flower", f => f.AddComponent<SpawnGrow>().growTime = 0.5f);
			var trail = Go("Trail");
			var emitter = Make<ObjectEmitter>("Emitter", null, new Vector3(0f, 2f, 0f));
			emitter.objectBase = trail.transform;
			emitter.hitLayers = -1;
			emitter.prefabs = new[] { flower };
			EngineHost.Step();

			emitter.transform.position = new Vector3(3.5f, 2f, 0f);
			EngineHost.Step(2);
			Assert.Equal(3, trail.transform.childCount);
			var pieces = Enumerable.Range(0, 3).Select(i => trail.transform.GetChild(i)).ToArray();
			Assert.Equal(new[] { 1f, 2f, 3f }, pieces.Select(p => System.MathF.Round(p.position.x, 3)));
			Assert.All(pieces, p => Assert.Equal(0.5f, p.position.y, 3));
			Assert.All(pieces, p => Assert.True(p.localScale.x < 0.2f));

			emitter.transform.position = new Vector3(4.6f, 2f, 0f);
			EngineHost.StepSeconds(0.6f);
			Assert.Equal(4, trail.transform.childCount);
			Assert.All(pieces, p => Assert.Equal(1f, p.localScale.x, 3));

			emitter.RemoveAll();
			EngineHost.Step();
			Assert.All(pieces, p => Assert.True(p.localScale.x < 1f));
			EngineHost.StepSeconds(0.2f);
			Assert.Equal(0, trail.transform.childCount);
		}

		[Fact]
		public void SpawnerPlacesItsPrefabFadedOutAndResetPutsItsEffectsBack()
		{
			var renderer = (Renderer)null;
			var prefab = Prefab("Chest", go =>
			{
				go.transform.localPosition = new Vector3(9f, 9f, 9f);
				var fx = new GameObject("Glitter").AddComponent<ParticleSystem>();
				fx.transform.parent = go.transform;
				var calm = new GameObject("Dust").AddComponent<ParticleSystem>();
				calm.transform.parent = go.transform;
				var main = calm.main;
				main.playOnAwake = false;
				var fade = go.AddComponent<ColorFadeInOut>();
				renderer = go.AddComponent<MeshRenderer>();
				renderer.sharedMaterial = Mat("chest");
				fade.renderers = new[] { renderer };
				fade.fadeTime = 0.5f;
				fade.start = new Color(0f, 0f, 0f, 0f);
				fade.end = Color.white;
			});
			var spawner = Make<SpawnObject>("ChestSpot", null, new Vector3(5f, 0f, 0f));
			spawner.prefab = prefab;
			spawner.localPosition = new Vector3(0f, 1f, 0f);
			spawner.localRotation = new Vector3(0f, 90f, 0f);
			EngineHost.Step();

			var chest = spawner.transform.GetChild(0);
			Assert.Equal(new Vector3(5f, 1f, 0f), chest.position);
			Assert.Equal(90f, chest.eulerAngles.y, 2);
			var fader = chest.GetComponent<ColorFadeInOut>();
			EngineHost.StepSeconds(0.6f);
			Assert.True(fader.isFadedOut);

			var glitter = chest.Find("Glitter").GetComponent<ParticleSystem>();
			var dust = chest.Find("Dust").GetComponent<ParticleSystem>();
			glitter.Stop();
			dust.Play();
			fader.FadeIn();
			EngineHost.StepSeconds(0.6f);
			spawner.ResetObject();
			Assert.True(glitter.isPlaying);
			Assert.False(dust.isPlaying);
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
			fade.fadeTime = 1f;
			fade.start = Color.black;
			fade.end = Color.white;
			Assert.True(fade.IsFadedIn);

			fade.FadeOut();
			EngineHost.StepSeconds(0.5f);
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
			var fx = Go("Firework");
			fx.SetActive(false);
			foreach (float length in new[] { 0.5f, 1f })
			{
				var ps = Make<ParticleSystem>("Burst" + length, fx.transform);
				var main = ps.main;
				main.loop = false;
				main.duration = length;
			}
			fx.AddComponent<ParticleDespawn>();
			fx.SetActive(true);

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
			evening.transform.rotation = Quaternion.Euler(10f, 180f, 0f);
			EngineHost.Step();
			Assert.Equal(evening.transform.position, light.transform.position);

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
			Time.timeScale = 0.5f;

			EngineHost.Step(30);
			Vector4 wind = Shader.GetGlobalVector("_Wind");
			Assert.Equal(new Vector3(1f, 0f, 0.5f), new Vector3(wind.x, wind.y, wind.z));
			Assert.Equal(0.125f * 2f * Mathf.PI, wind.w, 3);
			Assert.Equal(new Vector4(0.1f, 0.2f, 0.3f, 0f), Shader.GetGlobalVector("_Wind2"));
			Assert.Equal(0.025f, Shader.GetGlobalFloat("_SnowPeriod1"), 4);
			Assert.Equal(0.025f * 1.5472f, Shader.GetGlobalFloat("_SnowPeriod2"), 4);
		}
	}
}
