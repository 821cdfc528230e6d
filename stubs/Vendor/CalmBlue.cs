// Stand-in for the Bluetooth LE device library (namespace CalmBlue): the list of known devices and the events
// raised when a device is detected, connects, disconnects or is removed. There is no radio: a test or the start
// program drives a device through the BLE.Simulate* calls, which update the list and raise the events.
// Devices and handlers of an earlier engine run are dropped when the engine restarts (EngineHost.Generation).
using System;
using System.Collections.Generic;
using UnityEngine;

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
		static Action<BLEDevice> deviceDetected;
		static Action<BLEDevice> deviceConnected;
		static Action<BLEDevice> deviceDisconnected;
		static Action<BLEDevice> deviceRemoved;
		static int generation;

		static void Fresh()
		{
			if (generation != EngineHost.Generation)
			{
				generation = EngineHost.Generation;
				devices.Clear();
				deviceDetected = null;
				deviceConnected = null;
				deviceDisconnected = null;
				deviceRemoved = null;
			}
		}

		public static event Action<BLEDevice> DeviceDetected
		{
			add { Fresh(); deviceDetected += value; }
			remove { Fresh(); deviceDetected -= value; }
		}

		public static event Action<BLEDevice> DeviceConnected
		{
			add { Fresh(); deviceConnected += value; }
			remove { Fresh(); deviceConnected -= value; }
		}

		public static event Action<BLEDevice> DeviceDisconnected
		{
			add { Fresh(); deviceDisconnected += value; }
			remove { Fresh(); deviceDisconnected -= value; }
		}

		public static event Action<BLEDevice> DeviceRemoved
		{
			add { Fresh(); deviceRemoved += value; }
			remove { Fresh(); deviceRemoved -= value; }
		}

		// The devices detected and not removed, connected or not.
		public static BLEDevice[] GetDeviceList()
		{
			Fresh();
			return devices.ToArray();
		}

		// Stand-in: the device came in range (not connected).
		public static void SimulateDetect(BLEDevice device)
		{
			Fresh();
			if (!devices.Contains(device))
			{
				devices.Add(device);
			}
			if (deviceDetected != null)
			{
				deviceDetected(device);
			}
		}

		// Stand-in: the device connected (it is added to the list if it was not known).
		public static void SimulateConnect(BLEDevice device)
		{
			Fresh();
			if (!devices.Contains(device))
			{
				devices.Add(device);
			}
			device.IsConnected = true;
			if (deviceConnected != null)
			{
				deviceConnected(device);
			}
		}

		// Stand-in: the device disconnected but is still known.
		public static void SimulateDisconnect(BLEDevice device)
		{
			Fresh();
			device.IsConnected = false;
			if (deviceDisconnected != null)
			{
				deviceDisconnected(device);
			}
		}

		// Stand-in: the device is gone (out of range or switched off).
		public static void SimulateRemove(BLEDevice device)
		{
			Fresh();
			devices.Remove(device);
			device.IsConnected = false;
			if (deviceRemoved != null)
			{
				deviceRemoved(device);
			}
		}
	}
}
