/*
 * Returns one of the assigned tracks at random, or null when none are assigned.
 */
using UnityEngine;

public class PathConnector : MonoBehaviour {

	public Track [] paths;

	public Track GetRandomPath() {
		if (paths.Length > 1) {
			return paths[Random.Range(0, paths.Length)];
		}
		else if (paths.Length == 1) {
			return paths[0];
		} else {
			return null;
		}
	}

}
