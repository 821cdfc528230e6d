/*
 * Picks a fixed screen resolution once per application run, first by matching the uppercased
 * device model against hard-coded model tables and then by capping oversized screens by aspect
 * ratio. Awake runs the device checks, then always calls ResizeTooBig, and finally removes the
 * component. Both paths go through ResizeScreen, which sets the static isResized flag. Once any
 * resize has happened, every later check in any instance of this component does nothing. Only the
 * first model match in Awake applies, so the order of the checks decides which resolution a device
 * gets.
 */
using System;
using System.Linq;
using UnityEngine;



public class SetResolution
    : MonoBehaviour
{
    /// <summary>
    /// Static, so it persists across instances and scene loads for the whole run; once set, Awake
    /// skips detection and both ResizeTooBig and ResizeScreen return without effect.
    /// </summary>
    private static bool isResized = false;
    /// <summary>
    /// Each entry is matched as a substring of the uppercased device model, so an entry can be a
    /// prefix that covers several variants; entries must therefore be written in uppercase to
    /// match.
    /// </summary>
    private static string[] SamsungS6Models = new string[]{
        //S6
        "SM-G920F"
        ,"SM-G920I"
        ,"SM-G920T"
        //S6 edge
        ,"SM-G925F"
        ,"SM-G925I"
        ,"SM-G920FQ"//https://jp.global.samsungmobile.com/galaxys6/specs/G920FQBKKDI
        ,"SM-G920FD"//https://jp.global.samsungmobile.com/galaxys6/specs/G920FDBTDTI
        ,"SM-G920P"//https://jp.global.samsungmobile.com/galaxys6/specs/G920PZKSDCM
        ,"SM-G920V"//https://jp.global.samsungmobile.com/galaxys6/specs/G920VZKAVZW
        ,"SM-G920RA"//https://jp.global.samsungmobile.com/galaxys6/specs/G920RAZDI
    };
    private static string[] SamsungS5Models = new string[]{
        "SM-G9006V"
        ,"SM-G9008V"
        ,"SM-G9009D"
        ,"SM-G900A"
        ,"SM-G900D"
        ,"SM-G900F"
        ,"SM-G900H"
        ,"SM-G900I"
        ,"SM-G900J"
        ,"SM-G900K"
        ,"SM-G900M"
        ,"SM-G900P"
        ,"SM-G900R4"
        ,"SM-G900S"
        ,"SM-G900T"
        ,"SM-G900V"
        ,"SM-G900W8"
    };
    private static string[] SamsungS4Models = new string[]{
        "SHV-E30"
        ,"GT-I95"
        ,"SGH-I337"
        ,"SGH-M919"
        ,"SCH-I545"
        ,"SPH-L720"
        ,"SCH-R970"
        ,"SCH-I959"
        ,"SGH-N045"
        ,"SC-04E"
    };
    private static string[] SamsungS3Models = new string[]{
        "GT-I93"
        ,"SHV-E21"
        ,"SGH-T999"
        ,"SGH-I747"
        ,"SGH-N064"
        ,"SC-06D"
        ,"SGH-N035"
        ,"SC-03E"
        ,"SCH-J021"
        ,"SCL21"
        ,"SCH-R530"
        ,"SCH-I535"
        ,"SPH-L710"
        ,"SCH-I939"
    };
    private static string[] SamsungS2Models = new string[]{
        "GT-I91"
        ,"GT-I92"
        ,"SGH-I757"
        ,"SGH-I727"
        ,"SGH-I927"
        ,"SGH-T989"
        ,"SW11SC"
        ,"SC-02C"
        ,"SHW-M250"
        ,"SGH-I777"
        ,"SGH-I927"
        ,"SPH-D710"
        ,"SCH-R760"
    };

    private void Awake()
    {
        if (!isResized)
        {
            // Uppercasing makes the match insensitive to the reported model's casing, since every
            // table entry is already uppercase.
            string deviceName = SystemInfo.deviceModel.ToUpper();
            Debug.Log("Detected device model: " + deviceName);

            if (deviceName.Contains("NEXUS 7"))
            {
                // http://developer.android.com/about/dashboards/index.html#Screens
                // http://www.appinessweb.com/android/devices/asus/nexus7
                if (Screen.currentResolution.width < 1600)
                {
                    // Nexus 7 2012
                    Debug.Log("Detected Nexus 7 2012-version.");
                    // The two variants share a model name and are told apart by the display's
                    // native width: a width below 1600 selects the smaller target.
                    ResizeScreen(854, 480);
                }
                else
                {
                    // Nexus 7 2013
                    Debug.Log("Detected Nexus 7 2013-version.");
                    ResizeScreen(1600, 900);
                }
            }
            else if (deviceName.Contains("NEXUS 10"))
            {
                Debug.Log("Detected Nexus 10.");
                ResizeScreen(1280, 720);
            }

            // Check newer devices first, to prevent fallthrough
            else if (ContainsAny(deviceName, SamsungS6Models))
            {
                Debug.Log("Detected Samsung Galaxy S6.");
                ResizeScreen(1920, 1080);
            }
            else if (ContainsAny(deviceName, SamsungS5Models))
            {
                // http://developer.android.com/about/dashboards/index.html#Screens
                Debug.Log("Detected Samsung Galaxy S5.");
                ResizeScreen(1920, 1080);
            }
            else if (ContainsAny(deviceName, SamsungS4Models))
            {
                // http://developer.android.com/about/dashboards/index.html#Screens
                Debug.Log("Detected Samsung Galaxy S4.");
                ResizeScreen(1920, 1080);
            }
            else if (ContainsAny(deviceName, SamsungS3Models))
            {
                Debug.Log("Detected Samsung Galaxy S3.");
                ResizeScreen(1280, 720);
            }
            else if (ContainsAny(deviceName, SamsungS2Models))
            {
                Debug.Log("Detected Samsung Galaxy S2.");
                ResizeScreen(800, 480);
            }
        }

        // Even when the device does not need to be resized,
        // we should check if the screen size is too big or not.
        ResizeTooBig();
        // Destroys only this component, not its GameObject; the static flag keeps the decision for
        // any later instance.
        Destroy(this);
    }

    /// <summary>
    /// Returns true on the first table entry found anywhere inside the model string, and false for
    /// an empty table.
    /// </summary>
    static bool ContainsAny(string model, string[] models)
    {
        for (int i = 0; i < models.Length; ++i)
        {
            if (model.Contains(models[i]))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Caps the current window size by the nearest of three landscape ratios, each within 0.1. For
    /// 2560x1440 the ratio is 1.778, which is 16:9, and the height is over 1080, so the result is
    /// 1920x1080. For 2560x1600 the ratio is 1.6, which matches only 16:10, so the result is
    /// 1920x1200. A ratio of 1.7 lies within 0.1 of both 16:9 and 16:10, and 16:9 wins because it
    /// is checked first. A portrait 1080x1920 screen (ratio 0.5625) matches none of them and only
    /// logs a warning.
    /// </summary>
    void ResizeTooBig()
    {
        if (isResized)
        {
            return;
        }

        int width = Screen.width;
        int height = Screen.height;
        float ratio = (float)width / (float)height;

        // Round down oddly sized screens.
        if (Mathf.Abs(ratio - (4.0f / 3.0f)) <= 0.1f)
        {
            if (height > 1200)
            {
                ResizeScreen(1600, 1200);
            }
        }
        else if (Mathf.Abs(ratio - (16.0f / 9.0f)) <= 0.1f)
        {
            if (height > 1080)
            {
                ResizeScreen(1920, 1080);
            }
        }
        else if (Mathf.Abs(ratio - (16.0f / 10.0f)) <= 0.1f)
        {
            if (height > 1200)
            {
                ResizeScreen(1920, 1200);
            }
        }
        else
        {
            Debug.LogWarning("Unknown screen ratio: " + ratio + " (" + width + "x" + height + ")");
        }
    }

    /// <summary>
    /// Sets the flag before applying the resolution, so only the first call in the run takes
    /// effect.
    /// </summary>
    void ResizeScreen(int width, int height)
    {
        if (isResized == false)
        {
            isResized = true;
            Debug.Log("Resolution was fixed to " + width + "x" + height);

            //iPad2上でフルスクリーンにすると描画のバグが発生するため
            bool isFullscreen = (
                Application.platform == RuntimePlatform.IPhonePlayer
                || Application.platform == RuntimePlatform.Android
            ) ? true : Screen.fullScreen;
            // On iOS and Android fullscreen is forced on; elsewhere the current fullscreen state
            // is kept.
            Screen.SetResolution(width, height, isFullscreen);
        }
    }
}
