using UnityEngine;

/// <summary>
/// Where Transform.Search(LookupOption, string) looks.
/// </summary>
public enum LookupOption
{
	/// <summary>
	/// Every descendant, depth first.
	/// </summary>
	AtChildren,

	/// <summary>
	/// The immediate children only.
	/// </summary>
	AtDirectChildren
}

/// <summary>
/// Child lookup by name, and ground rays that do not hit the caster itself.
/// </summary>
public static class TransformExtensions
{
	/// <summary>
	/// Depth-first search by exact name that includes the transform itself; null when none is
	/// found.
	/// </summary>
	public static Transform Search(this Transform transform, string name)
	{
		return Utility.FindChildRecursive(transform, name);
	}

	/// <summary>
	/// Like Search(name), but at most depth levels below the transform; depth 1 looks at the
	/// transform and its immediate children.
	/// </summary>
	public static Transform Search(this Transform transform, string name, int depth)
	{
		if (transform.name == name)
		{
			return transform;
		}

		if (depth <= 0)
		{
			return null;
		}

		for (int i = 0; i < transform.childCount; ++i)
		{
			Transform child = Search(transform.GetChild(i), name, depth - 1);
			if (child != null)
			{
				return child;
			}
		}

		return null;
	}

	/// <summary>
	/// Searches below the transform, not the transform itself; null when none is found.
	/// </summary>
	public static Transform Search(this Transform transform, LookupOption option, string name)
	{
		for (int i = 0; i < transform.childCount; ++i)
		{
			Transform child = transform.GetChild(i);
			Transform found = (option == LookupOption.AtDirectChildren) ?
				((child.name == name) ? child : null) :
				Utility.FindChildRecursive(child, name);
			if (found != null)
			{
				return found;
			}
		}

		return null;
	}

	/// <summary>
	/// Casts straight down from origin over distance and returns the nearest solid hit on mask
	/// that is not a collider of the transform or its children, so a unit never stands on itself.
	/// </summary>
	internal static bool RaycastGround(this Transform self, Vector3 origin, float distance, int mask, out RaycastHit groundHit)
	{
		RaycastHit[] hits = Physics.RaycastAll(new Ray(origin, Vector3.down), distance, mask, QueryTriggerInteraction.Ignore);
		bool found = false;
		groundHit = new RaycastHit();
		for (int i = 0; i < hits.Length; ++i)
		{
			if ((!found || hits[i].distance < groundHit.distance) && !IsPartOf(hits[i].collider.transform, self))
			{
				groundHit = hits[i];
				found = true;
			}
		}

		return found;
	}

	private static bool IsPartOf(Transform transform, Transform root)
	{
		for (Transform t = transform; t != null; t = t.parent)
		{
			if (t == root)
			{
				return true;
			}
		}

		return false;
	}
}
