using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests.ToyJobs
{
	// Downloads against a server on this machine: the patch check with the start-up precache scene, and the
	// online toy-code database update.
	public class PatchTests : EngineTest, IDisposable
	{
		/// <summary>
		/// These are read at construction and restored in Dispose; the tests change the patch URL
		/// and the reachability.
		/// </summary>
		readonly LoopbackServer server = new LoopbackServer();
		readonly string patchUrl = PatchManager.PatchURL;
		readonly NetworkReachability reachability = Application.internetReachability;
		TextMesh status, subStatus;

		const string SharedHash = "0123456789abcdef0123456789abcdef";
		const string ExtraHash = "fedcba9876543210fedcba9876543210";

		void IDisposable.Dispose()
		{
			PatchManager.PatchURL = patchUrl;
			Application.internetReachability = reachability;
			Dispose();
			// The server stops after the engine teardown.
			server.Dispose();
		}

		// Steps frames until the condition holds, giving the downloads on other threads real time.
		static bool Wait(Func<bool> condition, double seconds = 10)
		{
			var clock = Stopwatch.StartNew();
			while (!condition())
			{
				if (clock.Elapsed.TotalSeconds > seconds) return false;
				EngineHost.Step();
				// A short real sleep gives the download threads time to make progress between
				// frames.
				Thread.Sleep(2);
			}
			return true;
		}

		static string ActiveScene { get { return SceneManager.GetActiveScene().name; } }

		// The start-up scene: a Precacher with its two status texts; its next scene is "Farm".
		void StartUpScene()
		{
			PatchManager.PatchURL = server.Url;
			EngineHost.RegisterScene("Farm", 1, () => new GameObject("FarmRoot"));
			EngineHost.BuildScene(() =>
			{
				var go = new GameObject("Precacher");
				var precacher = go.AddComponent<Precacher>();
				status = new GameObject("Status").AddComponent<TextMesh>();
				subStatus = new GameObject("SubStatus").AddComponent<TextMesh>();
				precacher.statusText = status;
				precacher.subStatusText = subStatus;
				precacher.nextScene = "Farm";
				// Other is listed in assets.version but is not needed, so it is never downloaded.
				precacher.neededBundles = new[] { "Shared", "Extra" };
			});
		}

		void ServeAssets()
		{
			// Each line gives a bundle name, a hash and a number. Other shares Shared's hash but
			// has its own URL.
			server.Serve("7/assets.version", "AssetsVersion\n" +
				"Shared-Android.unity3d " + SharedHash + " 11\n" +
				"Other-Android.unity3d " + SharedHash + " 12\n" +
				"Extra-Android.unity3d " + ExtraHash + " 13\n");
			server.Serve("7/Shared-Android.unity3d", "shared bundle");
			server.Serve("7/Extra-Android.unity3d", "extra bundle");
			server.Serve("7/Other-Android.unity3d", "other bundle");
		}

		[Fact]
		public void UpToDate_DownloadsTheUncachedNeededBundles_ThenLoadsTheNextScene()
		{
			ServeAssets();
			// The download is held so its status and "0 %" can be read before it finishes.
			server.Hold("7/Shared-Android.unity3d");
			StartUpScene();

			// No app.version yet: the check keeps waiting and asks again later.
			Assert.True(Wait(() => server.Asked("app.version")));
			EngineHost.StepSeconds(1f);
			Assert.Equal("Looking for updates...", status.text);
			// The Android 45 line carries 7, the folder the asset files are served from.
			server.Serve("app.version", "AppVersion\nIPhonePlayer 50 9\nAndroid 45 7\nAndroid 44 6\n");

			Assert.True(Wait(() => status.text == "Downloading Shared"));
			EngineHost.Step();
			// This is the first of the two needed bundles, with nothing received yet.
			Assert.Equal("0 % (1 of 2)", subStatus.text);
			server.Release("7/Shared-Android.unity3d");

			Assert.True(Wait(() => ActiveScene == "Farm"));
			Assert.True(server.Asked("7/Extra-Android.unity3d"));
			Assert.False(server.Asked("7/Other-Android.unity3d"));
			// The cache is checked by bundle URL and hash together.
			Assert.True(Caching.IsVersionCached(server.Url + "7/Shared-Android.unity3d", Hash128.Parse(SharedHash)));
			Assert.True(Caching.IsVersionCached(server.Url + "7/Extra-Android.unity3d", Hash128.Parse(ExtraHash)));
			Assert.True(PatchManager.Instance.UpToDate && PatchManager.Instance.CanPlay);
			Assert.True(Logged("[PatchManager] assets.version downloaded and parsed!"));

			// The next start finds both bundles cached and downloads none.
			Restart();
			// Restart does not clear the server's request log, so only the requests made after
			// this count are compared.
			int asked = server.Requests.Count;
			StartUpScene();
			Assert.True(Wait(() => ActiveScene == "Farm"));
			Assert.Equal(new[] { "app.version", "7/assets.version" }, server.Requests.ToArray()[asked..]);
		}

		[Fact]
		public void Offline_PlaysOfflineWithoutAsking()
		{
			// With no network the check is skipped and the server is never asked.
			Application.internetReachability = NetworkReachability.NotReachable;
			StartUpScene();
			Assert.True(Wait(() => ActiveScene == "Farm"));
			Assert.Equal("You are about to play offline!", status.text);
			Assert.True(PatchManager.Instance.IsPlayingOffline && PatchManager.Instance.CanPlay);
			Assert.Empty(server.Requests);
		}

		[Fact]
		public void OutOfDate_SendsThePlayerToTheStoreAfterTenSeconds()
		{
			ServeAssets();
			server.Serve("app.version", "AppVersion\nAndroid 46 8\nAndroid 45 7\n");
			StartUpScene();

			Assert.True(Wait(() => PatchManager.Instance.IsDone));
			EngineHost.Step();
			Assert.False(PatchManager.Instance.UpToDate);
			Assert.StartsWith("The application is not up to date.", status.text);
			// The notice still shows after 9.5 s, and the store opens by 10.5 s.
			EngineHost.StepSeconds(9.5f);
			Assert.False(Logged("OpenURL: "));
			EngineHost.StepSeconds(1f);
			Assert.Equal("Redirecting to update...", status.text);
			Assert.True(Logged("OpenURL: " + PatchManager.UpdateURL));
			Assert.NotEqual("Farm", ActiveScene);
			// An app that is out of date downloads no bundles.
			Assert.DoesNotContain(server.Requests, r => r.EndsWith(".unity3d"));
		}

		// ToyDatabaseOnlineUpdater: fetches the index, downloads a newer database, and on the next run finds it
		// up to date; it destroys itself when done.
		[Fact]
		public void ToyDatabase_UpdatesFromTheIndex_ThenIsUpToDate()
		{
			server.Serve("toys/index.json", "{ \"version\": 3, \"database\": \"db-3.json\" }");
			server.Serve("toys/db-3.json", "{ \"toys\": [] }");
			ToyDatabaseOnlineUpdater updater = null;
			// A lambda lets the same scene be built again after Restart.
			Action scene = () => EngineHost.BuildScene(() =>
			{
				updater = new GameObject("ToyDatabaseOnlineUpdater").AddComponent<ToyDatabaseOnlineUpdater>();
				Scene.Set(updater, "indexUrl", server.Url + "toys/index.json");
			});

			scene();
			EngineHost.Step();
			Assert.True(Logged("Checking for updates to toy code database..."));
			// The updater destroys itself when it is done.
			Assert.True(Wait(() => updater == null));
			Assert.True(Logged("Successfully updated the toy code database."));
			Assert.True(server.Asked("toys/db-3.json"));

			Restart();
			int asked = server.Requests.Count;
			scene();
			Assert.True(Wait(() => updater == null));
			Assert.True(Logged("The toy code database is already up to date."));
			Assert.Equal(new[] { "toys/index.json" }, server.Requests.ToArray()[asked..]);
		}

		[Fact]
		public void ToyDatabase_ReportsAMissingIndex_AndNoInternet()
		{
			ToyDatabaseOnlineUpdater updater = null;
			EngineHost.BuildScene(() =>
			{
				updater = new GameObject("ToyDatabaseOnlineUpdater").AddComponent<ToyDatabaseOnlineUpdater>();
				Scene.Set(updater, "indexUrl", server.Url + "toys/missing.json");
			});
			Assert.True(Wait(() => updater == null));
			Assert.Contains(EngineHost.Log, l => l.type == LogType.Error && l.message.StartsWith("Failed to download toy code database update: "));

			Restart();
			Application.internetReachability = NetworkReachability.NotReachable;
			EngineHost.BuildScene(() =>
			{
				updater = new GameObject("ToyDatabaseOnlineUpdater").AddComponent<ToyDatabaseOnlineUpdater>();
				Scene.Set(updater, "indexUrl", server.Url + "toys/index.json");
			});
			EngineHost.Step(2);
			Assert.True(Logged("Unable to start checking for toy code database updates because an internet connection is not available."));
			Assert.True(updater == null);
			// The one request is for the missing index before Restart; none is made without
			// internet.
			Assert.Single(server.Requests);
		}
	}
}
