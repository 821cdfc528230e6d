using System;
using UnityEngine;

/// <summary>
/// Applies a device quality level: how much scene content may be streamed in at once and which
/// character shadows are used. The values are static, so scene streaming and shadows read them
/// wherever they are.
/// </summary>
[Serializable]
public class QualityManager
{
	public enum ShadowMode
	{
		NO_SHADOW,
		SIMPLE_SHADOW,
		FULL_SHADOW
	}

	[Serializable]
	public class LevelSettings
	{
		public DeviceQualityLookup.QualityLevel level;
		public int sceneBudget = 1000;
		public ShadowMode shadowMode = ShadowMode.SIMPLE_SHADOW;
	}

	public LevelSettings[] levels = new LevelSettings[]
	{
		new LevelSettings { level = DeviceQualityLookup.QualityLevel.Low, sceneBudget = 600, shadowMode = ShadowMode.SIMPLE_SHADOW },
		new LevelSettings { level = DeviceQualityLookup.QualityLevel.Medium, sceneBudget = 1000, shadowMode = ShadowMode.SIMPLE_SHADOW },
		new LevelSettings { level = DeviceQualityLookup.QualityLevel.High, sceneBudget = 1500, shadowMode = ShadowMode.FULL_SHADOW },
	};

	/// <summary>
	/// Summed cost of the scene groups that may be loaded at once.
	/// </summary>
	public static int SceneBudget { get; private set; } = 1000;

	public static ShadowMode ShadowSettings { get; private set; } = ShadowMode.SIMPLE_SHADOW;

	/// <summary>
	/// A level without an entry keeps the current values.
	/// </summary>
	public void SetDeviceLevel(DeviceQualityLookup.QualityLevel level)
	{
		for (int i = 0; i < levels.Length; i++)
		{
			if (levels[i] != null && levels[i].level == level)
			{
				SceneBudget = levels[i].sceneBudget;
				ShadowSettings = levels[i].shadowMode;
				return;
			}
		}

		Debug.LogWarning("No quality settings for level " + level);
	}
}
