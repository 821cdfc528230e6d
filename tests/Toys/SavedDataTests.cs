using System;
using UnityEngine;
using Xunit;

namespace Tests.ToyJobs
{
	// What one run saves and the game scene's start reads on the next run: game settings (player prefs) and
	// story progression (a storage cell).
	public class SavedDataTests : EngineTest, IDisposable
	{
		void IDisposable.Dispose()
		{
			GameSettings.UseNarrativeVoice = true;
			GameSettings.NarrativeVoiceVolume = 1f;
			Dispose();
		}

		// The game scene's first object: it reloads the settings and, once storage is synchronised, the progression.
		static void GameSceneStart()
		{
			EngineHost.BuildScene(() => new GameObject("GeneralInitialization").AddComponent<GeneralInitialization>().GUILevels = new string[0]);
			EngineHost.Step(3);
		}

		[Fact]
		public void Settings_ChangedInTheDebugPanel_AreReloadedOnTheNextRun()
		{
			EngineHost.BuildScene(() => new GameObject("DebugSettings").AddComponent<DebugSettingsGUI>());
			GameSettings.NarrativeVoiceVolume = 0.25f;
			// A tap on the panel's voice toggle, its first row.
			EngineHost.Tap(new Vector2(10f, Screen.height - 10f));
			EngineHost.Step(2);

			Restart();
			GameSettings.UseNarrativeVoice = true;
			GameSettings.NarrativeVoiceVolume = 1f;
			GameSceneStart();
			Assert.False(GameSettings.UseNarrativeVoice);
			Assert.Equal(0.25f, GameSettings.NarrativeVoiceVolume);
		}

		[Fact]
		public void Progression_SavedToStorage_IsReadBackAfterARestart()
		{
			GameSceneStart();
			// As StoryActionArea records a finished story.
			PlayerProgression.SetStoryCompleted("Farm-Book", "Lost-Cat");
			PlayerProgression.SetStoryCompleted("farm-book", "Big-Race");
			PlayerProgression.SaveProgression();
			Assert.True(EngineHost.StepUntil(() => Storage.IsSynchronized, 1f));

			Restart();
			Assert.Equal("farm-book:[lost-cat,big-race]", Storage.GetCellDataString("player_progress"));
			// Left in memory by the last run but never saved: the load replaces it.
			PlayerProgression.SetStoryCompleted("farm-book", "unsaved");
			GameSceneStart();
			Assert.False(PlayerProgression.HasCompletedStory("farm-book", "unsaved"));
			Assert.True(PlayerProgression.HasCompletedStory("FARM-BOOK", "lost-cat"));
			Assert.True(PlayerProgression.HasCompletedStory("farm-book", "Big-Race"));
			Assert.False(PlayerProgression.HasCompletedStory("farm-book", "sea-trip"));
		}
	}
}
