using UnityEngine;
using Xunit;

namespace Tests.Story
{
	// Sounds, sound queues and group volumes; screen fades, camera targets and the counting number.
	public class SoundTests : StoryTest
	{
		/// <summary>
		/// Player is Tobbins (see StartFarm), so the Tobbins clip replaces the plain hum. Timings:
		/// first 0.5 s plus 0.2 s extra makes second start at 0.7 s, and the 1 s loop ends before
		/// 1.1 s.
		/// </summary>
		[Fact]
		public void SoundsLoopQueueAndSetTheGroupVolumeForTheStory()
		{
			AudioClip hum = MakeClip("hum", 0.4f), tobbinsHum = MakeClip("tobbins-hum", 0.4f), first = MakeClip("first", 0.5f), second = MakeClip("second", 0.5f);
			AudioClip[] bells = { MakeClip("bell0", 1f), MakeClip("bell1", 1f) };
			AudioSource hummer = null;
			PlaySoundStoryAction loop = null;
			var next = BuildArea(1, s => { }, "next");
			var a = BuildArea(2, s =>
			{
				loop = s.Action<PlaySoundStoryAction>(0);
				hummer = loop.gameObject.AddComponent<AudioSource>();
				loop.audioClips = new[] { hum };
				loop.characterSpecificAudio = new[] { new PlaySoundStoryAction.CharacterSpecificAudio { toyType = Toys.ToyType.Tobbins, audioClips = new[] { tobbinsHum } } };
				// waitForLoop keeps stage 0 open until loopingTime has run out, so the stage only
				// moves to 1 after that 1 s.
				loop.looping = loop.waitForLoop = true;
				loop.loopingTime = 1f;
				var queue = s.Action<PlaySoundQueueStoryAction>(0);
				queue.audioQueue = new[] { new PlaySoundQueueStoryAction.QueuedAudio { audioClip = first, additionalTime = 0.2f }, new PlaySoundQueueStoryAction.QueuedAudio { audioClip = second } };
				var bell = s.Action<SoundIndexStoryAction>(0);
				bell.clips = bells;
				bell.indexVariable = Var(s, "Bell");
				// Index 1 picks bells[1], the clip looked up below.
				bell.indexVariable.value = 1;
				// The group volume: set by the first stage, and a second one in a stage never reached.
				var quiet = s.Action<SoundGroupVolumeStoryAction>(0);
				quiet.newVolume = 0.3f;
				quiet.interpolateVolume = false;
				var louder = s.Action<SoundGroupVolumeStoryAction>(1);
				louder.newVolume = 0.8f;
				// Nothing in the test triggers this condition, so the 0.8 volume must never show
				// up.
				louder.waitForConditions = new StoryCondition[] { s.Condition<ContinueStoryCondition>(1) };
			});
			a.area.NextArea = next.area;
			Enter(a);
			EngineHost.Step(2);

			Assert.Same(tobbinsHum, hummer.clip);
			Assert.True(hummer.isPlaying && hummer.loop);
			Assert.NotNull(Playing(first, "global"));
			Assert.Equal(0.3f, SoundGroup.GetGroupVolume("global"));
			// The bell plays in the "global" group, so its source takes the group's 0.3 volume
			// (compared to 3 decimals).
			Assert.Equal(0.3f, Playing(bells[1], "global").volume, 3);
			Assert.Equal(0, a.area.CurrentStageIndex);

			// 0.7 s is the 0.5 s clip plus its 0.2 s additionalTime, when the queue moves on to
			// second.
			EngineHost.StepSeconds(0.7f);
			Assert.NotNull(Playing(second, "global"));
			// At 1.1 s in, past the 1 s loopingTime, so the hum has stopped and stage 1 has begun.
			EngineHost.StepSeconds(0.4f);
			Assert.False(hummer.isPlaying);
			Assert.Equal(1, a.area.CurrentStageIndex);

			// Leaving gives the group its volume back, and the volume action that never ran leaves it alone.
			a.area.EnterNextArea();
			EngineHost.StepUntil(() => Map.CurrentArea == next.area, 3f);
			// 1 is the group volume before the area changed it, not the 0.8 of the stage that
			// never ran.
			Assert.Equal(1f, SoundGroup.GetGroupVolume("global"));
			Assert.False(Exceptions(), ExceptionText());
		}

		[Fact]
		public void FadesCameraTargetsAndTheCountingNumberFollowTheStory()
		{
			IntStoryVariable after = null;
			var a = BuildArea(2, s =>
			{
				var blink = s.Action<FadeScreenStoryAction>(0);
				// With waitForFade off, blink finishes at once, so dark's 1.5 s delay counts from
				// entry. The blink runs 0.5 + 0.2 + 0.5 = 1.2 s and is over before dark starts.
				blink.waitForFade = false;
				blink.fadeOutTime = 0.5f;
				blink.fadedTime = 0.2f;
				blink.fadeInTime = 0.5f;
				s.Action<SetCameraTargetStoryAction>(0).playerIsTarget = true;
				var count = s.Action<CountingHudStoryAction>(0);
				count.numberVariable = Var(s, "Count");
				// Value 2 shows numberSprites[2] (four sprites, indices 0 to 3).
				count.numberVariable.value = 2;

				var dark = s.Action<FadeScreenStoryAction>(1);
				dark.fadeType = FadeScreenStoryAction.FadeTypes.FadeOut;
				dark.waitForActions = new StoryAction[] { blink };
				dark.actionDelay = 1.5f;
				after = Var(s, "After");
				// "After" becomes 1 only once dark, which waits for its fade, is done.
				SetVar(s, 1, after, IntStoryVariable.AssignTypes.Set, 1).waitForActions = new StoryAction[] { dark };
			});
			Enter(a);
			EngineHost.Step(3);

			// The first fade does not hold the story: stage 1 runs while the screen goes dark and comes back.
			Assert.Equal(1, a.area.CurrentStageIndex);
			Assert.True(ScreenFade.IsFadingOut);
			Assert.Same(player.transform, farmCamera.Targets[0].target);
			Assert.Same(countingNumber.numberSprites[2], countingNumber.GetComponent<SpriteRenderer>().sprite);
			float Alpha() => countingNumber.GetComponent<SpriteRenderer>().material.GetColor("_Color").a;
			// 0.7 s is fadeOutTime 0.5 plus fadedTime 0.2, when the fade in starts.
			EngineHost.StepSeconds(0.7f);
			Assert.True(ScreenFade.IsFadingIn);
			Assert.InRange(Alpha(), 0.5f, 1f);
			// At 1.2 s the blink is over, and dark's delay (1.5 s) has not ended yet.
			EngineHost.StepSeconds(0.5f);
			Assert.False(ScreenFade.IsBusy || ScreenFade.IsFaded);

			// The second one holds the story until the screen is dark.
			EngineHost.StepSeconds(0.6f);
			Assert.InRange(Alpha(), 0f, 0.3f);
			Assert.True(ScreenFade.IsFadingOut);
			Assert.Equal(0, after.value);
			EngineHost.StepSeconds(1.1f);
			Assert.True(ScreenFade.IsFaded);
			Assert.Equal(1, after.value);
			Assert.False(Exceptions(), ExceptionText());
		}
	}
}
