using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Filters for arrays of game objects, such as the ones FindGameObjectsWithTag returns.
/// </summary>
public static class GameObjectExtensions
{
	/// <summary>
	/// The objects whose position is within range of from and in front of the camera inside its
	/// view.
	/// </summary>
	public static GameObject[] GetWithinRangeAndView(this GameObject[] objects, Camera camera, Vector3 from, float range)
	{
		List<GameObject> result = new List<GameObject>();
		float rangeSqr = range * range;
		for (int i = 0; i < objects.Length; ++i)
		{
			GameObject go = objects[i];
			Vector3 position = go.transform.position;
			if ((position - from).sqrMagnitude > rangeSqr)
			{
				continue;
			}

			Vector3 viewportPoint = camera.WorldToViewportPoint(position);
			if (viewportPoint.z > 0f && viewportPoint.x >= 0f && viewportPoint.x <= 1f && viewportPoint.y >= 0f && viewportPoint.y <= 1f)
			{
				result.Add(go);
			}
		}

		return result.ToArray();
	}

	/// <summary>
	/// The objects other than except, in the same order.
	/// </summary>
	public static GameObject[] GetAllExcept(this GameObject[] objects, GameObject except)
	{
		List<GameObject> result = new List<GameObject>();
		for (int i = 0; i < objects.Length; ++i)
		{
			if (objects[i] != except)
			{
				result.Add(objects[i]);
			}
		}

		return result.ToArray();
	}
}
