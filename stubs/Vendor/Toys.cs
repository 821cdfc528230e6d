// Stand-in for the NFC toy library (namespace Toys): the toy catalogue enum, the read-event bus that delivers
// scanned toys to receivers, and the online toy-code database updater. The NFC reader itself is replaced by
// ToyEventManager.SimulateScan(ToyType), which a test or the start program calls when a toy is "placed".
// State held in memory starts afresh when the engine restarts (EngineHost.Generation).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine;

namespace Toys
{
	// Member names are data: the scripts parse letters out of "LETTER_<X>" (LetterNFC, ProductActivate), lower-case
	// names into JSON keys and prefab names (CustomizeItems, ToysHelper, MenuEventReceiver), so they are spelled
	// exactly as the scripts write them.
	// Numbering follows the scripts' numeric uses:
	//   0  None               "nothing selected" (FarmMenu compares with 0, DisplayTextStoryAction starts from 0)
	//   27 ActionButtonGreen  Button.actionNFC default (ToyType)27, PartyGroupHungryState "Green"
	//   29 ActionButtonBlue   PartyGroupHungryState (ToyType)29 "Blue"
	//   67 NFC_Action_Disc    ChoicesHudGUIController (ToyType)67, the disc that picks at random (as in LetterNFC)
	// Letters take 1..26 and the red button sits between green and blue (28); the other names fill the
	// remaining numbers in groups. Every name has its own number, so ToString() always gives back the name.
	public enum ToyType
	{
		None = 0,

		LETTER_A = 1,
		LETTER_B = 2,
		LETTER_C = 3,
		LETTER_D = 4,
		LETTER_E = 5,
		LETTER_F = 6,
		LETTER_G = 7,
		LETTER_H = 8,
		LETTER_I = 9,
		LETTER_J = 10,
		LETTER_K = 11,
		LETTER_L = 12,
		LETTER_M = 13,
		LETTER_N = 14,
		LETTER_O = 15,
		LETTER_P = 16,
		LETTER_Q = 17,
		LETTER_R = 18,
		LETTER_S = 19,
		LETTER_T = 20,
		LETTER_U = 21,
		LETTER_V = 22,
		LETTER_W = 23,
		LETTER_X = 24,
		LETTER_Y = 25,
		LETTER_Z = 26,

		ActionButtonGreen = 27,
		ActionButtonRed = 28,
		ActionButtonBlue = 29,

		// The joker letter disc (LetterNFC: "ALL" after the prefix).
		LETTER_ALL = 30,

		// Characters: the playable ones (ToysHelper.PlayableCharacters), the default one (ToySpawnManager) and
		// the ones a story spawns (SpawnCharacterStoryAction).
		Tobbins = 31,
		Sofia = 32,
		Brug = 33,
		Marlin = 34,
		Percy = 35,
		Milli = 36,
		BamToyMary = 37,
		Frawly = 38,
		Zafari = 39,
		Crysta = 40,
		Grimaldi = 41,
		Toozoid = 42,
		Rozberry = 43,

		// Base action toys (ActionButtonNFC.actionButtonTypes).
		In_a_Bark = 44,
		Button = 45,
		MeowMeow = 46,

		// Extended action toys (ActionButtonNFC.extendedButtonTypes).
		Jake_the_Dog = 47,
		Jay = 48,
		Ice_King = 49,
		Security_Card = 50,
		Wok_Star = 51,
		Fan_Club = 52,
		World_Map = 53,
		Treasure = 54,
		Guest_Pass = 55,
		Friendship = 56,

		// Default choice discs (ChoicesHudGUIController.SetIcons).
		Plums = 57,
		Cabbage = 58,
		Corn = 59,

		// Walk-trail discs (WalkTrail).
		MoveTrackLeft = 60,
		MoveTrackRight = 61,

		// Letter creatures and their alpha tags (RalvonexNFC).
		NemieA = 62,
		NemieB = 63,
		NemieC = 64,

		NFC_Action_Disc = 67,

		AlphaNemieA = 68,
		AlphaNemieB = 69,
		AlphaNemieC = 70,

		// Not a toy: StartActionArea's answer when no character is active.
		NotAToy = 71,
		// A tag the library could not identify (ToySpawnManager).
		UNKNOWN = 72,
	}

	// What a read event carries: the toy that was scanned.
	public class ToyEventData
	{
		public ToyType type;

		public ToyEventData(ToyType type)
		{
			this.type = type;
		}
	}

	// A receiver of toy read events; it sets consumeEvent to stop the event reaching later receivers.
	public interface IToyEventReceiver
	{
		string ReceiverName { get; }

		void OnToyRead(ToyEventData toyData, out bool consumeEvent);
	}

	// Keeps the subscribed receivers (by reference: several receivers report the same ReceiverName) in
	// subscription order and delivers each read to them until one consumes it.
	public static class ToyEventManager
	{
		static readonly List<IToyEventReceiver> receivers = new List<IToyEventReceiver>();
		static int generation;

		// Receivers of an earlier engine run are dropped.
		static void Fresh()
		{
			if (generation != EngineHost.Generation)
			{
				generation = EngineHost.Generation;
				receivers.Clear();
			}
		}

		public static void SubscribeReadEvents(IToyEventReceiver receiver)
		{
			Fresh();
			if (receiver != null && !receivers.Contains(receiver))
			{
				receivers.Add(receiver);
			}
		}

		public static void UnsubscribeReadEvents(IToyEventReceiver receiver)
		{
			Fresh();
			receivers.Remove(receiver);
		}

