using UnityEngine;

/// <summary>
/// This class should be used to access global variable settings that are settable within the game. Things like if the game
/// is in cinematic mode, if user is possessing controls for the character, etc.
/// </summary>
public static class GameSettings
{
    /// <summary>
    /// If this setting is true the game is in cinematic mode. In cinematic mode controls are generally disabled.
    /// </summary>
    public static bool CinematicMode = false;

    /// <summary>
    /// If true, the players character's absolute movement is limited to some small distance. This is useful during challenges where 
    /// you want to guide a player's charactrer to relative objects, without the screen dragging behind, or other strange behaviors.
    /// </summary>
    public static bool LimitPlayerMovement = false;

    /// <summary>
    /// What is the currently selected CameraModes? This may egenerally be overridden by environments or objects that enforce a certain
    /// environment
    /// </summary>
    public static CameraMode CameraSetting = CameraMode.RAIL;

    /// <summary>
    /// What is the current groundmask of the game being played. This is used for anything that may need to know what counts as ground.
    /// It is usually specified either in the GameMaster on the global settings, in the level, or by the player.
    /// </summary>
    public static LayerMask GroundMask = -1; // should allow you to check for anything

    /// <summary>
    /// Is the narrative voice for the game enabled?
    /// </summary>
    public static bool UseNarrativeVoice = true;

    /// <summary>
    /// The volume setting for the narrative voice of the game (on a scale of 0 - muted to 1 - full volume)
    /// </summary>
    public static float NarrativeVoiceVolume = 1; // 0-1

    /// <summary>
    /// The different camera modes that may be used.
    /// </summary>
    public enum CameraMode
    {
        /// <summary>
        /// Explicit values keep the numbers stable if the enum is ever stored or compared as an
        /// integer.
        /// </summary>
        FREE = 0,
        ZONES = 1,
        SET_POINT = 2,
        RAIL = 3,
        TRACK = 4,
        ZOO = 5
    }
    
    /// <summary>
    /// Reload all the settings from the app level plugins
    /// </summary>
    public static void Reload()
    {
      // Defaults are used when no value was saved yet: voice on at full volume.
      GameSettings.UseNarrativeVoice = PlayerPrefs.GetInt("NarrativeVoice", 1) > 0;
      // Clamped so a stored value out of range cannot push the volume below 0 or above 1.
      GameSettings.NarrativeVoiceVolume = Mathf.Clamp01(PlayerPrefs.GetFloat("NarrativeVoiceVolume", 1.0f));
    }

    /// <summary>
    /// Save the app level settings.
    /// </summary>
    public static void Save()
    {
      // Stored as an int because PlayerPrefs has no bool type; Reload reads it back as greater
      // than zero.
      PlayerPrefs.SetInt("NarrativeVoice", GameSettings.UseNarrativeVoice ? 1 : 0);
      PlayerPrefs.SetFloat("NarrativeVoiceVolume", GameSettings.NarrativeVoiceVolume);
      // Forces the prefs to disk now rather than waiting for a normal shutdown.
      PlayerPrefs.Save();
    }
}
