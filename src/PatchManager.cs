/*
 * Checks a patch server for the current app and asset versions and records a hash and CRC for each
 * bundle, for later asset-bundle downloads. A lazily created instance that persists across scenes
 * calls Reconnect on Start. With no network it goes offline; otherwise the Download coroutine
 * fetches app.version, then assets.version from the chosen asset-version folder, retrying with a
 * growing delay while the assets list is missing. Callers poll IsDone, UpToDate, IsPlayingOffline
 * and CanPlay to decide what to do next, and lookups by bundle prefix return defaults for unknown
 * prefixes.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class PatchManager : MonoBehaviour
{
    public const int AppVersion = 45;

    private const string DefaultPatchURL = "https://release.patches.example/storytime/";
    // The patch server; a run or test points it at a server on this machine.
    public static string PatchURL = DefaultPatchURL;
    public const string UpdateURL = "https://play.google.com/store/apps/details?id=com.example.storytime";

    /// <summary>
    /// Each failed round adds 3 s to the wait, capped at 30 s: 3, 6, 9 and so on up to 30, then 30
    /// again.
    /// </summary>
    const float MaxRetryDelay = 30f; // Max delay before downloading again
    const float RetryDelayIncrease = 3f;

    float retryDelay = 0f;

    bool downloadedAppVersion = false;
    bool downloadedAssetsVersion = false;

    /// <summary>
    /// Stays at -1 until app.version names an asset version for this exact app version.
    /// </summary>
    int assetsVersion = -1;

    /// <summary>
    /// The platform name selects the matching app.version line and is also the suffix of bundle
    /// filenames.
    /// </summary>
    static readonly string AppType = Application.platform.ToString();

    List<string> prefixes = new List<string>();
    Dictionary<string, Hash128> versions = new Dictionary<string, Hash128>();
    Dictionary<string, uint> crcs = new Dictionary<string, uint>();

    public bool UpToDate { get; private set; }
    /// <summary>
    /// True once both files have parsed or as soon as the game is offline.
    /// </summary>
    public bool IsDone { get { return downloadedAppVersion && downloadedAssetsVersion || IsPlayingOffline; } }
    public bool IsPlayingOffline { get; private set; }
    public bool CanPlay { get; private set; }

    static PatchManager instance = null;

    public static PatchManager Instance
    {
        get
        {
            // Created on first access when none exists; the new object's Start then calls
            // Reconnect.
            if (instance == null)
            {
                GameObject obj = new GameObject("_PatchManager", typeof(PatchManager));
                instance = obj.GetComponent<PatchManager>();
            }

            return instance;
        }
    }

    #region MonoBehaviour methods
    void Start()
    {
        Debug.Log("App version: " + AppVersion);
        // Keeps the manager and its parsed versions across scene loads.
        DontDestroyOnLoad(this.gameObject);

        UpToDate = false;
        IsPlayingOffline = false;
        CanPlay = false;

        Reconnect();
    }
    #endregion

    #region Private methods
    bool CanPlayOffline() {
        return true;
    }
    #endregion

    #region Public methods
    public string GetAssetBundleURL(string key)
    {
        // Example: on Android, key Shared with asset version 7 gives PatchURL followed by
        // 7/Shared-Android.unity3d.
        return PatchURL + assetsVersion + "/" + GetAssetBundleFilename(key);
    }

    public string GetAssetBundleFilename(string key)
    {
        return string.Format("{0}-{1}.unity3d", key, AppType);
    }

    public IEnumerable<string> GetAssetBundlePrefixes()
    {
        return prefixes;
    }

    /// <summary>
    /// Returns the default hash when the key was not in assets.version.
    /// </summary>
    public Hash128 GetVersion(string key)
    {
        Hash128 result;
        if (versions.TryGetValue(key, out result))
        {
            // There is a version number for this key
            return result;
        }

        return default(Hash128);
    }

    /// <summary>
    /// Returns 0 when the key was not in assets.version.
    /// </summary>
    public uint GetCrc(string key)
    {
        uint result;
        if (crcs.TryGetValue(key, out result))
        {
            // There is a crc for this key
            return result;
        }

        return 0;
    }

    public void Reconnect()
    {
        // Does nothing once both files have been downloaded.
        if (!downloadedAppVersion || !downloadedAssetsVersion)
        {
            // With no reachable network, offline mode is set at once and no request is made.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                IsPlayingOffline = true;
                CanPlay = CanPlayOffline();
            }
            else
            {
                CanPlay = false;
                StartCoroutine(Download());
            }
        }
    }
    #endregion

    #region Download methods
    IEnumerator Download()
    {
        // Each round starts online; the download steps set the offline flag again if a file is
        // invalid.
        IsPlayingOffline = false;
        CanPlay = false;

        if (!downloadedAppVersion)
        {
            yield return StartCoroutine(DownloadAppVersion());
        }

        // The asset-version folder is known only after app.version has parsed, so this step waits
        // for it.
        if (!IsPlayingOffline && downloadedAppVersion && !downloadedAssetsVersion)
        {
            yield return StartCoroutine(DownloadAssetsVersion());
        }

        if (downloadedAppVersion && downloadedAssetsVersion)
        {
            CanPlay = true;
        }

        // A missing assets list while still online, for example after an empty response, schedules
        // another round; the new coroutine starts while this one runs on to its end.
        if (!IsPlayingOffline && !downloadedAssetsVersion)
        {
            retryDelay += RetryDelayIncrease;
            if (retryDelay > MaxRetryDelay)
            {
                retryDelay = MaxRetryDelay;
            }

            yield return new WaitForSeconds(retryDelay);
            StartCoroutine(Download());
        }

        if (IsPlayingOffline)
        {
            CanPlay = CanPlayOffline();
        }
    }
    IEnumerator DownloadAppVersion()
    {
        WWW download = new WWW(PatchURL + "app.version");
        yield return download;

        string downloadText = download.text;
        // An empty body leaves every flag unchanged, which leads to a retry.
        if (!string.IsNullOrEmpty(downloadText))
        {
            using (StringReader reader = new StringReader(downloadText))
            {
                string line = reader.ReadLine();
                // The first line must be exactly AppVersion; any other header switches to offline
                // mode.
                if (line == "AppVersion")
                {
                    UpToDate = true;
                    assetsVersion = -1;

                    bool gotAppType = false;

                    while ((line = reader.ReadLine()) != null)
                    {
                        string[] split = line.Split(' ');
    
                        // Data lines are type, app version and asset version separated by single
                        // spaces; shorter lines are skipped, and int.Parse throws on a non-numeric
                        // field.
                        if (split.Length >= 3)
                        {
                            string appType = split[0].ToLower();

                            if (appType == AppType.ToLower())
                            {
                                gotAppType = true;


                                int appVersion = int.Parse(split[1]);
                                if (appVersion > AppVersion)
                                {
                                    UpToDate = false;
                                }

                                int version = int.Parse(split[2]);
                                // Example: lines android 45 3 and android 45 5 with AppVersion 45
                                // give assetsVersion 5, while android 46 6 marks the app out of
                                // date and leaves it unchanged.
                                if (version > assetsVersion && appVersion == AppVersion)
                                {
                                    assetsVersion = version;
                                }
                            }
                        }
                    }
                    downloadedAppVersion = true;

                    if (gotAppType)
                    {
                        Debug.Log("[PatchManager] app.version downloaded and parsed!");
                    }
                    else
                    {
                        // Assume we are done here and stop trying to download the asset bundle
                        downloadedAssetsVersion = true;
                        Debug.LogError(string.Format("[PatchManager] Unable to find app type [{0}] in app.version!", AppType));
                    }
                }
                else
                {
                    IsPlayingOffline = true;
                    Debug.LogError("[PatchManager] app.version is not valid!");
                }
            }
        }
    }
    IEnumerator DownloadAssetsVersion()
    {
        // Fetched from the folder named after the asset version chosen from app.version.
        WWW download = new WWW(PatchURL + assetsVersion + "/assets.version");
        yield return download;

        string downloadText = download.text;
        if (!string.IsNullOrEmpty(downloadText))
        {
            using (StringReader reader = new StringReader(downloadText))
            {
                string line = reader.ReadLine();
                if (line == "AssetsVersion")
                {
                    // The lists are cleared only after the header checks out, so an invalid file
                    // keeps the previous entries.
                    prefixes.Clear();
                    versions.Clear();
                    crcs.Clear();

                    while ((line = reader.ReadLine()) != null)
                    {
                        string[] split = line.Split(' ');

                        if (split.Length >= 3)
                        {
                            string filename = split[0];
                            // The prefix is the filename up to its first '-', so
                            // Shared-Android.unity3d gives Shared; each filename must contain a
                            // '-'.
                            string prefix = filename.Substring(0, filename.IndexOf('-'));

                            // A repeated prefix is listed twice, but the dictionaries keep its
                            // last hash and CRC.
                            prefixes.Add(prefix);
                            versions[prefix] = Hash128.Parse(split[1]);
                            crcs[prefix] = uint.Parse(split[2]);
                        }
                    }

                    downloadedAssetsVersion = true;
                    Debug.Log("[PatchManager] assets.version downloaded and parsed!");
                }
                else
                {
                    IsPlayingOffline = true;
                    Debug.LogError("[PatchManager] assets.version is not valid!");
                }
            }
        }
    }
    #endregion
}
