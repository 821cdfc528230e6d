/*
 * Starts a check of the online toy database at Start and keeps this object alive across scene
 * loads while the check runs. Update polls the database status each frame and, once it is neither
 * checking nor downloading, logs success, failure or up-to-date and destroys the object.
 */
using UnityEngine;


public class ToyDatabaseOnlineUpdater : MonoBehaviour {

	[SerializeField] private string indexUrl = "https://s3-us-west-2.amazonaws.com/example-toy/index.json";




	public ToyDatabaseOnlineUpdater () {
	}




	private void Start () {
		this.UpdateDatabase();
	}


	private void Update () {
		Toys.OnlineToyDatabase.UpdateStatus();


		// An error is reported only when the download failed and an error is set; otherwise the
		// database counts as already current.
		if (!Toys.OnlineToyDatabase.IsCheckingForUpdates && !Toys.OnlineToyDatabase.IsDownloading) {
			if (Toys.OnlineToyDatabase.SuccessfulDownload) {
				Debug.Log( "Successfully updated the toy code database." );
			} else {
				if (Toys.OnlineToyDatabase.DownloadError != null) {
					Debug.LogError( string.Format( "Failed to download toy code database update: {0}", Toys.OnlineToyDatabase.DownloadError ) );
				} else {
					Debug.Log( "The toy code database is already up to date." );
				}
			}


			GameObject.Destroy( this.gameObject );
		}
	}




	private void UpdateDatabase () {
		// The URL must be set before CheckForUpdates is called.
		Toys.OnlineToyDatabase.IndexUrl = this.indexUrl;

		if (Toys.OnlineToyDatabase.CheckForUpdates()) {
			Debug.Log( "Checking for updates to toy code database..." );
			GameObject.DontDestroyOnLoad( this );
		} else {
			Debug.LogError( "Unable to start checking for toy code database updates because an internet connection is not available." );
		}
	}
}
