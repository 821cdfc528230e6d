using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests.Story
{
	// The word prompt: its slots, the prompting of each missing letter at the letter spawners, and the ways a
	// letter gets completed, up to the end of the word.
	public class WordPromptTests : StoryTest
	{
		sealed class Spawner
		{
			public InteractableActivateCondition activator;
			public IntStoryVariable prompted;
			public ParticleSystem glow;
		}

		// A letter spawner as the scene sets it up: prompted through its first requirement, and its condition
		// lets a Nemie for the letter spawn.
		static Spawner MakeSpawner(Area s, string letter)
		{
			var go = Scene.Child(s.area.gameObject, "Spawner" + letter);
			var spawner = new Spawner { prompted = go.AddComponent<IntStoryVariable>() };
			spawner.glow = Scene.Child(go, "Glow").AddComponent<ParticleSystem>();
			spawner.activator = go.AddComponent<InteractableActivateCondition>();
			var requirement = new IntStoryVariable.Condition { variable = spawner.prompted, compareType = IntStoryVariable.CompareTypes.EqualTo, compareValue = 1 };
			spawner.activator.requirements = new[] { requirement };
			spawner.activator.condition = s.Condition<BoolStoryCondition>(0, "Found" + letter);
			s.area.letterSpawnObjects = s.area.letterSpawnObjects.Concat(new[] { new StoryActionArea.LetterSpawnObject { character = letter, spawner = go } }).ToArray();

			var spawn = s.Action<SpawnNemieStoryAction>(0, "Spawn" + letter);
			spawn.nemieCharacter = letter;
			spawn.nemieReadyDelay = 0f;
			spawn.nemieSpawnSoundDelay = 0f;
			spawn.waitForConditions = new StoryCondition[] { spawner.activator.condition };
			return spawner;
		}

		static Nemie PlaceNemie(Area s, string letter)
		{
			var nemie = s.Actor("Nemie-" + letter).AddComponent<Nemie>();
			nemie.nemieCharacter = letter;
			nemie.spawnTime = 0f;
			nemie.randomMovement = false;
			return nemie;
		}

		WordPromptLetterController[] Slots()
		{
			return wordPrompt.GetComponentsInChildren<WordPromptLetterController>();
		}

		[Fact]
		public void TheWordPromptLaysOutItsSlotsAndPromptsEachMissingLetterAtItsSpawner()
		{
			Spawner b = null, r = null;
			var a = BuildArea(1, s =>
			{
				s.Action<WordPromptStoryAction>(0).wordID = "*BÄR";
				// Spawner letters are set up in either case.
				b = MakeSpawner(s, "B");
				r = MakeSpawner(s, "r");
				PlaceNemie(s, "Ä");
			});
			Enter(a);
			EngineHost.Step(10);

			// The letter art has no Ä: two slots, B and R, centred under the prompt standing at x = 3.
			var slots = Slots();
			Assert.True(wordPrompt.displayed);
			Assert.Equal(new[] { 'B', 'R' }, slots.Select(l => l.GetLetter()));
			Assert.Equal(new[] { 2.25f, 3.75f }, slots.Select(l => l.transform.position.x));

			Assert.True(slots[0].promptEffect.isPlaying);
			Assert.True(slots[0].letterAudioSource.isPlaying);
			Assert.NotNull(Playing(letterArt.letters[1].letterSound, "global"));
			Assert.Equal(new[] { 1, 0 }, new[] { b.prompted.value, r.prompted.value });
			Assert.True(b.glow.isPlaying);

			// A scanned letter disc pokes the spawner of its letter: a Nemie B comes, and the prompt moves on to R.
			Toys.ToyEventManager.SimulateScan(Toys.ToyType.LETTER_B);
			EngineHost.Step();
			Assert.Contains(UnityEngine.Object.FindObjectsOfType<Nemie>(), n => n.nemieCharacter == "B");
			EngineHost.StepSeconds(1.2f);
			Assert.False(slots[0].promptEffect.isPlaying);
			Assert.True(slots[1].promptEffect.isPlaying);
			Assert.Equal(new[] { 0, 1 }, new[] { b.prompted.value, r.prompted.value });
			Assert.True(r.glow.isPlaying);
			Assert.False(b.glow.isPlaying);
			Assert.False(Exceptions(), ExceptionText());
		}

		[Fact]
		public void CaughtNemiesFillTheSlotsAndTheWordPlaysItsEnd()
		{
			IntStoryVariable caughtC = null, after = null;
			AudioClip wordClip = MakeClip("word-cat", 0.5f), narration = MakeClip("narration", 2f);
			var a = BuildArea(2, s =>
			{
				var text = s.Action<DisplayTextStoryAction>(0);
				text.textID = "story_cat";
				text.narrativeVoice = new[] { narration };
				var prompt = s.Action<WordPromptStoryAction>(0);
				prompt.wordID = "*CAT";
				prompt.waitForActions = new StoryAction[] { text };
				prompt.audioSettings = new[] { new WordPromptStoryAction.AudioSettings { clip = wordClip, clipType = WordPromptStoryAction.AudioType.word } };
				foreach (var letter in new[] { "C", "A", "T" })
					PlaceNemie(s, letter);

				caughtC = s.Actor("CaughtC").AddComponent<IntStoryVariable>();
				var nemieC = s.Condition<NemieStoryCondition>(0);
				nemieC.waitForCharacters = "c";
				var count = s.Action<SetVariableStoryAction>(0);
				count.varAssignment.variable = caughtC;
				count.varAssignment.setValue = 1;
				count.waitForConditions = new StoryCondition[] { nemieC };

				after = s.Actor("After").AddComponent<IntStoryVariable>();
				var next = s.Action<SetVariableStoryAction>(1);
				next.varAssignment.variable = after;
				next.varAssignment.setValue = 1;
			});
			Enter(a);
			EngineHost.StepSeconds(1f);
			// Every letter has its Nemie: the continue button offers to finish the word.
			Assert.True(areaControls.continueButton);
			Assert.True(areaControls.pulsateRightArrow);

			// Scanning C catches its Nemie, which flies into the first slot.
			Toys.ToyEventManager.SimulateScan(Toys.ToyType.LETTER_C);
			EngineHost.StepSeconds(1.2f);
			var slots = Slots();
			Assert.Equal(WordPromptLetterController.SpriteState.full, slots[0].state);
			Assert.True(slots[0].completionEffectLetter.isPlaying);
			Assert.Equal(1, caughtC.value);

			// The action disc catches the next one for the player.
			Toys.ToyEventManager.SimulateScan(Toys.ToyType.NFC_Action_Disc);
			EngineHost.StepSeconds(1.2f);
			Assert.Equal(WordPromptLetterController.SpriteState.full, slots[1].state);
			Assert.Equal(WordPromptLetterController.SpriteState.empty, slots[2].state);

			// The continue button catches the rest; then the word's sound plays and the prompt goes.
			areaControls.rightArrow.SimulateClick();
			EngineHost.StepSeconds(1.2f);
			Assert.Equal(WordPromptLetterController.SpriteState.full, slots[2].state);
			Assert.True(slots.All(l => l.completionEffectWord.isPlaying));
			EngineHost.StepSeconds(0.5f);
			Assert.NotNull(Playing(wordClip, "letters"));
			EngineHost.StepSeconds(1f);
			Assert.False(wordPrompt.gameObject.activeSelf);
			Assert.NotNull(Playing(narration, "letters"));
			Assert.Equal(1, after.value);
			Assert.False(Exceptions(), ExceptionText());
		}

		[Fact]
		public void TappingASlotCompletesItWhenThePromptAllowsIt()
		{
			AudioClip done = MakeClip("slot-done", 0.3f);
			var a = BuildArea(1, s =>
			{
				var prompt = s.Action<WordPromptStoryAction>(0);
				prompt.wordID = "*OK";
				prompt.completeOnGuiTouch = true;
				prompt.blockForAudio = false;
			});
			wordPrompt.rendererObject.GetComponent<WordPromptLetterController>().slotCompleteSound = done;
			Enter(a);
			EngineHost.Step(10);
			var slots = Slots();

			slots[1].SendMessage("OnTouch", new TouchEvent(TouchFlag.Tap, Vector3.zero));
			EngineHost.Step();
			Assert.Equal(WordPromptLetterController.SpriteState.full, slots[1].state);
			Assert.Equal(WordPromptLetterController.SpriteState.empty, slots[0].state);
			Assert.NotNull(Playing(done, "global"));
			Assert.True(Logged("[Analytics] Letter event=Touch letter=75"));

			slots[0].SendMessage("OnTouch", new TouchEvent(TouchFlag.Tap, Vector3.zero));
			EngineHost.Step(3);
			Assert.True(a.area.AreaDone);
			Assert.False(Exceptions(), ExceptionText());
		}

		[Fact]
		public void SettingTheProgressOfAWordMovesTheLettersOnce()
		{
			var word = new StoryActionArea.StageWord("CATS");
			Assert.True(word.GuessLetter('c', 0));
			typeof(StoryActionArea.StageWord).GetProperty("Progress").SetValue(word, 2);

			Assert.Equal(2, word.Progress);
			Assert.Equal(new[] { 'C', 'A' }, word.FinishedLetters);
			Assert.Equal(new[] { 'T', 'S' }, word.UnfinishedLetters);
			Assert.False(word.GuessLetter('x', 3));
			Assert.False(word.GuessLetter('s', 9));
			Assert.True(word.GuessLetter('S', 3));
			Assert.Equal(2, word.Progress);
		}
	}
}