		// Stand-in for the NFC reader: a toy of the given type was scanned. Receivers that unsubscribe while the
		// event is delivered are skipped; receivers that subscribe meanwhile get the next scan.
		public static void SimulateScan(ToyType type)
		{
			Fresh();
			ToyEventData data = new ToyEventData(type);
			IToyEventReceiver[] current = receivers.ToArray();
			for (int i = 0; i < current.Length; i++)
			{
				if (!receivers.Contains(current[i]))
				{
					continue;
				}

				bool consumeEvent;
				current[i].OnToyRead(data, out consumeEvent);
				if (consumeEvent)
				{
					break;
				}
			}
		}
	}

	// Keeps the local toy-code database up to date from an index on a web server.
	// The index (IndexUrl) is a JSON object: { "version": <number or string>, "database": "<url>" }, the database
	// url being absolute or relative to the index. When the version differs from the one stored with the local
	// copy, the database is downloaded to Application.persistentDataPath + "/toys/database.json" and the version
	// is stored beside it ("version.txt"). The work runs on HttpClient tasks; UpdateStatus(), called by the
	// caller each frame, moves the state on, so the flags only change on the caller's thread.
	// Only loopback addresses are fetched: any other host is reported as a DownloadError.
	public static class OnlineToyDatabase
	{
		static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

		static Task<byte[]> indexTask;
		static Task<byte[]> databaseTask;
		static string pendingVersion;
		static string pendingFolder;
		static int generation;

		public static string IndexUrl { get; set; }
		public static bool IsCheckingForUpdates { get; private set; }
		public static bool IsDownloading { get; private set; }
		public static bool SuccessfulDownload { get; private set; }
		// Null when there is no error; otherwise a message saying what failed.
		public static string DownloadError { get; private set; }

		// A check of an earlier engine run is forgotten.
		static void Fresh()
		{
			if (generation != EngineHost.Generation)
			{
				generation = EngineHost.Generation;
				indexTask = null;
				databaseTask = null;
				IsCheckingForUpdates = false;
				IsDownloading = false;
				SuccessfulDownload = false;
				DownloadError = null;
			}
		}

		// Starts fetching the index; false (nothing started) when the device has no internet connection.
		public static bool CheckForUpdates()
		{
			Fresh();
			if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				return false;
			}

			if (IsCheckingForUpdates || IsDownloading)
			{
				return true;
			}

			SuccessfulDownload = false;
			DownloadError = null;
			pendingFolder = Application.persistentDataPath + "/toys";
			IsCheckingForUpdates = true;
			indexTask = Fetch(IndexUrl);
			return true;
		}

		public static void UpdateStatus()
		{
			Fresh();
			if (IsCheckingForUpdates && indexTask != null && indexTask.IsCompleted)
			{
				Task<byte[]> task = indexTask;
				indexTask = null;
				IsCheckingForUpdates = false;
				try
				{
					ReadIndex(task.GetAwaiter().GetResult());
				}
				catch (Exception e)
				{
					DownloadError = "index " + IndexUrl + ": " + e.Message;
				}
			}

			if (IsDownloading && databaseTask != null && databaseTask.IsCompleted)
			{
				Task<byte[]> task = databaseTask;
				databaseTask = null;
				IsDownloading = false;
				try
				{
					byte[] database = task.GetAwaiter().GetResult();
					Directory.CreateDirectory(pendingFolder);
					File.WriteAllBytes(Path.Combine(pendingFolder, "database.json"), database);
					File.WriteAllText(Path.Combine(pendingFolder, "version.txt"), pendingVersion);
					SuccessfulDownload = true;
				}
				catch (Exception e)
				{
					DownloadError = "database: " + e.Message;
				}
			}
		}

		// Compares the index's version with the stored one and starts the database download when they differ.
		static void ReadIndex(byte[] index)
		{
			string version;
			string databaseUrl;
			using (JsonDocument doc = JsonDocument.Parse(index))
			{
				JsonElement root = doc.RootElement;
				JsonElement versionElement;
				JsonElement databaseElement;
				if (root.ValueKind != JsonValueKind.Object || !root.TryGetProperty("version", out versionElement))
				{
					throw new FormatException("the index has no \"version\"");
				}
				if (!root.TryGetProperty("database", out databaseElement) || databaseElement.ValueKind != JsonValueKind.String)
				{
					throw new FormatException("the index has no \"database\" url");
				}
				version = versionElement.ValueKind == JsonValueKind.String ? versionElement.GetString() : versionElement.GetRawText();
				databaseUrl = new Uri(new Uri(IndexUrl), databaseElement.GetString()).AbsoluteUri;
			}

			string versionFile = Path.Combine(pendingFolder, "version.txt");
			string localVersion = File.Exists(versionFile) ? File.ReadAllText(versionFile) : null;
			if (localVersion == version && File.Exists(Path.Combine(pendingFolder, "database.json")))
			{
				return;
			}

			pendingVersion = version;
			IsDownloading = true;
			databaseTask = Fetch(databaseUrl);
		}

		static async Task<byte[]> Fetch(string url)
		{
			Uri uri;
			if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out uri))
			{
				throw new ArgumentException("not an absolute url: " + url);
			}
			if (!uri.IsLoopback)
			{
				throw new InvalidOperationException("only addresses on this machine are fetched, not " + uri.Host);
			}

			using (HttpResponseMessage response = await http.GetAsync(uri).ConfigureAwait(false))
			{
				if (!response.IsSuccessStatusCode)
				{
					throw new HttpRequestException("HTTP " + (int)response.StatusCode + " " + response.ReasonPhrase);
				}
				return await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
			}
		}
	}
}

namespace Toys.ActivityBridge
{
	// The namespace is named by a `using` line only (NemieSpawnBar); a namespace needs a type to be visible to
	// another assembly, so this placeholder holds it.
	internal static class NamespacePlaceholder
	{
	}
}
