using System;
using UnityEngine;

/// <summary>
/// Tells the quality level of this device: a device model listed in devices gets its level, any
/// other device is rated by its memory size.
/// </summary>
[Serializable]
public class DeviceQualityLookup
{
	public enum QualityLevel
	{
		Low,
		Medium,
		High
	}

	[Serializable]
	public class DeviceEntry
	{
		/// <summary>
		/// Matched against the start of SystemInfo.deviceModel, ignoring case.
		/// </summary>
		public string deviceModel = string.Empty;
		public QualityLevel level;
	}

	public DeviceEntry[] devices = new DeviceEntry[0];
	/// <summary>
	/// System memory in MB from which a device counts as medium or high.
	/// </summary>
	public int mediumMemorySize = 1024;
	public int highMemorySize = 2048;

	public QualityLevel GetQualityLevel()
	{
		string model = SystemInfo.deviceModel;
		if (!string.IsNullOrEmpty(model))
		{
			for (int i = 0; i < devices.Length; i++)
			{
				if (devices[i] != null && devices[i].deviceModel.Length > 0
				 && model.StartsWith(devices[i].deviceModel, StringComparison.OrdinalIgnoreCase))
				{
					return devices[i].level;
				}
			}
		}

		int memory = SystemInfo.systemMemorySize;
		if (memory >= highMemorySize)
		{
			return QualityLevel.High;
		}
		if (memory >= mediumMemorySize)
		{
			return QualityLevel.Medium;
		}
		return QualityLevel.Low;
	}
}
