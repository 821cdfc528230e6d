using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Tests.Core.GroupScenes;

namespace Tests.Core
{
	// The game scene's start (GeneralInitialization, GlobalFarmManagers, RuntimeSceneManager) and the back key.
	public class GameStartTests : EngineTest
	{
		[Fact]
		public void GameSceneLoadsGuiSettingsStorageProgressionAndTheStartAreaThenIsReady()
		{
			// What an earlier run of the game left: a story done and the narrative voice switched off.
			Storage.Upload("player_progress", "farm:[chapter-one]");
			// Saved progress is synchronized and the prefs are written before the restart, so the
			// game scene starts from stored data.
			Storage.Synchronize();
			EngineHost.Step();
			Assert.True(Storage.IsSynchronized);
			PlayerPrefs.SetInt("NarrativeVoice", 0);
			Restart();

			try
			{
				EngineHost.RegisterScene("GUI", 2, () => new GameObject("FarmGUI"));
				Register("Start", 3, root =>
				{
					Child(root, "StartArea", new Vector3(0f, 0f, 5f)).AddComponent<StartActionArea>();
					return new ReferenceManager.Link[0];
				});
				GlobalFarmManagers managers = null;
				EngineHost.BuildScene(() =>
				{
					MainCamera(Vector3.zero);
					var init = new GameObject("GeneralInitialization").AddComponent<GeneralInitialization>();
					init.GUILevels = new[] { "GUI" };
					init.GroundMask = 1 << 8;
					var sceneManager = new GameObject("SceneManager").AddComponent<RuntimeSceneManager>();
					// Inspector.Set writes a serialized field that has no public setter.
					Inspector.Set(sceneManager, "sceneData", new[] { Data("root", 0, Vector3.zero), Data("Start", 300, new Vector3(0f, 0f, 5f)) });
					managers = new GameObject("GlobalFarmManagers").AddComponent<GlobalFarmManagers>();
					Inspector.Set(managers, "startRequiredGroups", new List<string> { "Start" });
					// The game scene is the root group: its link to the start area was cut by the split.
					var root = new GameObject("Root");
					// The link is resolved only once the Start group is loaded. It gives the
					// managers their start area.
					AddSceneGroup(root, "root", Link(managers, "startActionArea", "Start", "StartArea"));
				});
				// Not ready until the GUI scene and the required Start group have loaded.
				Assert.False(GlobalFarmManagers.IsGameReady);

				Assert.True(EngineHost.StepUntil(() => GlobalFarmManagers.IsGameReady, 5f));
				Assert.Same(managers, GlobalFarmManagers.instance);
				Assert.Same(Object.FindObjectOfType<RuntimeSceneManager>(), managers.sceneManager);
				Assert.True(SceneManager.GetSceneByName("GUI").isLoaded);
				Assert.NotNull(GameObject.Find("FarmGUI"));
				Assert.NotNull(GameObject.Find("GeneralInitialization"));
				Assert.NotNull(SceneGroup.FindGroup("Start"));
				Assert.Equal(1 << 8, GameSettings.GroundMask.value);
				Assert.False(GameSettings.UseNarrativeVoice);
				Assert.NotNull(GameObject.Find("StorageHelper"));
				Assert.True(Storage.IsSynchronized);
				// The saved entry is lowercase, and the check passes capitalized names.
				Assert.True(PlayerProgression.HasCompletedStory("Farm", "Chapter-One"));
				// Ready comes half a second after the start area is there.
				Assert.True(Time.time >= 0.5f);
				Assert.DoesNotContain(EngineHost.Log, l => l.type == LogType.Exception);
			}
			finally
			{
				// GameSettings is static, so the changed values are reset for the other tests.
				GameSettings.UseNarrativeVoice = true;
				GameSettings.GroundMask = -1;
			}
		}

		[Fact]
		public void GameWithoutSceneManagerIsReadyAtOnce()
		{
			EngineHost.BuildScene(() => new GameObject("GlobalFarmManagers").AddComponent<GlobalFarmManagers>());
			EngineHost.Step();
			// With no scene manager, one frame is enough to become ready.
			Assert.True(GlobalFarmManagers.IsGameReady);
		}

		static GUIWindow Window(string name, bool backCloses)
		{
			var go = new GameObject(name);
			// Windows start inactive and have no event receivers, so opening and closing them
			// touches nothing else.
			go.SetActive(false);
			GUIWindow window = go.AddComponent<GUIWindow>();
			window.eventReceivers = new GameObject[0];
			Inspector.Set(window, "backCloseWindow", backCloses);
			return window;
		}

		[Fact]
		public void BackKeyClosesTheTopWindowOrElseAsksToQuit()
		{
			ExitDialogue exit = null;
			GUIWindow options = null, parentLock = null;
			EngineHost.BuildScene(() =>
			{
				exit = new GameObject("ExitDialogue").AddComponent<ExitDialogue>();
				exit.window = Window("ExitWindow", true);
				options = Window("ParentOptions", true);
				parentLock = Window("ParentLock", false);
				var init = new GameObject("GeneralInitialization").AddComponent<GeneralInitialization>();
				init.GUILevels = new string[0];
				Inspector.Set(init, "exitMenu", exit);
			});
			EngineHost.Step();

			options.SetOpen(true, false);
			EngineHost.PressKey(KeyCode.Escape);
			// Two frames let the key be read and the window close.
			EngineHost.Step(2);
			Assert.False(options.isOpen);
			Assert.False(exit.IsOpen);

			// A window that the back key must not close (the parent lock) stays, and no quit question comes.
			parentLock.SetOpen(true, false);
			EngineHost.PressKey(KeyCode.Escape);
			EngineHost.Step(2);
			Assert.True(parentLock.isOpen);
			Assert.False(exit.IsOpen);
			parentLock.SetOpen(false, false);

			EngineHost.PressKey(KeyCode.Escape);
			EngineHost.Step(2);
			Assert.True(exit.IsOpen);
			// The back key only asks. The game is not quitting while the question is open.
			Assert.False(Application.isQuitting);
		}
	}
}
