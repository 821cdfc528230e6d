using System.Reflection;
using UnityEngine;
using Xunit;

namespace Tests.Core
{
	// One-shot sounds, sound groups (volume, fades, ducking), sound collections and the background music.
	public class SoundTests : EngineTest
	{
		public SoundTests()
		{
			SoundGroup.ExclusiveIdleTime = 0.2f;
			SoundGroup.ExclusiveOtherFadeTime = 0f;
			SoundGroup.ExclusiveOtherResetTime = 0f;
		}

		static AudioClip Clip(string name, float seconds)
		{
			return AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
		}

		static AudioSource OneShot(string clipName)
		{
			GameObject go = GameObject.Find("TemporaryAudioSource(" + clipName + ")");
			return go != null ? go.GetComponent<AudioSource>() : null;
		}

		// A looping source of the scene that belongs to a group, as the music or ambience objects do (built in a scene).
		static AudioSource GroupMember(string name, string group)
		{
			var go = new GameObject(name);
			AudioSource source = go.AddComponent<AudioSource>();
			source.clip = Clip(name, 10f);
			source.loop = true;
			go.AddComponent<SoundGroup>().groupName = group;
			return source;
		}

		[Fact]
		public void TwoDSoundPlaysOnceAtItsVolumeTimesItsGroupVolume()
		{
			EngineHost.BuildScene(() => { });
			// Resources/Settings/SoundGroups puts the music group at 0.6.
			GlobalCustomSound.Play2DClip(Clip("click", 0.5f));
			GlobalCustomSound.Play2DClip(Clip("jingle", 1f), Vector3.zero, 0.5f, "music");

			AudioSource jingle = OneShot("jingle");
			Assert.True(jingle.isPlaying);
			Assert.Equal(0.3f, jingle.volume, 4);
			Assert.Equal(0f, jingle.spatialBlend);
			Assert.Equal(1f, OneShot("click").volume, 4);

			SoundGroup.SetGroupVolume("music", 1f);
			Assert.Equal(0.5f, jingle.volume, 4);

			EngineHost.StepSeconds(0.6f);
			Assert.Null(OneShot("click"));
			Assert.NotNull(OneShot("jingle"));
			EngineHost.StepSeconds(0.5f);
			Assert.Null(OneShot("jingle"));
		}

		[Fact]
		public void GroupFadeMovesItsSourcesToTheNewVolumeOverTime()
		{
			AudioSource music = null;
			EngineHost.BuildScene(() =>
			{
				new GameObject("Managers").AddComponent<GlobalFarmManagers>();
				music = GroupMember("Music", "music");
			});
			music.Play();
			Assert.Equal(0.6f, music.volume, 4);

			// The party island fades the music down as PartyActionArea does.
			SoundGroup.InterpolateSetGroupVolume("music", 0.2f, 1f);
			EngineHost.StepSeconds(0.5f);
			Assert.InRange(music.volume, 0.35f, 0.45f);
			EngineHost.StepSeconds(0.6f);
			Assert.Equal(0.2f, music.volume, 4);
			Assert.Equal(0.2f, SoundGroup.GetGroupVolume("music"), 4);
			Assert.True(music.isPlaying);
		}

