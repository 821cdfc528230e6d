using System.Linq;
using Toys;
using UnityEngine;
using Xunit;

namespace Tests.ToyJobs
{
	// Choosing the character to play with (FarmMenu → MenuEventReceiver): by its button, by tapping its toy
	// after the intro camera track, or by scanning it; and the idle life of the toys standing in the menu.
	public class CharacterTests : FarmTest
	{
		GameObject tobbins, sofia;
		MenuEventReceiver receiver;
		Button sofiaButton;
		ToySpawnManager spawnManager;

		// A toy standing at the start: tappable, with its idle emotes and sounds.
		static GameObject Toy(string name, Vector3 position)
		{
			var toy = new GameObject(name);
			toy.transform.position = position;
			// The box is 2 high and centred on the toy, so a tap half a unit above its position
			// lands inside it.
			toy.AddComponent<BoxCollider>().size = new Vector3(1f, 2f, 1f);
			var animator = MakeAnimator(toy);
			animator.avatar = AvatarBuilder.BuildGenericAvatar(toy, "");
			// Dancing is the only emote, so the test can wait for that ID.
			toy.AddComponent<ToyRandomAnimation>().emoteSelection = new[] { EmoteIDs.Dancing };
			toy.AddComponent<AudioSource>();
			var sound = toy.AddComponent<ToyRandomSound>();
			sound.clips = new[] { MakeClip(name + "-giggle", 0.5f) };
			// A giggle comes every 1–2 s; the tests wait up to 3 s to hear one.
			sound.minSoundDelay = 1f;
			sound.maxSoundDelay = 2f;
			return toy;
		}

		void Build()
		{
			BuildFarm(() =>
			{
				tobbins = Toy("Tobbins", new Vector3(-2f, 0f, 0f));
				sofia = Toy("Sofia", new Vector3(2f, 0f, 0f));
				var go = new GameObject("MenuEventReceiver");
				receiver = go.AddComponent<MenuEventReceiver>();
				// The toy for each type sits at the same index in the two arrays.
				receiver.toyTypes = new[] { ToyType.Tobbins, ToyType.Sofia };
				receiver.toys = new[] { tobbins, sofia };
				receiver.playerPrefab = PlayerPrefab();
				receiver.startArea = startArea;
				managers.menuEventReceiver = go;

				MakeButton(farmMenu.toySelectButtons, "TobbinsButton", farmMenu.gameObject, "OnSelectToy", "tobbins");
				// The button argument is lower-case, and the analytics log shows the same "sofia".
				sofiaButton = MakeButton(farmMenu.toySelectButtons, "SofiaButton", farmMenu.gameObject, "OnSelectToy", "sofia");
				sofiaButton.analyticEventName = "ToySofia";

				spawnManager = managers.gameObject.AddComponent<ToySpawnManager>();
			});
			EngineHost.Step(2);
		}

		// The intro camera flies its track, then tells the menu to let the player choose.
		void PlayIntro()
		{
			var trackGo = new GameObject("IntroTrack");
			var track = trackGo.AddComponent<Track>();
			track.path = new[] { Scene.Child(trackGo, "A").transform, Scene.Child(trackGo, "B").transform };
			// The track ends where the farm camera stands, at (0, 5, -10).
			track.path[1].position = new Vector3(0f, 5f, -10f);
			var intro = new GameObject("IntroCamera").AddComponent<TrackCamera>();
			intro.track = track;
			intro.duration = 2f;
			// This steps half a second past the 2 s track, so the intro has finished and choosing
			// can begin.
			EngineHost.StepSeconds(2.5f);
		}

		FarmPlayer PlayerOf(GameObject toy)
		{
			// The chosen toy is put under the player, so a toy with no FarmPlayer parent has not
			// been chosen.
			return toy.transform.parent != null ? toy.transform.parent.GetComponent<FarmPlayer>() : null;
		}

		ToyType ActiveCharacter
		{
			get
			{
				var active = playerManager.GetCurrentActiveCharacter();
				return active != null ? active.characterType : ToyType.None;
			}
		}

