using System;
using System.Linq;
using CalmBlue;
using CalmCentral;
using UnityEngine;
using Xunit;

namespace Tests.ToyJobs
{
	// Reader and pen devices: the BLE connect/disconnect icons, the input-device warning window and the
	// device info readout.
	public class DeviceTests : EngineTest, IDisposable
	{
		/// <summary>
		/// These are read at construction and restored in Dispose, since the device info test
		/// overwrites them.
		/// </summary>
		readonly string deviceModel = SystemInfo.deviceModel;
		readonly int memory = SystemInfo.systemMemorySize;

		void IDisposable.Dispose()
		{
			SystemInfo.deviceModel = deviceModel;
			SystemInfo.systemMemorySize = memory;
			// The base teardown runs after the values are restored.
			Dispose();
		}

		static Sprite NewSprite(string name)
		{
			var sprite = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
			sprite.name = name;
			return sprite;
		}

		static DeviceStatusIcon[] Icons(DeviceEvents events)
		{
			return events.GetComponentsInChildren<DeviceStatusIcon>();
		}

		[Fact]
		public void FirstPenConnecting_AndLastOneGoing_RaiseTheirIcons()
		{
			Sprite penOn = NewSprite("pen on"), penOff = NewSprite("pen off"), readerOn = NewSprite("reader on");
			GameObject iconPrefab = EngineHost.CreatePrefab(() =>
			{
				var icon = new GameObject("StatusIcon", typeof(SpriteRenderer));
				icon.AddComponent<DeviceStatusIcon>();
				return icon;
			});
			DeviceEvents events = null;
			EngineHost.BuildScene(() =>
			{
				events = new GameObject("DeviceEvents").AddComponent<DeviceEvents>();
				events.statusIconPrefab = iconPrefab;
				events.deviceSprites = new[]
				{
					new DeviceEvents.DeviceSprites { deviceType = BLEDeviceType.PenDevice, connectedSprite = penOn, disconnectedSprite = penOff },
					new DeviceEvents.DeviceSprites { deviceType = BLEDeviceType.OtherReader, connectedSprite = readerOn },
				};
			});
			var pen1 = new BLEDevice(BLEDeviceType.PenDevice);
			var pen2 = new BLEDevice(BLEDeviceType.PenDevice);

			BLE.SimulateConnect(pen1);
			var icon = Assert.Single(Icons(events));
			Assert.Same(penOn, icon.GetComponent<SpriteRenderer>().sprite);
			// A new icon starts 120 below its slot and slides up within 1.5 s.
			Assert.Equal(new Vector3(0f, -120f, 0f), icon.transform.localPosition);
			EngineHost.StepSeconds(1.5f);
			Assert.Equal(Vector3.zero, icon.transform.localPosition);

			// A second pen shows nothing; a reader gets its own icon in the next slot.
			BLE.SimulateConnect(pen2);
			BLE.SimulateConnect(new BLEDevice(BLEDeviceType.OtherReader));
			EngineHost.StepSeconds(1.5f);
			var reader = Icons(events).Single(i => i != icon);
			Assert.Same(readerOn, reader.GetComponent<SpriteRenderer>().sprite);
			// The second icon's slot is 120 to the right of the first.
			Assert.Equal(new Vector3(120f, 0f, 0f), reader.transform.localPosition);

			// The last pen going: the connected icon slides out and the disconnected one takes its slot.
			BLE.SimulateDisconnect(pen1);
			// One pen is still connected, so no new icon appears.
			Assert.Equal(2, Icons(events).Length);
			// Removing a device counts as it leaving, and this was the last pen.
			BLE.SimulateRemove(pen2);
			var penGone = Icons(events).Single(i => i != icon && i != reader);
			Assert.Same(penOff, penGone.GetComponent<SpriteRenderer>().sprite);
			EngineHost.StepSeconds(1.1f);
			// Unity's == reports a destroyed object as null.
			Assert.True(icon == null);
			Assert.Equal(Vector3.zero, penGone.transform.localPosition);

			// Icons leave on their own after five seconds.
			EngineHost.StepSeconds(4f);
			Assert.Empty(Icons(events));
		}

		// As the code stands the warning is never shown: every device event closes the window.
		[Fact]
		public void InputWarning_ClosesOnEveryDeviceEvent()
		{
			GUIWindow window = null;
			GameObject playAgain = null;
			EngineHost.BuildScene(() =>
			{
				window = new GameObject("WarningWindow").AddComponent<GUIWindow>();
				window.eventReceivers = new GameObject[0];
				playAgain = new GameObject("PlayAgain");
				var warning = new GameObject("DeviceInputWarning");
				// The object stays inactive until the private button is set through reflection, so
				// the component's Awake and OnEnable run with it in place.
				warning.SetActive(false);
				var component = warning.AddComponent<DeviceInputWarning>();
				component.window = window;
				typeof(DeviceInputWarning).GetField("playAgainButton", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(component, playAgain);
				warning.SetActive(true);
			});
			EngineHost.Step();
			Assert.False(window.isOpen);
			Assert.False(playAgain.activeSelf);

			Action[] events =
			{
				() => BLE.SimulateRemove(new BLEDevice(BLEDeviceType.PenDevice)),
				() => Nfc.Nfc.SimulateReadersUpdated(),
				() => Communicator.Send(null, "NFC", "ReadersChanged"),
				() => Communicator.Send(null, "NFC", 3),
			};
			foreach (Action deviceEvent in events)
			{
				// The window is reopened before each event, so each event is seen closing it.
				window.SetOpen(true, false);
				EngineHost.Step();
				Assert.True(window.isOpen);
				deviceEvent();
				EngineHost.StepSeconds(1f);
				Assert.False(window.isOpen);
			}
		}

		[Fact]
		public void DeviceInfo_ShowsTheDeviceAndItsQualityLevel()
		{
			SystemInfo.deviceModel = "Tablet X1";
			SystemInfo.systemMemorySize = 1536;
			BadaTextMesh text = null;
			EngineHost.BuildScene(() =>
			{
				var go = new GameObject("DeviceInfo");
				text = go.AddComponent<BadaTextMesh>();
				var info = go.AddComponent<DeviceInfoText>();
				typeof(DeviceInfoText).GetField("qualityLookup", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(info, new DeviceQualityLookup());
			});

			string[] lines = text.text.Split('\n');
			Assert.Equal("Device:    Tablet X1", lines[0]);
			Assert.Equal("Cores:     " + Environment.ProcessorCount, lines[1]);
			Assert.Equal("RAM:      1536", lines[2]);
			// With 1536 MB of RAM the level reads Medium. The lines in between are not checked.
			Assert.Equal("Level:      Medium", lines[5]);
		}
	}
}
