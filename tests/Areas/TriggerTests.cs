using UnityEngine;
using Xunit;
using static Tests.Areas.Parts;

namespace Tests.Areas
{
	// The triggers a tapped trigger object fires, and the volume trigger effect.
	public class TriggerTests : EngineTest
	{
		readonly Farm farm;
		readonly InteractableTrigger lever;

		public TriggerTests()
		{
			farm = Farm.Build();
			// The lever starts hidden; TapLever activates it before each tap.
			lever = Hidden<InteractableTrigger>("Lever", null);
			lever.transform.position = new Vector3(0f, 5f, 0f);
			// Each test adds its triggers under the lever after it is built, so the lever collects
			// them when it runs rather than only at setup.
			lever.collectTriggersInRuntime = true;
			Solid(lever, 2f);
		}

		/// <summary>
		/// Every trigger is a child of the lever and sits at its position, so one tap fires all of
		/// them.
		/// </summary>
		T Trigger<T>() where T : BaseTrigger { return Make<T>(typeof(T).Name, lever.transform, lever.transform.position); }

		void TapLever()
		{
			// Some tests tap more than once, so this only activates the lever when it is inactive.
			if (!lever.gameObject.activeSelf) lever.gameObject.SetActive(true);
			farm.Tap(lever);
		}

		[Fact]
		public void DespawnTriggerRemovesTheStorySpawnedObject()
		{
			Trigger<TriggerDespawnObject>().spawnID = "crate";
			var crate = Go("Crate");
			StoryActionArea.ObjectSpawned("crate", crate);
			TapLever();
			Assert.True(crate == null);
			Assert.False(StoryActionArea.IsObjectSpawned("crate"));
		}

		[Fact]
		public void FollowTrackTriggerSendsItsFollowerDownTheTrackAndIsDoneAtTheEnd()
		{
			var follow = Trigger<TriggerFollowTrack>();
			var track = Make<Track>("Slide");
			// The track runs from x 10 to x 14. At speed 2 the 4 units take about 2 seconds, well
			// inside the 10 second limit below.
			track.path = new[] { Go("A", track.transform, new Vector3(10f, 0f, 0f)).transform, Go("B", track.transform, new Vector3(14f, 0f, 0f)).transform };
			var cart = follow.trackFollower = Make<TrackFollower>("Cart", null, new Vector3(10f, 0f, 0f));
			cart.track = track;
			cart.speed = 2f;
			cart.enabled = false;
			// The follower is disabled, so these frames show that nothing moves it before the tap.
			EngineHost.Step(5);
			Assert.Equal(new Vector3(10f, 0f, 0f), cart.transform.position);

			TapLever();
			Assert.True(cart.enabled && !follow.IsTriggerDone());
			Assert.True(EngineHost.StepUntil(() => follow.IsTriggerDone(), 10f));
			Assert.True((cart.transform.position - new Vector3(14f, 0f, 0f)).magnitude < 0.01f);
		}

		[Fact]
		public void BlendTriggerChangesTheBlendWithinItsRangeAndSoundsSuccessOrFailure()
		{
			var blend = Trigger<TriggerModifyBlend>();
			var pig = Make<MeshRenderer>("Pig", null, new Vector3(20f, 0f, 0f));
			pig.sharedMaterial = Mat("pig");
			pig.sharedMaterial.SetFloat("_BlendValue", 0.6f);
			blend.blendObject = pig.gameObject;
			blend.blendValue = 0.3f;
			blend.requireMaxValue = 0.8f;
			blend.successClip = Clip("scrub");
			blend.failureClip = Clip("nope");

			// The blend starts at 0.6, which is under the 0.8 limit, so adding 0.3 gives 0.9 and
			// the success clip plays.
			TapLever();
			Assert.Equal(0.9f, pig.material.GetFloat("_BlendValue"), 3);
			Assert.True(Heard(blend.successClip));
			// Now the blend is 0.9, over the 0.8 limit, so the tap changes nothing and the failure
			// clip plays.
			TapLever();
			Assert.Equal(0.9f, pig.material.GetFloat("_BlendValue"), 3);
			Assert.True(Heard(blend.failureClip));

			blend.blendOperator = TriggerModifyBlend.BlendOp.Subtract;
			blend.requireMaxValue = 1f;
			blend.blendValue = 2f;
			// 0.9 minus 2 would be -1.1. The result is held at 0, the bottom of the range.
			TapLever();
			Assert.Equal(0f, pig.material.GetFloat("_BlendValue"));
		}

