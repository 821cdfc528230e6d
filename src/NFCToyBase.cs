/*
 * Base for components that respond when a toy is scanned.
 */
using UnityEngine;

public abstract class NFCToyBase : MonoBehaviour
{
	public abstract void OnToyScanned();
}
