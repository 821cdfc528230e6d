using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests.ToyJobs
{
	// Small screens and indicators: the pass/fail indicator, the expansion-file downloader's start state and
	// the letter-prompt tester's keys.
	public class ScreenTests : FarmTest
	{
		[Fact]
		public void PassCheck_ShowsOneStateAtATime()
		{
			PassCheck check = null;
			EngineHost.BuildScene(() =>
			{
				check = new GameObject("PassCheck").AddComponent<PassCheck>();
				check.okayState = Scene.Child(check.gameObject, "Okay");
				check.failedState = Scene.Child(check.gameObject, "Failed");
				check.loadingState = Scene.Child(check.gameObject, "Loading");
			});

			check.SetLoading();
			// Exactly one state is on at a time, and IsNone is false while any state is shown.
			Assert.True(check.IsLoading && !check.IsOkay && !check.IsFailed && !check.IsNone);
			check.SetFailed();
			Assert.True(check.IsFailed && !check.IsLoading && !check.IsOkay);
			check.SetOkay();
			Assert.True(check.IsOkay && !check.IsFailed && !check.IsLoading);
			check.SetNone();
			Assert.True(check.IsNone);
			// SetNone hides all three state objects and leaves none of them showing.
			Assert.Equal(new[] { false, false, false }, new[] { check.okayState, check.failedState, check.loadingState }.Select(s => s.activeSelf));
		}

		[Fact]
		public void ExpansionDownloader_HidesItsWindowsAtStart()
		{
			GUIWindow update = null, cellular = null;
			EngineHost.BuildScene(() =>
			{
				var go = new GameObject("ExpansionFilesDownloader");
				var downloader = go.AddComponent<ExpansionFilesDownloader>();
				update = Scene.Child(go, "UpdateWindow").AddComponent<GUIWindow>();
				cellular = Scene.Child(go, "CellularWindow").AddComponent<GUIWindow>();
				Scene.Set(downloader, "updateWindow", update);
				Scene.Set(downloader, "cellularWindow", cellular);
			});
			// The window is still shown right after the build. The downloader hides its windows
			// only once a frame has run.
			Assert.True(update.gameObject.activeSelf);
			EngineHost.Step();

			Assert.False(update.gameObject.activeSelf);
			Assert.False(cellular.gameObject.activeSelf);
		}

		[Fact]
		public void LetterTester_KeypadKeysShowTheTestWords_AClickCompletesALetter_AndZeroRemovesThePrompt()
		{
			BuildFarm(() => new GameObject("LetterTester").AddComponent<LetterTester>());
			EngineHost.Step();

			// Keypad1 shows "CAT", one letter slot per letter.
			EngineHost.PressKey(KeyCode.Keypad1);
			EngineHost.StepSeconds(0.5f);
			Assert.True(Logged("CAT"));
			Assert.True(wordPrompt.gameObject.activeSelf && wordPrompt.displayed);
			Assert.Equal(3, wordPrompt.GetComponentsInChildren<WordPromptLetterController>().Length);

			// Keypad3 replaces the word with "MAT" and keeps three slots.
			EngineHost.PressKey(KeyCode.Keypad3);
			EngineHost.StepSeconds(0.5f);
			Assert.True(Logged("MAT"));
			var slots = wordPrompt.GetComponentsInChildren<WordPromptLetterController>();
			Assert.Equal(3, slots.Length);

			// A click on a slot, where the overlay GUI camera shows it, completes that letter.
			Vector3 click = GUICamera.Find("Overlay").camera.WorldToScreenPoint(slots[1].transform.position);
			EngineHost.Tap(new Vector2(click.x, click.y));
			EngineHost.Step(2);
			// Only the tapped second slot turns full, and the first stays empty.
			Assert.Equal(new[] { WordPromptLetterController.SpriteState.empty, WordPromptLetterController.SpriteState.full }, slots.Take(2).Select(l => l.GetState()));

			// Keypad0 hides the prompt and shows no word at all.
			EngineHost.PressKey(KeyCode.Keypad0);
			EngineHost.StepSeconds(0.5f);
			Assert.False(wordPrompt.gameObject.activeSelf);
			Assert.False(Logged("SAT"));
			Assert.DoesNotContain(EngineHost.Log, l => l.type == LogType.Exception);
		}
	}
}
