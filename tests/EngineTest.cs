using System;
using System.IO;
using System.Linq;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// Base of every test: a fresh engine stand-in with its own data folder.
public abstract class EngineTest : IDisposable
{
	protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

	protected EngineTest()
	{
		EngineHost.EchoLog = false;
		EngineHost.Reset(DataPath);
	}

	// Starts the engine again on the same data folder, as a second run of the game would.
	protected void Restart()
	{
		EngineHost.Quit();
		EngineHost.Reset(DataPath);
	}

	protected static bool Logged(string text) { return EngineHost.Log.Any(l => l.message.Contains(text)); }

	public void Dispose()
	{
		EngineHost.Quit();
		if (Directory.Exists(DataPath)) Directory.Delete(DataPath, true);
	}
}
