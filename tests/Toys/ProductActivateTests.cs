using System;
using System.IO;
using System.Linq;
using Toys;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.ToyJobs
{
	// Desktop product activation by scanning letter disc A (ProductActivate, scene 0 of the desktop build).
	// The licence folder is the code's own: %ProgramData% (or %CommonAppData%) expanded from the environment,
	// which each test points into its own data folder, so the licence the code writes lands there and is
	// deleted with it. No test writes a licence itself.
	public class ProductActivateTests : EngineTest, IDisposable
	{
		readonly RuntimePlatform platform = Application.platform;
		readonly string programData = Environment.GetEnvironmentVariable("ProgramData");
		readonly string commonAppData = Environment.GetEnvironmentVariable("CommonAppData");

		GameObject scanPage, successPage;
		AudioClip successClip;

		void IDisposable.Dispose()
		{
			Application.platform = platform;
			Environment.SetEnvironmentVariable("ProgramData", programData);
			Environment.SetEnvironmentVariable("CommonAppData", commonAppData);
			Dispose();
		}

		// The machine folders the code expands: ProgramData present or missing, CommonAppData present.
		string MachineFolders(bool programDataExists)
		{
			string program = Path.Combine(DataPath, "ProgramData");
			string common = Path.Combine(DataPath, "CommonAppData");
			if (programDataExists) Directory.CreateDirectory(program);
			Directory.CreateDirectory(common);
			Environment.SetEnvironmentVariable("ProgramData", program);
			Environment.SetEnvironmentVariable("CommonAppData", common);
			return programDataExists ? program : common;
		}

		// Scene 0 holds ProductActivate and its pages; scene 1 is the game.
		void RegisterScenes()
		{
			successClip = AudioClip.Create("success", 44100, 1, 44100, false);
			EngineHost.RegisterScene("Activate", 0, () =>
			{
				var go = new GameObject("ProductActivate");
				go.SetActive(false);
				var activate = go.AddComponent<ProductActivate>();
				var connectPage = new GameObject("ConnectReaderPage");
				connectPage.SetActive(false);
				scanPage = new GameObject("ScanDiscPage");
				scanPage.SetActive(false);
				successPage = new GameObject("SuccessPage");
				successPage.SetActive(false);
				Set(activate, "nextSceneIndex", 1);
				Set(activate, "successClip", successClip);
				Set(activate, "connectReaderPage", connectPage);
				Set(activate, "scanDiscPage", scanPage);
				Set(activate, "successPage", successPage);
				go.SetActive(true);
			});
			EngineHost.RegisterScene("Game", 1, () => new GameObject("GameRoot"));
		}

		static void Set(object target, string field, object value)
		{
			target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
		}

		static int ActiveScene { get { return SceneManager.GetActiveScene().buildIndex; } }

		void Launch()
		{
			RegisterScenes();
			SceneManager.LoadScene(0);
			EngineHost.Step(2);
		}

		[Fact]
		public void DiscA_WritesTheLicence_ShowsSuccess_AndLaterRunsGoStraightToTheGame()
		{
			Application.platform = RuntimePlatform.WindowsPlayer;
			string licence = Path.Combine(MachineFolders(true), "Ralvonex", ".license");

			Launch();
			Assert.Equal(0, ActiveScene);
			Assert.True(scanPage.activeSelf);
			Assert.False(successPage.activeSelf);

			ToyEventManager.SimulateScan(ToyType.LETTER_B);
			EngineHost.StepSeconds(5f);
			Assert.Equal(0, ActiveScene);
			Assert.False(File.Exists(licence));
			Assert.True(scanPage.activeSelf);

			ToyEventManager.SimulateScan(ToyType.LETTER_A);
			Assert.True(File.Exists(licence));
			Assert.True(successPage.activeSelf);
			Assert.False(scanPage.activeSelf);
			Assert.Contains(UnityEngine.Object.FindObjectsOfType<AudioSource>(), s => s.clip == successClip && s.isPlaying);
			EngineHost.StepSeconds(3.5f);
			Assert.Equal(0, ActiveScene);
			EngineHost.StepSeconds(1f);
			Assert.Equal(1, ActiveScene);

			// A second run finds the licence and loads the game at once, without a scan.
			Restart();
			Launch();
			Assert.Equal(1, ActiveScene);
		}

		// ProgramData missing: the licence is written to CommonAppData and must be found there on the next run.
		[Fact]
		public void LicenceWrittenToCommonAppData_IsFoundOnTheNextRun()
		{
			Application.platform = RuntimePlatform.WindowsPlayer;
			string licence = Path.Combine(MachineFolders(false), "Ralvonex", ".license");

			Launch();
			ToyEventManager.SimulateScan(ToyType.LETTER_A);
			Assert.True(File.Exists(licence));

			Restart();
			Launch();
			Assert.Equal(1, ActiveScene);
		}

		[Fact]
		public void PlatformWithoutActivation_GoesStraightToTheGame()
		{
			Application.platform = RuntimePlatform.Android;
			MachineFolders(true);

			Launch();
			Assert.Equal(1, ActiveScene);
			Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(DataPath, "ProgramData")));
			Assert.DoesNotContain(EngineHost.Log, l => l.type == LogType.Exception || l.type == LogType.Error);
		}
	}
}
