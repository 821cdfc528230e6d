/*
 * Runs the first scene: waits for PatchManager to finish, then takes one of three paths. Offline,
 * it moves to nextScene if play is allowed. When the app is out of date, it opens the update URL
 * after 10 s. Otherwise it downloads into the cache each needed bundle whose current version is
 * missing, then loads nextScene. Bundle names come from PatchManager's prefix list filtered by
 * neededBundles, and Update shows the progress of the active download with its place in the count.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class Precacher : MonoBehaviour
{
    // This class handles the "startup" scene that loads assets into the cache

    public TextMesh statusText;
    public TextMesh subStatusText;

    public string nextScene = "scene_name";
    public string[] neededBundles;

    int bundlesToPrecache;
    int bundlesPrecached;

    /// <summary>
    /// Non-null only while a bundle download is in flight; Update reads it for the progress text.
    /// </summary>
    WWW currentDownload;

    /// <summary>
    /// Reading PatchManager.Instance creates the manager if none exists, which starts its version
    /// check.
    /// </summary>
    IEnumerator Start()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        if (statusText != null) {
	    statusText.text = "Looking for updates...";
	}

        if (subStatusText != null) {
            subStatusText.text = string.Empty;
        }

        // Polls once per frame until versions are parsed or the game is offline.
        while (!PatchManager.Instance.IsDone)
        {
            yield return null;
        }

        CheckIfUpToDate();
    }

    void Update() {
        if (subStatusText != null) {
	    string newText = string.Empty;
	    if (currentDownload != null) {
	        int percent = Mathf.FloorToInt(currentDownload.progress * 100f);
	        // Example: 42 percent through the second of three bundles reads 42 % (2 of 3).
	        newText = percent + " % (" + (bundlesPrecached + 1) + " of " + bundlesToPrecache + ")";
            }

            // The text is assigned only when it changes.
            if (subStatusText.text != newText) {
                subStatusText.text = newText;
            }
        }
    }

    void CheckIfUpToDate()
    {
        if (PatchManager.Instance.IsPlayingOffline)
        {
            if (PatchManager.Instance.CanPlay)
            {
                Debug.Log("Playing in offline mode.");

                if (statusText != null) {
                    statusText.text = "You are about to play offline!";
                }

                StartCoroutine(MoveToNextScene());
            }
            else
            {
                Debug.Log("Unable to play in offline mode.");

                if (statusText != null) {
                    statusText.text = "The application needs internet access\nto download necessary resources\nto play the game.";
                }
            }
        }
        else if (PatchManager.Instance.UpToDate)
        {
            Debug.Log("Application is up to date, looking for updates...");
            StartCoroutine(Precache());
        }
        else
        {
            Debug.Log("Application is not up to date.");

            if (statusText != null) {
                statusText.text = "The application is not up to date.\nRedirecting to update in 10 seconds...";
            }
        
            StartCoroutine(GoToUpdateUrl(10f));
        }
    }

    IEnumerator GoToUpdateUrl(float waitSecs)
    {
        yield return new WaitForSeconds(waitSecs);

        if (statusText != null) {
            statusText.text = "Redirecting to update...";
        }

        Application.OpenURL(PatchManager.UpdateURL);
    }

    IEnumerator MoveToNextScene()
    {
        yield return SceneManager.LoadSceneAsync(nextScene);
    }

    IEnumerator Precache()
    {
        if (statusText != null) {
	    statusText.text = "Waiting for cache...";
	}

        // Cache queries and downloads wait until the cache reports ready.
        while (!Caching.ready)
        {
            yield return null;
        }

        if (statusText != null) {
            statusText.text = "Looking for updates...";
        }

        bundlesToPrecache = 0;
        bundlesPrecached = 0;

        // Count the number of total bundles not cached
        IEnumerable<string> bundleEnumerator = PatchManager.Instance.GetAssetBundlePrefixes();
        foreach (string prefix in bundleEnumerator)
        {
	    if (neededBundles.Contains(prefix)) {
		    string url = PatchManager.Instance.GetAssetBundleURL(prefix);
		    Hash128 version = PatchManager.Instance.GetVersion(prefix);

		    // Only bundles whose current version is not cached are counted, so the total matches
		    // the downloads below.
		    if (!Caching.IsVersionCached(url, version))
		    {
			bundlesToPrecache++;
		    }
		}
        }

        // Perform the precaching
        bundleEnumerator = PatchManager.Instance.GetAssetBundlePrefixes();
        foreach (string assetPrefix in bundleEnumerator)
        {
	    if (neededBundles.Contains(assetPrefix)) {
		    string url = PatchManager.Instance.GetAssetBundleURL(assetPrefix);
		    Hash128 version = PatchManager.Instance.GetVersion(assetPrefix);
		    uint crc = PatchManager.Instance.GetCrc(assetPrefix);

		    // Readiness is checked again before each bundle because the cache can become not ready
		    // between downloads.
		    if (!Caching.ready && statusText != null) {
		    	statusText.text = "Waiting for cache...";
		    }

		    while (!Caching.ready)
		    {
		    	yield return null;
		    }

		    if (!Caching.IsVersionCached(url, version))
		    {
		    	if (statusText != null) {
		    		statusText.text = "Downloading " + assetPrefix;
		    	}

		    	// The cached copy is keyed by URL and version hash, and the download is checked
		    	// against the CRC.
		    	currentDownload = WWW.LoadFromCacheOrDownload(url, version, crc);
		    	yield return currentDownload;

		    	if (!string.IsNullOrEmpty(currentDownload.error))
		    	{
		    	    Debug.LogError("Unable to download asset bundle: " + currentDownload.error);
		    	    // An error ends the loop; the steps after it still run.
		    	    break;
		    	}

		    	// Refreshes the cached entry's last-used time so cache cleanup keeps it.
		    	Caching.MarkAsUsed(url, version);

			// Unload(false) frees the bundle but not assets loaded from it; only the Shared bundle
			// stays loaded.
			if (assetPrefix != "Shared") {
		    	    currentDownload.assetBundle.Unload(false);
			}

		    	currentDownload = null;
		    	// Feeds the count shown by Update.
		    	bundlesPrecached++;
		    } else {
		    	Caching.MarkAsUsed(url, version);
		    }
		}
        }

        if (statusText != null) {
            statusText.text = "Ready to play!";
        }

        // Waits one frame so the final status text is shown before the scene load begins.
        yield return null;
        StartCoroutine(MoveToNextScene());
    }
}
