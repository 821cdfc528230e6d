using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class provides a simple way of playing sounds.
/// </summary>
public class GlobalCustomSound : MonoBehaviour
{
  /// <summary>
  /// Registry of live sounds so StopAllSounds can reach them; entries come in on Awake and go on
  /// OnDestroy.
  /// </summary>
  private static List<GlobalCustomSound> s_sounds = new List<GlobalCustomSound>();

  private void Awake()
  {
    s_sounds.Add(this);
  }

  private void OnDestroy()
  {
    s_sounds.Remove(this);
  }

  // Update is called once per frame
  void Update()
  {
    // The temporary object removes itself once its clip stops, including after StopAllSounds.
    if (!this.GetComponent<AudioSource>().isPlaying)
    {
      Destroy(gameObject);
    }
  }

  /// <summary>
  /// Play a clip in 2D
  /// </summary>
  /// <param name="ac">The clip to play</param>
  /// <param name="point">An offset from the perspective center - if no camera, play position</param>
  /// <param name="volume">The volume to play the clip at</param>
  /// <param name="groupName">The grouping to play the sound in</param>
  public static void Play2DClip(AudioClip ac, Vector3 point = default, float volume = 1.0f, string groupName = "global")
  {
    // A pan level of 0 makes the sound fully 2D, so the position does not change how it is heard.
    PlayClipAtPoint(ac, point, volume, 10.0f, 250.0f, 93, 0.0f, groupName);
  }

  /// <summary>
  /// Plays a clip at the desired point, calls the other PlayClipAtPoint function with an identity for its rotation.
  /// </summary>
  /// <param name="ac">The clip to play</param>
  /// <param name="point">The position for the sound to play at in world space</param>
  /// <param name="volume">The volume to play this clip at</param>
  /// <param name="minDistance">The minimum distance to play this clip at - within this distance the clip will play all at this volume</param>
  /// <param name="maxDistance">The largest distance to play the clip at</param>
  /// <param name="spread">How spread out the sound is</param>
  /// <param name="panLevel">How much panning should be applied to the sound. A value of 1 means it's acting fully 3D</param>
  /// <param name="groupName">The group to play the sound in</param>
  public static void PlayClipAtPoint(AudioClip ac, Vector3 point, float volume = 1, float minDistance = 10.0f, float maxDistance = 250.0f, float spread = 93, float panLevel = 1, string groupName = "global")
  {
    PlayClipAtPoint(ac, point, Quaternion.identity, volume, minDistance, maxDistance, spread, panLevel, groupName);
  }

    /// <summary>
    /// Plays a clip at the desired point and rotation.
    /// </summary>
    /// <param name="ac">The clip to play</param>
    /// <param name="point">The position for the sound to play at in world space</param>
    /// <param name="rotation">The orientation of the audio source</param>
    /// <param name="volume">The volume to play this clip at</param>
    /// <param name="minDistance">The minimum distance to play this clip at - within this distance the clip will play all at this volume</param>
    /// <param name="maxDistance">The largest distance to play the clip at</param>
    /// <param name="spread">How spread out the sound is</param>
    /// <param name="panLevel">How much panning should be applied to the sound. A value of 1 means it's acting fully 3D</param>
    /// <param name="groupName">The group to play the sound in</param>
    public static void PlayClipAtPoint(AudioClip ac, Vector3 point, Quaternion rotation, float volume = 1, float minDistance = 10.0f, float maxDistance = 250.0f, float spread = 93, float panLevel = 1, string groupName = "global")
    {
        // Only creates sources in play mode, so edit-mode calls do nothing.
        if (!Application.isPlaying) { return; }
        if (ac == null)
        {
            Debug.LogWarning("Attempted to play a null audio clip.");
            return;
        }

        GameObject gameObject = new GameObject("TemporaryAudioSource(" + ac.name + ")");
        gameObject.transform.position = point;
        gameObject.transform.rotation = rotation;

        // Final volume is the requested volume times the group volume, so 0.5 in a group at 0.8
        // plays at 0.4; the SoundGroup added below applies the group volume.
        AudioSource audioSource = gameObject.AddComponent<AudioSource>();
        // Must run before the settings below, which overwrite its volume, distances, spread and
        // spatial blend.
        ConfigureAudioSource(audioSource);
        audioSource.volume = volume;
        audioSource.minDistance = minDistance;
        audioSource.maxDistance = maxDistance;
        audioSource.clip = ac;
        audioSource.playOnAwake = false;
        audioSource.loop = false;
        audioSource.spread = spread;
        audioSource.spatialBlend = panLevel;

        // Adding this makes the object clean itself up when playback ends and puts it in the
        // registry.
        gameObject.AddComponent<GlobalCustomSound>();
        SoundGroup group = gameObject.AddComponent<SoundGroup>();
        group.groupName = groupName;
        // Stop checks are turned off in the group because GlobalCustomSound already destroys the
        // object.
        group.checkForStopped = false;
        group.RegisterGroup();

        // Playback goes through the group, so the group decides how the source is started.
        group.Play();
    }

    /// <summary>
    /// Stops all playing sounds
    /// </summary>
    public static void StopAllSounds()
    {
        // Only stops sources; the objects then destroy themselves on their next Update.
        for(int i = 0; i < s_sounds.Count; i++)
        {
            GlobalCustomSound sound = s_sounds[i];
            if(sound.GetComponent<AudioSource>().isPlaying)
            {
                sound.GetComponent<AudioSource>().Stop();
            }
        }
    }

  /// <summary>
  /// Sets up the desired audio source with the same settings as unity audio sources.
  /// </summary>
  /// <param name="source">The source to configure</param>
  private static void ConfigureAudioSource(AudioSource source)
  {
    // Base settings; the caller sets volume, distances, spread and spatial blend again afterwards.
    source.priority = 128;
    // Unity caps AudioSource volume at 1, so this value is clamped.
    source.volume = 2;
    source.pitch = 1;
    source.dopplerLevel = 0;
    source.spatialBlend = 1; //Fully 3D spatial sound
    source.rolloffMode = AudioRolloffMode.Linear;
    source.minDistance = 100; //Distances need to be really big so it doesn't fade away too fast
    source.maxDistance = 300;
    source.spread = 93;
  }
}
