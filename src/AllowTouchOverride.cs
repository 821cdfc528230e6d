/*
 * Decides once per run whether touch is overridden and caches the result in a static status. A
 * stored non-empty cell value is checked against a token built from the device identifier. With
 * nothing stored, the status comes from whether the lost-cat story is completed. In that case the
 * token or "no" is uploaded and a sync is queued, so later runs take the stored-value path.
 */
using System.Text;
using UnityEngine;
using Utils;

public static class AllowTouchOverride
{
    /// <summary>
    /// Unknown is the enum's zero value, so the static field starts as Unknown until
    /// ShouldOverrideTouch first resolves it.
    /// </summary>
    enum OverrideTouchStatus
    {
        Unknown,

        Allowed,

        Denied
    }

	private static string OVERRIDE_ALLOW_TOUCH_KEY = "OverrideAllowTouch";

    private static string OVERRIDE_ALLOW_TOUCH_STORYBOOK_ID = "storybook1";

    private static string OVERRIDE_ALLOW_TOUCH_AREA_ID = "com.solvovex.storytime.storybook1_lostcat";

    private static string OVERRIDE_ALLOW_TOUCH_SECRET_KEY = "OVERRIDE_SECRET_KEY_PLACEHOLDER";

    private static OverrideTouchStatus overrideTouch;

    /// <summary>
    /// Each character is XORed with the key character at i modulo the key length, so the key
    /// repeats. With 5 data characters and a 3-character key, the key indexes are 0, 1, 2, 0, 1.
    /// The key must be non-empty for the modulo.
    /// </summary>
    private static string CreateEncryptedString(string data, string key)
    {
        StringBuilder sb = new StringBuilder(data.Length);
        for(int i = 0; i < data.Length; i++)
        {
            sb.Append((char)(data[i] ^ key[i % key.Length]));
        }
        return sb.ToString();
    }

    private static string GenerateOverrideSecret(string key)
    {
        string device_id = SystemInfo.deviceUniqueIdentifier;
        string encrypted = CreateEncryptedString(device_id, key);
        return encrypted;
    }

    private static OverrideTouchStatus EvaluateOverrideTouch()
    {
        bool lost_cat_was_completed = PlayerProgression.HasCompletedStory(OVERRIDE_ALLOW_TOUCH_STORYBOOK_ID, OVERRIDE_ALLOW_TOUCH_AREA_ID);
        if(!lost_cat_was_completed)
        {
            return OverrideTouchStatus.Denied;
        }

        return OverrideTouchStatus.Allowed;
    }

    /// <summary>
    /// Only the first call reads storage. Every later call returns the cached status, and nothing
    /// shown resets it. A stored value that differs from the regenerated device token, "no"
    /// included, resolves to Denied without checking story progress again.
    /// </summary>
    public static bool ShouldOverrideTouch()
    {
        if(overrideTouch == OverrideTouchStatus.Unknown)
        {
            string cell_data_string = Storage.GetCellDataString(OVERRIDE_ALLOW_TOUCH_KEY);
            // If we have the key
            if(!string.IsNullOrEmpty(cell_data_string))
            {
                string generated_string = GenerateOverrideSecret(OVERRIDE_ALLOW_TOUCH_SECRET_KEY);
                if(string.Compare(cell_data_string, generated_string) == 0)
                {
                    overrideTouch = OverrideTouchStatus.Allowed;
                }
                else
                {
                    overrideTouch = OverrideTouchStatus.Denied;
                }
            }
            else
            {
                overrideTouch = EvaluateOverrideTouch();
                if(overrideTouch == OverrideTouchStatus.Allowed)
                {
                    Storage.Upload(OVERRIDE_ALLOW_TOUCH_KEY, GenerateOverrideSecret(OVERRIDE_ALLOW_TOUCH_SECRET_KEY));
                }
                else
                {
                    Storage.Upload(OVERRIDE_ALLOW_TOUCH_KEY, "no");
                }
                Storage.QueueSynchronize();
            }
        }
        return overrideTouch == OverrideTouchStatus.Allowed;
    }
}
