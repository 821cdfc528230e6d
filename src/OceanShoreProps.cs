/*
 * Marker component with a single ignoreShores flag and no behaviour.
 */
using UnityEngine;

public class OceanShoreProps : MonoBehaviour
{
	public bool ignoreShores;
}
