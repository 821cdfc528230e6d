using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scene table of the scene groups each action area needs: its own group and the groups of the
/// areas next to it. Every enabled AreaManager is searched, so each part of the world can carry the
/// entries of its own areas. Areas are matched by name: the map area name or the action area's
/// GameObject name.
/// </summary>
public class AreaManager : MonoBehaviour
{
	[Serializable]
	public class AreaInfo
	{
		public string areaName = string.Empty;
		public string sceneGroup = string.Empty;
		public string nextSceneGroup = string.Empty;
		public string previousSceneGroup = string.Empty;
	}

	private static List<AreaManager> managers = new List<AreaManager>();

	public AreaInfo[] areas = new AreaInfo[0];

	void OnEnable()
	{
		if (!managers.Contains(this))
		{
			managers.Add(this);
		}
	}

	void OnDisable()
	{
		managers.Remove(this);
	}

	/// <summary>
	/// Returns null when no enabled manager lists the area.
	/// </summary>
	public static AreaInfo GetAreaInfo(string areaName)
	{
		if (string.IsNullOrEmpty(areaName))
		{
			return null;
		}

		for (int i = 0; i < managers.Count; i++)
		{
			AreaInfo[] entries = managers[i].areas;
			for (int j = 0; j < entries.Length; j++)
			{
				if (entries[j] != null && entries[j].areaName == areaName)
				{
					return entries[j];
				}
			}
		}

		return null;
	}

	public static AreaInfo GetAreaInfo(PlayerActionArea area)
	{
		if (area == null)
		{
			return null;
		}

		return GetAreaInfo(area.name);
	}
}
