/*
 * Immediate-mode debug panel that edits the narrative voice settings and saves them whenever a
 * control changes.
 */
using UnityEngine;

/// <summary>
/// Debug settings GUI.
/// </summary>
public class DebugSettingsGUI : MonoBehaviour
{
    void OnGUI()
    {
        GUILayout.BeginVertical();

        GameSettings.UseNarrativeVoice = GUILayout.Toggle(GameSettings.UseNarrativeVoice, "Use Narrative Voice");
        // The volume slider is drawn only while the voice is enabled.
        if (GameSettings.UseNarrativeVoice)
        {
            GameSettings.NarrativeVoiceVolume = GUILayout.HorizontalSlider(GameSettings.NarrativeVoiceVolume, 0f, 1f);
        }

        // GUI.changed turns true when any control above was changed during this OnGUI pass.
        if (GUI.changed)
        {
            GameSettings.Save();
        }

        GUILayout.EndVertical();
    }
}