		/// <summary>Loads the groups with a 0.5 s exclusive idle time and 0.25 ducking, and builds the music member.</summary>
		static AudioSource DuckingMusic(string groups)
		{
			SoundGroup.Reload(groups + "\nexclusiveIdleTime:0.5\nexclusiveOtherVolume:0.25");
			typeof(SoundGroup).GetField("hasLoadedSettings", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
			AudioSource music = null;
			EngineHost.BuildScene(() =>
			{
				new GameObject("Jobs").AddComponent<TimedJobs>();
				music = GroupMember("Music", "music");
			});
			return music;
		}

		[Fact]
		public void ExclusiveSoundDucksTheOtherGroupsUntilTheIdleTimeAfterItEnds()
		{
			AudioSource music = DuckingMusic("global:1.0:0\nmusic:0.6:0\nnarrator:1.0:10");
			music.Play();

			GlobalCustomSound.Play2DClip(Clip("narration", 1f), Vector3.zero, 1f, "narrator");
			Assert.Equal(1f, OneShot("narration").volume, 4);
			Assert.Equal(0.15f, music.volume, 4);
			// A sound effect started under the narration is ducked with its group...
			GlobalCustomSound.Play2DClip(Clip("splash", 3f), Vector3.zero, 0.8f, "global");
			AudioSource splash = OneShot("splash");
			Assert.Equal(0.2f, splash.volume, 4);

			EngineHost.StepSeconds(1.1f);
			Assert.Null(OneShot("narration"));
			Assert.Equal(0.15f, music.volume, 4);

			// ...and comes back with it once the narration has been over for the idle time.
			EngineHost.StepSeconds(0.5f);
			Assert.Equal(0.6f, music.volume, 4);
			Assert.Equal(0.8f, splash.volume, 4);
			Assert.Equal(0.6f, SoundGroup.GetGroupVolume("music"), 4);
		}

		[Fact]
		public void NewNarrationBeforeTheIdleTimeKeepsTheOthersDucked()
		{
			AudioSource music = DuckingMusic("music:0.6:0\nnarrator:1.0:10");

			GlobalCustomSound.Play2DClip(Clip("line1", 0.5f), Vector3.zero, 1f, "narrator");
			EngineHost.StepSeconds(0.7f);
			GlobalCustomSound.Play2DClip(Clip("line2", 1f), Vector3.zero, 1f, "narrator");
			EngineHost.StepSeconds(0.5f);
			Assert.Equal(0.15f, music.volume, 4);

			EngineHost.StepSeconds(1.1f);
			Assert.Equal(0.6f, music.volume, 4);
		}

		[Fact]
		public void ALowerExclusiveSoundThatTookOverUnducksTheOthersOnceItEnds()
		{
			AudioSource music = DuckingMusic("music:0.6:0\neffects:1.0:5\nnarrator:1.0:10");

			GlobalCustomSound.Play2DClip(Clip("line", 0.5f), Vector3.zero, 1f, "narrator");
			GlobalCustomSound.Play2DClip(Clip("splash", 1f), Vector3.zero, 1f, "effects");
			EngineHost.StepSeconds(1.1f);
			Assert.Null(OneShot("splash"));
			EngineHost.StepSeconds(0.6f);
			Assert.Equal(0.6f, music.volume, 4);
		}

		[Fact]
		public void SoundCollectionPlaysItsClipsByNameLoadedAtOnceOrOnFirstPlay()
		{
			EngineHost.RegisterResource("Sounds/Letters/a", Clip("a", 0.7f));
			EngineHost.RegisterResource("Sounds/Letters/b", Clip("b", 0.4f));
			EngineHost.RegisterResource("Sounds/Animals/moo", Clip("moo", 1.5f));
			EngineHost.BuildScene(() =>
			{
				SoundCollection letters = new GameObject("Letters").AddComponent<SoundCollection>();
				letters.collectionName = "letters";
				letters.audioClipPath = "Sounds/Letters/";
				letters.audioClipNames = new[] { "a", "b", "c" };
				letters.loadOnEnable = true;
				SoundCollection animals = new GameObject("Animals").AddComponent<SoundCollection>();
				animals.collectionName = "animals";
				animals.audioClipPath = "Sounds/Animals/";
				animals.audioClipNames = new[] { "moo" };
				animals.loadOnEnable = true;
				animals.loadOnPlay = true;
			});
			Assert.True(Logged("Failed to load a sound for collection: Sounds/Letters/c"));

			Assert.Equal(0.7f, SoundCollection.PlayCollectionAudio("letters", "a"), 4);
			Assert.True(OneShot("a").isPlaying);
			Assert.Equal(1.5f, SoundCollection.PlayCollectionAudio("animals", "moo"), 4);
			Assert.True(OneShot("moo").isPlaying);

			Assert.Equal(0f, SoundCollection.PlayCollectionAudio("letters", "z"));
			Assert.True(Logged("[letters] Unable to find clip with name: z"));
			Assert.Equal(0f, SoundCollection.PlayCollectionAudio("birds", "tweet"));
			Assert.True(Logged("Unable to find sound collection with name: birds"));
		}

		[Fact]
		public void BackgroundMusicSwitchesToTheClipOfTheGivenId()
		{
			AudioClip original = Clip("Original", 30f), party = Clip("Party", 30f);
			BackgroundMusic backgroundMusic = null;
			EngineHost.BuildScene(() =>
			{
				backgroundMusic = new GameObject("BackgroundMusic").AddComponent<BackgroundMusic>();
				backgroundMusic.backgroundMusicSource = backgroundMusic.gameObject.AddComponent<AudioSource>();
				backgroundMusic.backgroundMusicSource.clip = original;
				backgroundMusic.backgroundMusicSource.loop = true;
				backgroundMusic.music = new[]
				{
					new BackgroundMusic.Music { ID = "Original", clip = original },
					new BackgroundMusic.Music { ID = "Party", clip = party },
				};
			});
			AudioSource source = backgroundMusic.backgroundMusicSource;
			Assert.True(source.isPlaying);

			backgroundMusic.SetMusic("Party");
			Assert.Same(party, source.clip);
			Assert.True(source.isPlaying);
			backgroundMusic.SetMusic("Disco");
			Assert.Same(party, source.clip);
			backgroundMusic.SetMusic("Original");
			Assert.Same(original, source.clip);
			Assert.True(source.isPlaying);
		}
	}
}
