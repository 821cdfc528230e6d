using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using DrameMex;
using UnityEngine;
using Xunit;

namespace Tests.Core
{
	// The debug tools: the DrameMex remote link, the debug settings panel, the edit-mode cleanup components.
	public class DebugToolsTests : EngineTest
	{
		static int FreePort()
		{
			// Port 0 lets the system pick an unused port. Stopping the probe frees that port for
			// the debug host.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		// Runs frames (the host reads its sockets each Update) until the condition holds, in real time.
		static bool RunUntil(Func<bool> condition, Action eachFrame = null)
		{
			// The sockets run in real time, not in engine time, so the limit is 5 seconds of wall
			// clock.
			var watch = Stopwatch.StartNew();
			while (watch.Elapsed.TotalSeconds < 5)
			{
				EngineHost.Step();
				eachFrame?.Invoke();
				if (condition()) return true;
				// A short sleep gives the socket time to deliver data between frames.
				System.Threading.Thread.Sleep(2);
			}
			return false;
		}

		MobileDebugHost BuildWorldWithDebugHost(int port)
		{
			MobileDebugHost host = null;
			EngineHost.BuildScene(() =>
			{
				var world = new GameObject("World");
				var tree = new GameObject("Tree");
				// Tree is made before Rock. The hierarchy test expects children in that order,
				// with Tree at local (1, 2, 3).
				tree.transform.SetParent(world.transform);
				tree.transform.localPosition = new Vector3(1f, 2f, 3f);
				new GameObject("Rock").transform.SetParent(world.transform);
				new GameObject("Player").transform.position = new Vector3(5f, 0f, 0f);

				host = new GameObject("DebugHost").AddComponent<MobileDebugHost>();
				host.listenIP = "127.0.0.1";
				host.listenPort = port;
			});
			return host;
		}

		// A desktop tool's connection that sends the edit packets (the DrameMex client has no call for them).
		static PacketWriter ConnectEditor(int port, out TcpClient tcp)
		{
			tcp = new TcpClient(AddressFamily.InterNetwork);
			tcp.Connect(IPAddress.Loopback, port);
			return new PacketWriter(tcp.GetStream(), Encoding.UTF8);
		}

		static void SendVector(PacketWriter writer, Opcodes opcode, string path, Vector3 value)
		{
			// Layout of a vector edit packet: the object's path, then x, y and z as floats.
			writer.BeginPacket(opcode);
			writer.Write(path);
			writer.Write(value.x);
			writer.Write(value.y);
			writer.Write(value.z);
			writer.EndPacket();
		}

		[Fact]
		public void DebugLinkAnswersHierarchyRequestsAndMovesAnObjectOverLoopback()
		{
			int port = FreePort();
			MobileDebugHost host = BuildWorldWithDebugHost(port);
			Assert.True(Logged("Started listening for connections at 127.0.0.1:" + port));

			var client = new DrameMexClient();
			Assert.True(client.Connect("127.0.0.1", port));
			Assert.True(RunUntil(() => Logged("A new debug client connected")));

			// An empty path asks for the scene's root objects.
			client.RequestHierarchy("");
			// The client reads its socket only in Update, so it is pumped on every frame while
			// waiting.
			Assert.True(RunUntil(() => !client.WaitingForHierarchy && !client.ReceivingHierarchy, client.Update));
			var roots = client.HierarchyEntries;
			Assert.Equal(client.HierarchyDownloadCount, roots.Length);
			Assert.Contains(roots, e => e.name == "World" && e.hasChildren);
			Assert.Contains(roots, e => e.name == "Player" && !e.hasChildren && e.position == new Vector3(5f, 0f, 0f));
			Assert.Contains(roots, e => e.name == "DebugHost");

			client.RequestHierarchy("World");
			Assert.True(RunUntil(() => !client.WaitingForHierarchy && !client.ReceivingHierarchy, client.Update));
			var children = client.HierarchyEntries;
			Assert.Equal(new[] { "Tree", "Rock" }, children.Select(e => e.name));
			Assert.Equal(new Vector3(1f, 2f, 3f), children[0].position);
			Assert.All(children, e => Assert.Equal("World", e.parentPath));

			TcpClient editor;
			PacketWriter writer = ConnectEditor(port, out editor);
			SendVector(writer, Opcodes.CMSG_MOVE_OBJECT, "World/Tree", new Vector3(-4f, 0.5f, 8f));
			Transform tree = GameObject.Find("/World/Tree").transform;
			Assert.True(RunUntil(() => tree.localPosition == new Vector3(-4f, 0.5f, 8f)));

			client.Disconnect();
			Assert.False(client.IsConnected);
			// Reconnecting after a disconnect shows the host still accepts new clients.
			Assert.True(client.Connect("127.0.0.1", port));
			client.Disconnect();
			editor.Close();
			UnityEngine.Object.DestroyImmediate(host.gameObject);
		}

		[Fact]
		public void DebugLinkRotatesScalesAndReparentsObjectsAndIgnoresUnknownPaths()
		{
			int port = FreePort();
			MobileDebugHost host = BuildWorldWithDebugHost(port);
			TcpClient editor;
			PacketWriter writer = ConnectEditor(port, out editor);
			Transform rock = GameObject.Find("/World/Rock").transform;
			Transform player = GameObject.Find("/Player").transform;

			// The path names no object. The packet must be skipped without an exception, which the
			// log check below confirms.
			SendVector(writer, Opcodes.CMSG_MOVE_OBJECT, "World/Nothing", new Vector3(9f, 9f, 9f));
			SendVector(writer, Opcodes.CMSG_ROTATE_OBJECT, "World/Rock", new Vector3(0f, 90f, 0f));
			SendVector(writer, Opcodes.CMSG_SCALE_OBJECT, "World/Rock", new Vector3(2f, 2f, 2f));
			writer.BeginPacket(Opcodes.CMSG_ATTACH_OBJECT);
			writer.Write("World/Rock");
			writer.Write("Player");
			writer.EndPacket();
			// The attach packet is sent last. The asserts on rotation and scale assume the host
			// handles packets in the order sent, so once the rock is reparented the earlier
			// packets have been applied.
			Assert.True(RunUntil(() => rock.parent == player));
			Assert.True(Quaternion.Angle(Quaternion.Euler(0f, 90f, 0f), rock.localRotation) < 0.01f);
			Assert.Equal(new Vector3(2f, 2f, 2f), rock.localScale);

			// An empty parent path takes the object out to the scene root.
			writer.BeginPacket(Opcodes.CMSG_ATTACH_OBJECT);
			// The rock is now under Player, so its path has changed.
			writer.Write("Player/Rock");
			writer.Write("");
			writer.EndPacket();
			Assert.True(RunUntil(() => rock.parent == null));
			Assert.NotNull(GameObject.Find("/Rock"));
			Assert.DoesNotContain(EngineHost.Log, l => l.type == LogType.Exception);

			editor.Close();
			UnityEngine.Object.DestroyImmediate(host.gameObject);
		}

		[Fact]
		public void DebugSettingsPanelSavesAChangedSettingToPlayerPrefs()
		{
			try
			{
				EngineHost.BuildScene(() => new GameObject("DebugSettings").AddComponent<DebugSettingsGUI>());
				EngineHost.Step();
				// Nothing changed: nothing is written.
				Assert.False(PlayerPrefs.HasKey("NarrativeVoice"));

				// The parent taps 40% along the volume slider (the panel's second row), then the voice toggle above it.
				EngineHost.Tap(new Vector2(40f, Screen.height - 30f));
				EngineHost.Tap(new Vector2(10f, Screen.height - 10f));
				EngineHost.Step(4);

				// Restarting and reloading proves the values reached PlayerPrefs and were not only
				// held in memory.
				Restart();
				GameSettings.Reload();
				Assert.False(GameSettings.UseNarrativeVoice);
				Assert.Equal(0.4f, GameSettings.NarrativeVoiceVolume, 3);
			}
			finally
			{
				// The settings are static, so they are put back for the other tests.
				GameSettings.UseNarrativeVoice = true;
				GameSettings.NarrativeVoiceVolume = 1f;
			}
		}

		[Fact]
		public void EditModeCleanupComponentsRemoveTheirTargetsAndThemselves()
		{
			var controller = new RuntimeAnimatorController();
			GameObject model = null;
			Animator used = null;
			EngineHost.BuildScene(() =>
			{
				model = new GameObject("Model");
				var part = new GameObject("Part");
				part.transform.SetParent(model.transform);
				model.AddComponent<BoxCollider>();
				part.AddComponent<BoxCollider>();
				part.AddComponent<LODGroup>();
				var unused = new GameObject("Unused");
				unused.transform.SetParent(model.transform);
				unused.AddComponent<Animator>();
				var rig = new GameObject("Rig");
				rig.transform.SetParent(model.transform);
				used = rig.AddComponent<Animator>();
				// Only this animator has a controller. The unused one has none, and it is the one
				// expected to be removed.
				used.runtimeAnimatorController = controller;
				used.applyRootMotion = true;

				model.AddComponent<RemoveColliders>();
				model.AddComponent<RemoveLODs>();
				model.AddComponent<RemoveAnimators>();
				model.AddComponent<RemoveRootMotion>();
			});
			// One frame is enough for every cleanup component to act and then remove itself.
			EngineHost.Step();

			Assert.Empty(model.GetComponentsInChildren<Collider>());
			Assert.Empty(model.GetComponentsInChildren<LODGroup>());
			Assert.Equal(new[] { used }, model.GetComponentsInChildren<Animator>());
			Assert.False(used.applyRootMotion);
			// Two colliders: one on Model and one on Part.
			Assert.True(Logged("Removed 2 colliders."));
			Assert.True(Logged("Removed 1 LOD groups."));
			Assert.True(Logged("Removed 1 unused animators and saved 1 used animators."));
			Assert.True(Logged("Disabled root motion: Rig"));
			Assert.Null(model.GetComponent<RemoveColliders>());
			Assert.Null(model.GetComponent<RemoveLODs>());
			Assert.Null(model.GetComponent<RemoveAnimators>());
			Assert.Null(model.GetComponent<RemoveRootMotion>());
		}
	}
}
