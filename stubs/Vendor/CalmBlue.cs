// Stand-in for the Bluetooth LE device library (namespace CalmBlue): the list of known devices and the events
// raised when a device is detected, connects, disconnects or is removed. There is no radio: a test or the start
// program drives a device through the BLE.Simulate* calls, which update the list and raise the events.
using System;
using System.Collections.Generic;

namespace CalmBlue
{
	public enum BLEDeviceType
	{
		PenDevice,
		OtherReader,
	}

	public class BLEDevice
	{
		public BLEDevice(BLEDeviceType deviceType)
		{
			DeviceType = deviceType;
		}

		public BLEDeviceType DeviceType { get; private set; }
		public bool IsConnected { get; internal set; }
	}

	public static class BLE
	{
		static readonly List<BLEDevice> devices = new List<BLEDevice>();

		public static event Action<BLEDevice> DeviceDetected;
		public static event Action<BLEDevice> DeviceConnected;
		public static event Action<BLEDevice> DeviceDisconnected;
		public static event Action<BLEDevice> DeviceRemoved;

		// The devices detected and not removed, connected or not.
		public static BLEDevice[] GetDeviceList()
		{
			return devices.ToArray();
		}

		// Stand-in: the device came in range (not connected).
		public static void SimulateDetect(BLEDevice device)
		{
			if (!devices.Contains(device))
			{
				devices.Add(device);
			}
			if (DeviceDetected != null)
			{
				DeviceDetected(device);
			}
		}

		// Stand-in: the device connected (it is detected first if it was not known).
		public static void SimulateConnect(BLEDevice device)
		{
			if (!devices.Contains(device))
			{
				devices.Add(device);
			}
			device.IsConnected = true;
			if (DeviceConnected != null)
			{
				DeviceConnected(device);
			}
		}

		// Stand-in: the device disconnected but is still known.
		public static void SimulateDisconnect(BLEDevice device)
		{
			device.IsConnected = false;
			if (DeviceDisconnected != null)
			{
				DeviceDisconnected(device);
			}
		}

		// Stand-in: the device is gone (out of range or switched off).
		public static void SimulateRemove(BLEDevice device)
		{
			devices.Remove(device);
			device.IsConnected = false;
			if (DeviceRemoved != null)
			{
				DeviceRemoved(device);
			}
		}
	}
}
