/*
 * Holds per-object touch limits for ObjectTapControl; Get returns the existing component or adds
 * one with the defaults (0 to 1000 units, exclusive).
 */
using UnityEngine;

public class ObjectTouchBehaviour : MonoBehaviour
{
	public float minTouchDistance;

	public float maxTouchDistance = 1000f;

	public bool touchExclusive = true;

	public static ObjectTouchBehaviour Get(GameObject go)
	{
		ObjectTouchBehaviour component = go.GetComponent<ObjectTouchBehaviour>();
		if (component != null)
		{
			return component;
		}
		return go.AddComponent<ObjectTouchBehaviour>();
	}

	public static ObjectTouchBehaviour Get(MonoBehaviour go)
	{
		return Get(go.gameObject);
	}
}
