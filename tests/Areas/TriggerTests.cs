using UnityEngine;
using Xunit;
using static Tests.Areas.Parts;

namespace Tests.Areas
{
	// The triggers a tapped trigger object fires, and the volume trigger effect.
	public class TriggerTests : AreaTest
	{
		readonly Farm farm;
		readonly InteractableTrigger lever;

		public TriggerTests()
		{
			farm = Farm.Build();
			var go = Go("Lever", null, new Vector3(0f, 5f, 0f));
			go.SetActive(false);
			lever = go.AddComponent<InteractableTrigger>();
			lever.interactionRenderers = new Renderer[0];
			lever.collectTriggersInRuntime = true;
			Solid(lever, 2f);
		}

		T Trigger<T>(string name) where T : BaseTrigger
		{
			return Make<T>(name, lever.transform, lever.transform.position);
		}

		void Ready()
		{
			lever.gameObject.SetActive(true);
			EngineHost.Step();
		}

		[Fact]
		public void DespawnTriggerRemovesTheStorySpawnedObject()
		{
			var despawn = Trigger<TriggerDespawnObject>("Despawn");
			despawn.spawnID = "crate";
			var crate = Go("Crate");
			StoryActionArea.ObjectSpawned("crate", crate);
			Ready();

			farm.Tap(lever);
			Assert.True(crate == null);
			Assert.False(StoryActionArea.IsObjectSpawned("crate"));
		}

		[Fact]
		public void FollowTrackTriggerSendsItsFollowerDownTheTrackAndIsDoneAtTheEnd()
		{
			var follow = Trigger<TriggerFollowTrack>("Follow");
			var track = Make<Track>("Slide");
			track.path = new[] { Go("A", track.transform, new Vector3(10f, 0f, 0f)).transform, Go("B", track.transform, new Vector3(14f, 0f, 0f)).transform };
			follow.trackFollower = Make<TrackFollower>("Cart", null, new Vector3(10f, 0f, 0f));
			follow.trackFollower.track = track;
			follow.trackFollower.speed = 2f;
			follow.trackFollower.enabled = false;
			Ready();
			EngineHost.Step(5);
			Assert.Equal(new Vector3(10f, 0f, 0f), follow.trackFollower.transform.position);

			farm.Tap(lever);
			Assert.True(follow.trackFollower.enabled);
			Assert.False(follow.IsTriggerDone());
			Assert.True(EngineHost.StepUntil(() => follow.IsTriggerDone(), 10f));
			Assert.True((follow.trackFollower.transform.position - new Vector3(14f, 0f, 0f)).magnitude < 0.01f);
		}

		[Fact]
		public void BlendTriggerChangesTheBlendWithinItsRangeAndSoundsSuccessOrFailure()
		{
			var blend = Trigger<TriggerModifyBlend>("Blend");
			var pig = Make<MeshRenderer>("Pig", null, new Vector3(20f, 0f, 0f));
			pig.sharedMaterial = Mat("pig");
			pig.sharedMaterial.SetFloat("_BlendValue", 0.6f);
			blend.blendObject = pig.gameObject;
			blend.blendOperator = TriggerModifyBlend.BlendOp.Add;
			blend.blendValue = 0.3f;
			blend.requireMaxValue = 0.8f;
			blend.successClip = Clip("scrub");
			blend.failureClip = Clip("nope");
			Ready();

			farm.Tap(lever);
			Assert.Equal(0.9f, pig.material.GetFloat("_BlendValue"), 3);
			Assert.True(Heard(blend.successClip));

			farm.Tap(lever);
			Assert.Equal(0.9f, pig.material.GetFloat("_BlendValue"), 3);
			Assert.True(Heard(blend.failureClip));

			blend.blendOperator = TriggerModifyBlend.BlendOp.Subtract;
			blend.requireMaxValue = 1f;
			blend.blendValue = 2f;
			farm.Tap(lever);
			Assert.Equal(0f, pig.material.GetFloat("_BlendValue"));
		}

