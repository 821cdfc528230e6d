using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// Base of every test: a fresh engine stand-in with its own data folder.
public abstract class EngineTest : IDisposable
{
	protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

	// The game's static fields as a new process has them, taken before any test runs.
	static readonly List<(FieldInfo field, object value)> InitialStatics = TakeStatics();

	protected EngineTest()
	{
		EngineHost.EchoLog = false;
		EngineHost.Reset(DataPath);
		RestoreStatics();
	}

	// Starts the engine again on the same data folder, as a second run of the game would.
	protected void Restart()
	{
		EngineHost.Quit();
		EngineHost.Reset(DataPath);
		RestoreStatics();
	}

	static List<(FieldInfo, object)> TakeStatics()
	{
		var list = new List<(FieldInfo, object)>();
		Assembly game = typeof(GlobalFarmManagers).Assembly;
		// A closed generic base (GlobalMonoBehaviour<RuntimeQualityManager>) holds statics of its own.
		foreach (Type t in game.GetTypes().SelectMany(WithBases).Distinct().Where(t => t.Assembly == game && !t.ContainsGenericParameters))
			foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if (!f.IsLiteral) list.Add((f, Copy(f.GetValue(null))));
		return list;
	}

	static IEnumerable<Type> WithBases(Type type)
	{
		for (; type != null; type = type.BaseType) yield return type;
	}

	// A shallow copy of a collection, array or plain object, so later changes to the original don't reach it.
	static object Copy(object value)
	{
		if (value == null || value is string || value is Delegate || value is UnityEngine.Object || value.GetType().IsValueType) return value;
		if (value is Array a) return a.Clone();
		if (value is IList || value is IDictionary) return Activator.CreateInstance(value.GetType(), value);
		return value.GetType().GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(value, null);
	}

	static void RestoreStatics()
	{
		foreach (var (f, value) in InitialStatics)
		{
			if (!f.IsInitOnly) { f.SetValue(null, Copy(value)); continue; }
			object current = f.GetValue(null);
			if (current is Array a) Array.Copy((Array)value, a, a.Length);
			else if (current is IList list) { list.Clear(); foreach (var item in (IList)value) list.Add(item); }
			else if (current is IDictionary map) { map.Clear(); foreach (DictionaryEntry e in (IDictionary)value) map.Add(e.Key, e.Value); }
		}
	}

	protected static bool Logged(string text) { return EngineHost.Log.Any(l => l.message.Contains(text)); }

	public void Dispose()
	{
		EngineHost.Quit();
		if (Directory.Exists(DataPath)) Directory.Delete(DataPath, true);
	}
}
