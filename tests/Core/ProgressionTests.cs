using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Tests.Core
{
	// Story progression and unlockable rewards kept in Storage across runs of the game.
	public class ProgressionTests : EngineTest
	{
		[Fact]
		public void CompletedStoriesAreSavedToStorageAndReadBackAfterARestart()
		{
			PlayerProgression.LoadProgression();
			PlayerProgression.SetStoryCompleted("Farm", "Chapter-One");
			PlayerProgression.SetStoryCompleted("Farm", "chapter-one");
			PlayerProgression.SetStoryCompleted("Beach", "Crab");
			PlayerProgression.SaveProgression();
			// The save queues a synchronisation; the storage helper finishes it on a later frame.
			EngineHost.BuildScene(() => CalmStore.StorageHelper.CreateHelper());
			Assert.True(EngineHost.StepUntil(() => Storage.IsSynchronized, 1f));

			Restart();
			PlayerProgression.LoadProgression();

			Assert.True(PlayerProgression.HasCompletedStory("farm", "CHAPTER-ONE"));
			Assert.True(PlayerProgression.HasCompletedStory("Beach", "crab"));
			Assert.False(PlayerProgression.HasCompletedStory("Beach", "chapter-one"));
			Assert.Equal("farm:[chapter-one]\nbeach:[crab]", Storage.GetCellDataString("player_progress"));
			// An introduction story and a character party always count as done, even in a book never played.
			Assert.True(PlayerProgression.HasCompletedStory("Jungle", "jungle-start"));
			Assert.True(PlayerProgression.HasCompletedStory("Jungle", "lion_party"));
			Assert.False(PlayerProgression.HasCompletedStory("Jungle", "lion"));
		}

		static Unlockables BuildUnlockables()
		{
			Unlockables unlockables = null;
			EngineHost.BuildScene(() =>
			{
				CalmStore.StorageHelper.CreateHelper();
				unlockables = new GameObject("Unlockables").AddComponent<Unlockables>();
				unlockables.unlockableItems = new List<Unlockables.Unlockable>
				{
					new Unlockables.Unlockable { nameID = "Hat", maxCount = 3 },
					new Unlockables.Unlockable { nameID = "Scarf", alwaysCount = 1, maxCount = 2 },
					new Unlockables.Unlockable { nameID = "Boots", maxCount = 1 },
				};
			});
			EngineHost.Step();
			return unlockables;
		}

		[Fact]
		public void UnlockCountsAreSavedToStorageAndLoadedByTheNextRun()
		{
			Unlockables unlockables = BuildUnlockables();
			Assert.False(unlockables.IsItemUnlocked("Hat"));
			Assert.True(unlockables.IsItemUnlocked("Scarf"));

			unlockables.UnlockItem("Hat", 5);
			unlockables.UnlockItem("Scarf");
			unlockables.UnlockItem("Scarf");
			unlockables.UnlockItem("Unknown");
			Assert.Equal(3, unlockables.GetItemUnlockedCount("Hat"));
			Assert.Equal(2, unlockables.GetItemUnlockedCount("Scarf"));
			unlockables.SaveUnlockData();
			Assert.True(EngineHost.StepUntil(() => Storage.IsSynchronized, 1f));

			Restart();
			unlockables = BuildUnlockables();

			Assert.Equal(3, unlockables.GetItemUnlockedCount("Hat"));
			Assert.True(unlockables.GetUnlockableItem("Hat").isFullUnlocked);
			Assert.Equal(2, unlockables.GetItemUnlockedCount("Scarf"));
			Assert.Equal(1, unlockables.GetUnlockableItem("Scarf").unlockedCount);
			Assert.False(unlockables.IsItemUnlocked("Boots"));
			Assert.Equal(new[] { "Hat", "Scarf" }, System.Array.ConvertAll(unlockables.GetUnlockedItems(), u => u.nameID));
		}
	}
}
