using UnityEngine;

/// <summary>
/// Lets a scene handle a scanned toy and decide if the standard spawn still follows.
/// </summary>
public abstract class ToyManagerInterface : MonoBehaviour {
	// Return whether or not the toy manager should do a standard spawn once this delegate returns.
	public abstract void OnNFCToyScanned(ToySpawnManager.NFCToyType toy, out bool doStandardSpawn);
}
