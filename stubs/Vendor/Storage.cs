// Stand-in for the cloud-save "cell" store (global static Storage) and its driver object
// (CalmStore.StorageHelper). The "cloud" is a folder on this machine: Application.persistentDataPath + "/storage",
// one file per cell, so a later run reads what an earlier one synchronised. Uploads stay in memory (and are
// read back from there) until a synchronisation writes them; a synchronisation started on one frame finishes
// on a later frame. The StorageHelper object drives it each frame; any Storage call also moves it on.
// A restart of the engine (EngineHost.Generation) or another data folder starts afresh: uploads that were not
// synchronised are lost, as they would be when the app is closed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public static class Storage
{
	static string folder;
	static int generation;
	static readonly Dictionary<string, byte[]> pending = new Dictionary<string, byte[]>();
	static bool synchronizing;
	static int syncStartFrame;
	static bool syncQueued;
	static bool synchronized;

	public static bool IsSynchronizing
	{
		get
		{
			Pump();
			return synchronizing;
		}
	}

	// True once a synchronisation has finished and nothing has been uploaded since.
	public static bool IsSynchronized
	{
		get
		{
			Pump();
			return synchronized;
		}
	}

	// Starts a synchronisation now, unless one is running (uploads made meanwhile are written when it ends).
	public static void Synchronize()
	{
		Pump();
		if (!synchronizing)
		{
			synchronizing = true;
			syncStartFrame = Time.frameCount;
		}
	}

	// Asks for a synchronisation; it starts as soon as none is running.
	public static void QueueSynchronize()
	{
		Pump();
		syncQueued = true;
		Pump();
	}

	public static bool Upload(string key, string data)
	{
		return data != null && Put(key, Encoding.UTF8.GetBytes(data));
	}

	public static bool Upload(string key, StringBuilder data)
	{
		return data != null && Put(key, Encoding.UTF8.GetBytes(data.ToString()));
	}

	public static bool Upload(string key, byte[] data)
	{
		return data != null && Put(key, (byte[])data.Clone());
	}

	public static bool DoesCellExist(string key)
	{
		byte[] data;
		return TryGetCellData(key, out data);
	}

	public static bool TryGetCellData(string key, out byte[] data)
	{
		Pump();
		data = null;
		if (string.IsNullOrEmpty(key))
		{
			return false;
		}

		byte[] stored;
		if (pending.TryGetValue(key, out stored))
		{
			data = (byte[])stored.Clone();
			return true;
		}

		string path = CellPath(key);
		if (File.Exists(path))
		{
			data = File.ReadAllBytes(path);
			return true;
		}
		return false;
	}

	public static bool TryGetCellDataString(string key, out string data)
	{
		byte[] bytes;
		data = TryGetCellData(key, out bytes) ? Encoding.UTF8.GetString(bytes) : null;
		return data != null;
	}

	// The cell's text, or null when the cell does not exist.
	public static string GetCellDataString(string key)
	{
		string data;
		TryGetCellDataString(key, out data);
		return data;
	}

	static bool Put(string key, byte[] data)
	{
		Pump();
		if (string.IsNullOrEmpty(key))
		{
			return false;
		}
		pending[key] = data;
		synchronized = false;
		return true;
	}

	// Moves the synchronisation on: one started on an earlier frame writes the uploads and ends; a queued one
	// starts when none is running. Called each frame by StorageHelper and by every Storage call.
	internal static void Pump()
	{
		string current = Application.persistentDataPath + "/storage";
		if (current != folder || generation != EngineHost.Generation)
		{
			// A new engine run or another data folder: nothing held in memory carries over.
			folder = current;
			generation = EngineHost.Generation;
			pending.Clear();
			synchronizing = false;
			syncQueued = false;
			synchronized = false;
		}

		if (synchronizing && Time.frameCount != syncStartFrame)
		{
			Directory.CreateDirectory(folder);
			foreach (KeyValuePair<string, byte[]> cell in pending)
			{
				File.WriteAllBytes(CellPath(cell.Key), cell.Value);
			}
			pending.Clear();
			synchronizing = false;
			synchronized = true;
		}

		if (syncQueued && !synchronizing)
		{
			syncQueued = false;
			synchronizing = true;
			syncStartFrame = Time.frameCount;
		}
	}

	// One file per cell; the key is escaped so any key makes a valid file name.
	static string CellPath(string key)
	{
		return Path.Combine(folder, Uri.EscapeDataString(key) + ".cell");
	}
}

namespace CalmStore
{
	// The store's driver object: made once, kept across scene loads, it moves synchronisation on each frame.
	public class StorageHelper : MonoBehaviour
	{
		static StorageHelper instance;
		static int instanceGeneration;

		public static void CreateHelper()
		{
			if (instance != null && instanceGeneration == EngineHost.Generation)
			{
				return;
			}

			GameObject go = new GameObject("StorageHelper");
			instance = go.AddComponent<StorageHelper>();
			instanceGeneration = EngineHost.Generation;
			DontDestroyOnLoad(go);
		}

		private void Update()
		{
			Storage.Pump();
		}
	}
}
