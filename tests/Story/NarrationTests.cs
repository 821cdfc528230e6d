using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests.Story
{
	// Narration: the story text laid out word by word, coloured in time with the narrator's voice.
	public class NarrationTests : StoryTest
	{
		[Fact]
		public void NarrationShowsColoursAndVoicesItsWordsAndRepeatsOnATap()
		{
			var db = new Localization.LocalizationDatabase();
			// The first line names the language; {0} is the player's name and {1} the parameter
			// set by the colour action.
			db.LoadLocalizationDefinition("en|English\nSTORY_MEET|{0} meets the {1} fox\nCOLOUR_RED|red");
			Localization.SetDB(db);
			// The voice must play at this saved volume of 0.5.
			PlayerPrefs.SetFloat("NarrativeVoiceVolume", 0.5f);
			GameSettings.Reload();
			AudioClip hello = MakeClip("hello", 0.5f), red = MakeClip("red", 0.5f), bye = MakeClip("bye", 0.5f), sofia = MakeClip("sofia", 0.5f);
			var a = BuildArea(2, s =>
			{
				var colour = s.Action<SetOtherParamStoryAction>(0);
				colour.strings = new[] { "COLOUR_RED" };
				colour.indexVariable = Var(s, "Colour");
				var text = s.Action<DisplayTextStoryAction>(0);
				// Waits for the colour action so the {1} parameter is set before the sentence is
				// built.
				text.waitForActions = new StoryAction[] { colour };
				text.textID = "STORY_MEET";
				text.HighlightTimes = new[] { 0.1f, 0.1f, 0.1f, 0.1f, 0.1f };
				// Word 4 is "fox", the keyword, which keeps a red highlight.
				text.keywordIndex = 4;
				text.narrativeVoice = new[] { hello, bye };
				text.timeBetweenClips = new[] { 0f, 0.2f };
				// Not used: the player is Tobbins, not Sofia.
				text.characterSpecificNarrativeVoice = new[] { new DisplayTextStoryAction.CharacterSpecificAudio { toyType = Toys.ToyType.Sofia, audioClip = new[] { sofia }, timeBetweenClips = new float[0] } };
				// The "red" clip is inserted at index 1, between hello and bye.
				text.parameterClips = new[] { new DisplayTextStoryAction.ParameterAudio { paramType = DisplayTextStoryAction.ParameterType.Other, typeString = "RED", insertAtIndex = 1, audioClip = red } };
				s.Action<HideTextStoryAction>(1).waitForConditions = new StoryCondition[] { s.Condition<ContinueStoryCondition>(1) };
			});
			Enter(a);
			EngineHost.Step(3);

			var words = storyText.sentenceParent.GetComponentsInChildren<TextMesh>();
			Assert.True(storyText.sentenceParent.isShown);
			Assert.Equal(new[] { "Tobbins", "meets", "the", "red", "fox" }, words.Select(w => w.text));
			float Left(int i) => words[i].transform.localPosition.x - words[i].GetComponent<Renderer>().bounds.size.x / 2f;
			float Right(int i) => words[i].transform.localPosition.x + words[i].GetComponent<Renderer>().bounds.size.x / 2f;
			// The line is centred: the first word's left edge mirrors the last word's right edge,
			// to 3 decimals.
			Assert.Equal(-Left(0), Right(4), 3);
			var voice = Playing(hello, "narrator");
			Assert.Equal(0.5f, voice.volume);

			// One word after the other takes the colour; the keyword keeps its highlight and sparkles.
			int[] colouredAt = new int[4];
			for (int frame = 1; frame <= 21; frame++)
			{
				EngineHost.Step();
				for (int i = 0; i < 4; i++)
					if (colouredAt[i] == 0 && words[i].color == Color.yellow) colouredAt[i] = frame;
			}
			Assert.True(colouredAt[0] > 0 && colouredAt[0] < colouredAt[1] && colouredAt[1] < colouredAt[2] && colouredAt[2] < colouredAt[3], string.Join(",", colouredAt));
			// After its turn in yellow, a word goes back to white.
			Assert.Equal(Color.white, words[0].color);
			Assert.Equal(Color.red, words[4].color);
			Assert.True(words[4].GetComponent<TextMeshModifier>().highlightParticles.isPlaying);
			Assert.NotNull(Playing(red, "narrator"));
			EngineHost.StepSeconds(0.8f);
			Assert.NotNull(Playing(bye, "narrator"));

			// A tap on a word tells it again.
			EngineHost.StepSeconds(0.6f);
			// Tapping a word replays the narration from its first clip.
			words[1].SendMessage("OnTouch", new TouchEvent(TouchFlag.Tap, Vector3.zero));
			EngineHost.Step(2);
			Assert.NotNull(Playing(hello, "narrator"));

			EngineHost.StepSeconds(2f);
			areaControls.rightArrow.SimulateClick();
			EngineHost.StepSeconds(1f);
			Assert.False(storyText.sentenceParent.isShown);
			Assert.True(a.area.AreaDone);
			Assert.False(Exceptions(), ExceptionText());
		}

		[Fact]
		public void NarrationInsertsTheCharactersClipWhereThePauseListIsShort()
		{
			AudioClip hello = MakeClip("hello", 0.5f), name = MakeClip("name", 0.5f), bye = MakeClip("bye", 0.5f);
			var a = BuildArea(1, s =>
			{
				var text = s.Action<DisplayTextStoryAction>(0);
				// No timeBetweenClips is given, yet the name clip still plays after hello, within
				// 0.8 s.
				text.narrativeVoice = new[] { hello, bye };
				text.parameterClips = new[] { new DisplayTextStoryAction.ParameterAudio { typeString = "Tobbins", insertAtIndex = 1, audioClip = name } };
			});
			Enter(a);
			EngineHost.StepSeconds(0.8f);
			Assert.NotNull(Playing(name, "narrator"));
			Assert.False(Exceptions(), ExceptionText());
		}
	}
}
