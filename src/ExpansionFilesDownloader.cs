/*
 * Drives the status text and progress bar shown while expansion files are prepared. Status
 * messages are localization keys that are run through Localization.LT before display. Error
 * messages join a numeric code with a localized text. The static flags are shared by all instances
 * and read through the static properties. Start hides both dialog windows, so they begin hidden.
 */
using UnityEngine;

/// <summary>
/// Expansion files downloader, only for Android.
/// </summary>
public class ExpansionFilesDownloader : MonoBehaviour
{
	// ====================================================================
	// internal fields and constants

	private const string SPLASH_UPDATES			= "SPLASH_UPDATES";
	private const string SPLASH_DOWNLOADING		= "SPLASH_DOWNLOADING";
	private const string SPLASH_LOADING			= "SPLASH_LOADING";
	
	// ====================================================================
	// error string constants
	
	private const string ERROR_ERROR			= "ERROR_ERROR";
	
	/// <summary>
	/// Each error code is paired with the localization key that follows it.
	/// </summary>
	private const int ERROR_EXTERNAL_CODE		= 1;
	private const string ERROR_EXTERNAL_TEXT 	= "ERROR_NO_EXTERNAL_STORAGE";
	
	private const int ERROR_CACHE_CODE			= 2;
	private const string ERROR_CACHE_TEXT 		= "ERROR_FAILED_LOAD_CACHE";
	
	private const int ERROR_FULL_SDCARD_CODE	= 3;
	private const string ERROR_FULL_SDCARD_TEXT = "ERROR_FULL_SDCARD";
	
	private const int ERROR_UNAVAILABLE_SDCARD_CODE	= 4;
	private const string ERROR_UNAVAILABLE_SDCARD_TEXT = "ERROR_UNAVAILABLE_SDCARD";
	
	private const int ERROR_ROAMING_CODE		= 5;
	private const string ERROR_ROAMING_TEXT		= "ERROR_ROAMING";
	
	// ====================================================================
	// inspector fields

	[SerializeField]
	private BadaTextMesh statusText;
	
	[SerializeField]
	private ProgressBar progressBar;
	
	[SerializeField] 
	private GUIWindow updateWindow;
	
	[SerializeField]
	private GUIWindow cellularWindow;
	
	// ====================================================================
	// implicit fields
	
	private static bool 	readyToStart = true;
	/// <summary>
	/// readyToStart starts true and the other three flags start false.
	/// </summary>
	private static bool 	downloading = false;
	private static bool 	failedDownload = false;
	private static bool 	canQuit = false;
	
	// ====================================================================
	// logic
	
	private void Start()
	{
		updateWindow.gameObject.SetActive(false);
		cellularWindow.gameObject.SetActive(false);				
	}
	
	// ====================================================================
	// static accessor
	
	/// <summary>
	/// Gets the expansion files are ready for use.
	/// </summary>
	public static bool Ready { get { return readyToStart; } }
	
	/// <summary>
	/// Gets the expansions files are currently downloading.
	/// </summary>
	public static bool Downloading { get { return downloading; } }
	
	/// <summary>
	/// Gets the expansions flag failed download.
	/// </summary>
	public static bool FailedDownload { get { return failedDownload; } }
	
	/// <summary>
	/// Gets a value indicating whether this instance can quit.
	/// </summary>
	public static bool CanQuit { get { return canQuit; } }
	
	// ====================================================================
	// methods: logic
	
	private void SetStatusError(int errorCode, string errorText)
	{
		// For example, code 3 with the full-card key gives the localized error word, then "#3: ",
		// then the localized full-card text.
		string text = string.Format("{0} #{1}: {2}", Localization.LT(ERROR_ERROR),
			errorCode, Localization.LT(errorText));
		
		 SetStatus(text);
	}
	
	private void SetStatusLocalized(string text)
	{
		string localized = Localization.LT(text);
		SetStatus(localized);
	}
	
	private void SetStatus(string text)
	{
		statusText.text = text;
		// The mesh is rebuilt so the new text actually appears on screen.
		statusText.RegenerateMesh();
	}
	
	private void UpdateProgress(float percentage, bool instant = false)
	{
		progressBar.SetProgress(percentage);
		
		if (instant)
		{
			// With instant set, the bar jumps to the new value instead of moving towards it.
			progressBar.SetCurrentToTarget();
		}
	}
	
	private void StartProgress()
	{
		// The bar is reset before it is shown, so it appears empty.
		progressBar.ResetProgress();
		progressBar.Show();
	}
	
	private void ResetProgress()
	{
		progressBar.ResetProgress();
	}
	
	private void CancelProgress()
	{
		progressBar.Hide();
	}
}