		[Fact]
		public void SpikeTriggerPushesItsSpikesOutHoldsThemAndPullsThemBackIn()
		{
			var spikes = Trigger<TriggerMoveSpike>("Spikes");
			var bed = Go("SpikeBed", null, new Vector3(0f, 0f, 30f));
			bed.transform.rotation = Quaternion.Euler(0f, 0f, 90f);
			var spike = Go("Spike", bed.transform, new Vector3(0f, 0f, 30f));
			spike.transform.localRotation = Quaternion.identity;
			spikes.moveTransforms = new[] { spike.transform };
			spikes.moveLength = 2f;
			spikes.moveTime = 0.5f;
			spikes.stayOutTime = 1f;
			spikes.moveOutCurve = spikes.moveInCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
			Ready();

			farm.Tap(lever);
			EngineHost.StepSeconds(0.6f);
			// Out along the spike's own up, which the bed turns to the world's left.
			Assert.True((spike.transform.position - new Vector3(-2f, 0f, 30f)).magnitude < 0.01f);
			Assert.False(spikes.IsTriggerDone());
			EngineHost.StepSeconds(0.8f);
			Assert.True((spike.transform.position - new Vector3(-2f, 0f, 30f)).magnitude < 0.01f);
			Assert.True(EngineHost.StepUntil(() => spikes.IsTriggerDone(), 2f));
			Assert.Equal(new Vector3(0f, 0f, 30f), spike.transform.position);
		}

		[Fact]
		public void AnimationTriggerSetsItsBoolForItsWaitTimeThenClearsIt()
		{
			var play = Trigger<TriggerPlayAnimation>("Play");
			play.animator = NewAnimator(Go("Windmill"));
			play.animatorBoolName = "spin";
			play.waitTime = 1f;
			Ready();

			farm.Tap(lever);
			Assert.True(play.animator.GetBool("spin"));
			Assert.False(play.IsTriggerDone());
			EngineHost.StepSeconds(1f);
			Assert.False(play.animator.GetBool("spin"));
			Assert.True(play.IsTriggerDone());
		}

		[Fact]
		public void ParticleTriggerPlaysItsParticlesAndIsDoneWhenTheyStop()
		{
			var play = Trigger<TriggerPlayParticles>("Confetti");
			play.particles = Make<ParticleSystem>("ConfettiFx", play.transform);
			Ready();
			var main = play.particles.main;
			main.loop = false;
			main.duration = 1f;
			play.particles.Stop();

			farm.Tap(lever);
			Assert.True(play.particles.isPlaying);
			Assert.False(play.IsTriggerDone());
			Assert.True(EngineHost.StepUntil(() => play.IsTriggerDone(), 1.5f));
		}

		[Fact]
		public void RotateEffectSwingsBetweenItsAnglesWhileEnteredAndRestsAtTheMiddle()
		{
			var flag = Make<RotateTriggerEffect>("Flag");
			flag.RotateMin = new Vector3(0f, -40f, 0f);
			flag.RotateMax = new Vector3(0f, 40f, 0f);
			flag.frequency = Mathf.PI;
			var hidden = Make<RotateTriggerEffect>("HiddenFlag");
			hidden.disableOnExit = true;
			EngineHost.Step();
			Assert.False(hidden.gameObject.activeSelf);
			Assert.Equal(0f, Mathf.DeltaAngle(0f, flag.transform.eulerAngles.y), 3);

			flag.OnEnter();
			EngineHost.StepSeconds(0.5f);
			Assert.Equal(40f, Mathf.DeltaAngle(0f, flag.transform.eulerAngles.y), 0);
			EngineHost.StepSeconds(1f);
			Assert.Equal(-40f, Mathf.DeltaAngle(0f, flag.transform.eulerAngles.y), 0);

			flag.OnExit();
			EngineHost.Step();
			Assert.Equal(0f, Mathf.DeltaAngle(0f, flag.transform.eulerAngles.y), 3);
		}
	}
}
