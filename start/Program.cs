// The start: does the host's part that Unity's player does for the game. It registers the game's scenes (built in
// code, Scenes.cs), loads scene 0 and runs the frame loop until the game quits or the input ends. The player types
// one action a line; Debug.Log lines (and the "[screen]" lines of what shows on screen) are what the player reads.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using CalmBlue;

static class Program
{
	static readonly BlockingCollection<string> lines = new BlockingCollection<string>();

	static int Main()
	{
		string data = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
		if (string.IsNullOrEmpty(data))
		{
			data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".game-start", "data");
		}
		Directory.CreateDirectory(data);

		EngineHost.EchoLog = true;
		EngineHost.Reset(data);
		// A desktop player: ProductActivate checks its licence here.
		Application.platform = OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : RuntimePlatform.OSXPlayer;
		SystemInfo.deviceType = DeviceType.Desktop;
		EngineHost.SetScreen(1280, 720);
		Console.WriteLine("[start] data folder " + data + "; platform " + Application.platform);
		Console.WriteLine("[start] actions: tap X Y | drag X1 Y1 X2 Y2 | key Escape | scan <toy> | ble connect|disconnect|remove pen|reader | wait N | quit");

		Scenes.Register();
		SceneManager.LoadScene(0);

		bool interactive = !Console.IsInputRedirected;
		new Thread(() =>
		{
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				lines.Add(line);
			}
			lines.CompleteAdding();
		}) { IsBackground = true }.Start();

		Frames(1);
		while (!Application.isQuitting)
		{
			string line;
			if (lines.TryTake(out line, interactive ? 0 : 100))
			{
				Run(line.Trim());
			}
			else if (lines.IsCompleted)
			{
				// End of input: the frames of the last action run, then the game closes.
				Frames(15);
				Console.WriteLine("[start] end of input");
				Application.Quit();
			}
			else if (interactive)
			{
				// Typed at a terminal: the game keeps running in real time between lines.
				Frames(1);
				Thread.Sleep((int)(EngineHost.FrameTime * 1000f));
			}
		}
		Console.WriteLine("[start] the game has quit");
		return 0;
	}

	static void Run(string line)
	{
		string[] a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (a.Length == 0 || a[0].StartsWith("#"))
		{
			return;
		}
		Console.WriteLine("> " + line);
		try
		{
			switch (a[0].ToLowerInvariant())
			{
			case "tap":
				EngineHost.Tap(new Vector2(F(a[1]), F(a[2])));
				Frames(4);
				break;
			case "drag":
				EngineHost.Drag(new Vector2(F(a[1]), F(a[2])), new Vector2(F(a[3]), F(a[4])), 10);
				Frames(14);
				break;
			case "key":
				EngineHost.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), a[1], true));
				Frames(3);
				break;
			case "scan":
				Toys.ToyEventManager.SimulateScan((Toys.ToyType)Enum.Parse(typeof(Toys.ToyType), a[1], true));
				Frames(1);
				break;
			case "ble":
				Ble(a[1].ToLowerInvariant(), a.Length > 2 ? a[2].ToLowerInvariant() : "reader");
				Frames(1);
				break;
			case "wait":
				Frames(Mathf.CeilToInt(F(a[1]) / EngineHost.FrameTime - 1e-4f));
				break;
			case "quit":
				Application.Quit();
				break;
			default:
				Console.WriteLine("[start] unknown action: " + a[0]);
				break;
			}
		}
		catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException)
		{
			Console.WriteLine("[start] can't read that line: " + e.Message);
		}
	}

	static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

	static readonly BLEDevice pen = new BLEDevice(BLEDeviceType.PenDevice);
	static readonly BLEDevice reader = new BLEDevice(BLEDeviceType.OtherReader);

	static void Ble(string what, string device)
	{
		BLEDevice d = device.StartsWith("pen") ? pen : reader;
		switch (what)
		{
		case "connect": BLE.SimulateConnect(d); break;
		case "disconnect": BLE.SimulateDisconnect(d); break;
		case "remove": BLE.SimulateRemove(d); break;
		default: throw new ArgumentException("ble connect|disconnect|remove pen|reader");
		}
	}

	static void Frames(int n)
	{
		for (int i = 0; i < n && !Application.isQuitting; i++)
		{
			EngineHost.Step();
			Scenes.Watch();
		}
	}
}