		[Fact]
		public void SpikeTriggerPushesItsSpikesOutHoldsThemAndPullsThemBackIn()
		{
			var spikes = Trigger<TriggerMoveSpike>();
			var bed = Go("SpikeBed", null, new Vector3(0f, 0f, 30f));
			// Turning 90 degrees about z points the spike's local up at the world's -x.
			bed.transform.rotation = Quaternion.Euler(0f, 0f, 90f);
			var spike = Go("Spike", bed.transform, new Vector3(0f, 0f, 30f)).transform;
			spike.localRotation = Quaternion.identity;
			spikes.moveTransforms = new[] { spike };
			spikes.moveLength = 2f;
			spikes.moveTime = 0.5f;
			spikes.stayOutTime = 1f;
			spikes.moveOutCurve = spikes.moveInCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));

			// Out along the spike's own up, which the bed turns to the world's left.
			TapLever();
			// 0.6 s passes the 0.5 s move, so the spike is fully out: 2 units along -x, at x -2.
			EngineHost.StepSeconds(0.6f);
			Assert.True((spike.position - new Vector3(-2f, 0f, 30f)).magnitude < 0.01f);
			Assert.False(spikes.IsTriggerDone());
			// 1.4 s in total is still inside the 0.5 s move plus the 1 s stay, so the spike is
			// still out.
			EngineHost.StepSeconds(0.8f);
			Assert.True((spike.position - new Vector3(-2f, 0f, 30f)).magnitude < 0.01f);
			Assert.True(EngineHost.StepUntil(() => spikes.IsTriggerDone(), 2f));
			Assert.Equal(new Vector3(0f, 0f, 30f), spike.position);
		}

		[Fact]
		public void AnimationTriggerSetsItsBoolForItsWaitTimeThenClearsIt()
		{
			var play = Trigger<TriggerPlayAnimation>();
			play.animator = NewAnimator(Go("Windmill"));
			play.animatorBoolName = "spin";
			play.waitTime = 1f;

			TapLever();
			Assert.True(play.animator.GetBool("spin") && !play.IsTriggerDone());
			EngineHost.StepSeconds(1f);
			Assert.True(!play.animator.GetBool("spin") && play.IsTriggerDone());
		}

		[Fact]
		public void ParticleTriggerPlaysItsParticlesAndIsDoneWhenTheyStop()
		{
			var play = Trigger<TriggerPlayParticles>();
			play.particles = Make<ParticleSystem>("Confetti", play.transform);
			var main = play.particles.main;
			main.loop = main.playOnAwake = false;
			main.duration = 1f;

			TapLever();
			Assert.True(play.particles.isPlaying && !play.IsTriggerDone());
			Assert.True(EngineHost.StepUntil(() => play.IsTriggerDone(), 1.5f));
		}

		[Fact]
		public void RotateEffectSwingsBetweenItsAnglesWhileEnteredAndRestsAtItsMin()
		{
			var flag = Make<RotateTriggerEffect>("Flag");
			flag.RotateMin = new Vector3(0f, -40f, 0f);
			flag.RotateMax = new Vector3(0f, 40f, 0f);
			// With this frequency the test expects the max angle after 0.5 s and the min one
			// second after that.
			flag.frequency = Mathf.PI;
			var hidden = Made<RotateTriggerEffect>("HiddenFlag", Vector3.zero, f => f.disableOnExit = true);
			// DeltaAngle maps a stored 320 degrees to -40, so the asserts can compare signed
			// angles.
			float Yaw() { return Mathf.DeltaAngle(0f, flag.transform.eulerAngles.y); }
			EngineHost.Step();
			// The flag that disables on exit starts outside, so it is inactive after the first
			// frame.
			Assert.False(hidden.gameObject.activeSelf);
			Assert.Equal(-40f, Yaw(), 3);

			flag.OnEnter();
			EngineHost.StepSeconds(0.5f);
			Assert.Equal(40f, Yaw(), 0);
			EngineHost.StepSeconds(1f);
			Assert.Equal(-40f, Yaw(), 0);
			flag.OnExit();
			EngineHost.Step();
			Assert.Equal(-40f, Yaw(), 3);
		}
	}
}