		[Fact]
		public void PressingACharacterButton_PutsThePlayerOnThatToy()
		{
			Build();
			sofiaButton.SimulateClick();
			EngineHost.Step();

			FarmPlayer player = PlayerOf(sofia);
			Assert.NotNull(player);
			Assert.Equal(sofia.transform.position, player.transform.position);
			Assert.Same(sofia, player.avatar.current);
			Assert.Equal(ToyType.Sofia, ActiveCharacter);
			Assert.Same(startArea, Map.CurrentArea);
			// The chosen toy's idle emotes and sounds stop.
			Assert.False(sofia.GetComponent<ToyRandomAnimation>().enabled);
			Assert.False(sofia.GetComponent<ToyRandomSound>().enabled);
			Assert.True(Logged("[Analytics] Button action=click event=ToySofia"));
			Assert.True(Logged("[Analytics] Character event=Select toyType=sofia"));
			Assert.DoesNotContain(EngineHost.Log, l => l.type == LogType.Exception);
		}

		[Fact]
		public void AfterTheIntro_TappingAToy_ChoosesIt()
		{
			Build();
			PlayIntro();
			Assert.Equal(ToyType.None, ActiveCharacter);

			Vector3 screen = mainCamera.WorldToScreenPoint(tobbins.transform.position + Vector3.up * 0.5f);
			EngineHost.Tap(new Vector2(screen.x, screen.y));
			EngineHost.Step(3);

			Assert.Equal(ToyType.Tobbins, ActiveCharacter);
			Assert.NotNull(PlayerOf(tobbins));
			Assert.Null(PlayerOf(sofia));
			Assert.DoesNotContain(EngineHost.Log, l => l.type == LogType.Exception);
		}

		// Once choosing has begun, a scanned playable character starts play; another toy does not.
		[Fact]
		public void ScanningAPlayableCharacter_StartsPlayWithIt()
		{
			Build();
			PlayIntro();

			// Mary is not among the receiver's toy types, and a letter is not a character. Neither
			// starts play or is queued for spawning.
			ToyEventManager.SimulateScan(ToyType.BamToyMary);
			ToyEventManager.SimulateScan(ToyType.LETTER_A);
			EngineHost.Step(3);
			Assert.Equal(ToyType.None, ActiveCharacter);
			Assert.False(spawnManager.PollScannedToys());

			ToyEventManager.SimulateScan(ToyType.Sofia);
			EngineHost.Step();
			Assert.Equal(ToyType.Sofia, ActiveCharacter);
			Assert.NotNull(PlayerOf(sofia));
		}

		// The toy left behind when another is chosen gets its idle emotes and sounds back.
		[Fact]
		public void ToyLeftBehind_GetsItsIdleLifeBack()
		{
			Build();
			var animator = tobbins.GetComponent<Animator>();
			var audio = tobbins.GetComponent<AudioSource>();
			Assert.True(EngineHost.StepUntil(() => animator.GetBool("EmoteLooping") && animator.GetInteger("EmoteID") == (int)EmoteIDs.Dancing, 5f));
			Assert.True(EngineHost.StepUntil(() => audio.isPlaying, 3f));

			// SendMessage runs at once, so the emote stops without a frame being stepped.
			receiver.SendMessage("StartPlaying", ToyType.Tobbins);
			Assert.False(animator.GetBool("EmoteLooping"));
			EngineHost.StepSeconds(5f);
			Assert.False(animator.GetBool("EmoteLooping"));
			Assert.False(audio.isPlaying);

			receiver.SendMessage("StartPlaying", ToyType.Sofia);
			// The component is re-enabled at once, and the emote and sound start again within
			// their usual times.
			Assert.True(tobbins.GetComponent<ToyRandomAnimation>().enabled);
			Assert.True(EngineHost.StepUntil(() => animator.GetBool("EmoteLooping"), 5f));
			Assert.True(EngineHost.StepUntil(() => audio.isPlaying, 3f));
		}
	}
}
