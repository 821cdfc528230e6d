/*
 * Groups audio clips loaded from Resources under a collection name that is registered in a static
 * dictionary. Other code can then find or play a clip by collection and clip name. Clips are
 * either all loaded at once or, when loadOnPlay is set, loaded on first request. On-demand clips
 * are kept in a bounded first-in-first-out queue that unloads the oldest one. LoadAudioClips must
 * run before FindAudio can return anything, because it builds the name-to-index map. Disabling the
 * component unloads everything and removes its registration.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SoundCollection : MonoBehaviour
{
	/// <summary>
	/// Shared by all instances; the first enabled instance with a given name owns the entry.
	/// </summary>
	private static Dictionary<string, SoundCollection> collections = new Dictionary<string, SoundCollection>();

	public string collectionName = "noname";
	public string audioClipPath;
	public string[] audioClipNames;
	public int maxLoadedClips = 20;
	public bool loadOnEnable;
	public bool loadOnPlay;

	private AudioClip[] loadedAudioClips;
	private bool audioClipsLoaded;

	/// <summary>
	/// Maps each clip name to its index in both audioClipNames and loadedAudioClips; it is empty
	/// until LoadAudioClips runs.
	/// </summary>
	private Dictionary<string, int> mappedAudio = new Dictionary<string, int>();
	/// <summary>
	/// Holds only indices loaded on demand, oldest first; it never holds clips preloaded by
	/// LoadAudioClips.
	/// </summary>
	private Queue<int> unloadQueue = new Queue<int>();
	private string registeredName;

    void OnEnable()
	{
		// A later instance with the same name is not registered and keeps registeredName null, so
		// its OnDisable cannot remove the other instance's entry.
		if (!collections.ContainsKey(collectionName))
		{
			registeredName = collectionName;
			collections.Add(registeredName, this);

			if (loadOnEnable)
			{
				LoadAudioClips(false);
			}
		}
		else
		{
			Debug.LogWarning("A sound collection with the name [" + collectionName + "] already exists!");
		}
	}

	void OnDisable()
	{
		// Clips are unloaded even when this instance never registered.
		UnloadAudioClips();
		if (registeredName != null)
		{
			collections.Remove(registeredName);
		}
		registeredName = null;
	}

	public AudioClip FindAudio(string audioName)
	{
		int id;
		if (mappedAudio.TryGetValue(audioName, out id))
		{
			AudioClip clip = loadedAudioClips[id];
			// With loadOnPlay set, a null slot means the clip has not been loaded yet or was
			// evicted, so it is loaded now.
			if (loadOnPlay && clip == null)
			{
				// The path is plain concatenation, so audioClipPath must end with its own
				// separator.
				string audioPath = audioClipPath + audioClipNames[id];
				clip = Resources.Load(audioPath) as AudioClip;

				if (clip != null)
				{
					loadedAudioClips[id] = clip;
					if (!unloadQueue.Contains(id))
					{
						unloadQueue.Enqueue(id);
						// With maxLoadedClips set to 20, loading the 21st distinct clip unloads
						// the clip that was queued first and clears its slot, so a later request
						// reloads it.
						if (unloadQueue.Count > maxLoadedClips)
						{
							int unloadIndex = unloadQueue.Dequeue();
							Resources.UnloadAsset(loadedAudioClips[unloadIndex]);
							loadedAudioClips[unloadIndex] = null;
						}
					}
				}
				else
				{
					Debug.LogWarning("Failed to load a sound for collection: " + audioPath);
				}
			}
			return clip;
		}
		return null;
	}

	public void LoadAudioClips(bool reload = false)
	{
		// The reload flag matters only when clips are already loaded; otherwise this call does a
		// normal first load.
		if (audioClipsLoaded && reload)
		{
			UnloadAudioClips();
		}

		if (!audioClipsLoaded)
		{
			loadedAudioClips = new AudioClip[audioClipNames.Length];
			for (int i = 0; i < audioClipNames.Length; i++)
			{
				// With loadOnPlay set, the array stays all null and only the name map is filled.
				if (!loadOnPlay)
				{
					string audioPath = audioClipPath + audioClipNames[i];
					loadedAudioClips[i] = Resources.Load(audioPath) as AudioClip;

					if (loadedAudioClips[i] == null)
					{
						Debug.LogWarning("Failed to load a sound for collection: " + audioPath);
					}
				}
				// Dictionary.Add throws on a repeated key, so names in audioClipNames must be
				// unique.
				mappedAudio.Add(audioClipNames[i], i);
			}
			audioClipsLoaded = true;
		}
	}

	public void UnloadAudioClips()
	{
		if (loadedAudioClips != null)
		{
			for (int i = 0; i < loadedAudioClips.Length; i++)
			{
				Resources.UnloadAsset(loadedAudioClips[i]);
				loadedAudioClips[i] = null;
			}
			loadedAudioClips = null;
		}
		mappedAudio.Clear();
		unloadQueue.Clear();
		audioClipsLoaded = false;
	}

	public static AudioClip FindCollectionAudio(string collectionName, string audioName)
	{
		SoundCollection collection;
		if (collections.TryGetValue(collectionName, out collection))
		{
			return collection.FindAudio(audioName);
		}
		return null;
	}

	/// <summary>
	/// Plays at the origin with a pan level of 0.
	/// </summary>
	public float PlayAudio(string audioName, float volume = 1f)
	{
		return PlayAudio(audioName, Vector3.zero, volume, 0.0f);
	}

	public float PlayAudio(string audioName, Vector3 position, float volume = 1f, float panLevel = 1f)
	{
		AudioClip clip = FindAudio(audioName);
		if (clip != null)
		{
			GlobalCustomSound.PlayClipAtPoint(clip, position, volume, 50.0f, 50.0f, 93f, panLevel, "global");
			// Returns the clip length in seconds, or 0 when no clip was found, so callers can time
			// follow-up actions.
			return clip.length;
		}
		else
		{
			Debug.LogWarning("[" + registeredName + "] Unable to find clip with name: " + audioName);
		}
		return 0.0f;
	}

	public static float PlayCollectionAudio(string collectionName, string audioName, float volume = 1f)
	{
		return PlayCollectionAudio(collectionName, audioName, Vector3.zero, volume, 0.0f);
	}

	public static float PlayCollectionAudio(string collectionName, string audioName, Vector3 position, float volume = 1f, float panLevel = 1f)
	{
		SoundCollection collection = FindCollection(collectionName);
		if (collection != null)
		{
			return collection.PlayAudio(audioName, position, volume, panLevel);
		}
		else
		{
			Debug.LogWarning("Unable to find sound collection with name: " + collectionName);
		}
		return 0.0f;
	}

	public static SoundCollection FindCollection(string collectionName)
	{
		SoundCollection collection;
		if (collections.TryGetValue(collectionName, out collection))
		{
			return collection;
		}
		return null;
	}

	public static void LoadCollection(string collectionName)
	{
		SoundCollection collection = FindCollection(collectionName);
		if (collection != null)
		{
			collection.LoadAudioClips(false);
		}
		else
		{
			Debug.LogWarning("Unable to load collection: " + collectionName);
		}
	}

	public static void UnloadCollection(string collectionName)
	{
		SoundCollection collection = FindCollection(collectionName);
		if (collection != null)
		{
			collection.UnloadAudioClips();
		}
		else
		{
			Debug.LogWarning("Unable to unload collection: " + collectionName);
		}
	}
}
