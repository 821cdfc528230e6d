/*
 * Connects to a DrameMex server over TCP, asks for the objects under a scene path and collects the
 * replies as TransformEntry records. Connect opens the socket and builds the reader and
 * PacketWriter. Update must then be called repeatedly to pump incoming bytes through ReadData into
 * HandlePacket. RequestHierarchy sends the request. The waiting and downloading flags, the
 * expected count and the received list are shared by these calls, and the public properties report
 * them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using UnityEngine.Analytics;

namespace DrameMex {
	public class DrameMexClient {

		private TcpClient client;
		private NetworkStream stream;
		private BinaryReader reader;
		private PacketWriter writer;

		private bool isConnected;
		/// <summary>
		/// Set between ReadData calls when a 3-byte header has been read but its payload has not
		/// fully arrived; packetSize and packetOpcode then hold that header.
		/// </summary>
		private bool waitingForData;
		private ushort packetSize;
		private byte packetOpcode;
		private bool waitingForHierarchy;
		private bool downloadingHierarchy;
		private int hierarchyDownloadCount;
		private string downloadingPath;

		private List<TransformEntry> receivedHierarchyList = new List<TransformEntry>();

		public DrameMexClient()
		{
			client = new TcpClient(AddressFamily.InterNetwork);
			client.NoDelay = true;
		}

		public bool IsConnected {
			get { return isConnected; }
		}

		public System.Net.EndPoint RemoteEndPoint {
			get { return client != null ? client.Client.RemoteEndPoint : null; }
		}

		public bool WaitingForHierarchy {
			get { return waitingForHierarchy; }
		}

		public bool ReceivingHierarchy {
			get { return downloadingHierarchy; }
		}

		public int HierarchyDownloadCount {
			get { return hierarchyDownloadCount; }
		}

		public int HierarchyDownloadedCount {
			get { return receivedHierarchyList.Count; }
		}

		public TransformEntry[] HierarchyEntries {
			// Returns a new array on each call, so callers can keep it while later entries are
			// still being added.
			get { return receivedHierarchyList.ToArray(); }
		}

		public bool Connect(string hostname, int port)
		{
			try
			{
				IPAddress ip;
				if (IPAddress.TryParse(hostname, out ip))
				{
					//Just an IP.
					return Connect(ip, port);
				}
				else
				{
					// Hopefully a hostname.
					var hostEntry = Dns.GetHostEntry(hostname);
					if (hostEntry != null &&
						hostEntry.AddressList != null &&
						hostEntry.AddressList.Length > 0)
					{
						// Only the first resolved address is tried.
						return Connect(hostEntry.AddressList[0], port);
					}
					else
					{
						Debug.LogError("Failed to connect to DrameMex server, unable to resolve host: " + hostname);
						return false;
					}
				}
			}
			catch(Exception err)
			{
				Debug.LogError("Failed to connect to DrameMex server: " + err.Message);
				return false;
			}
		}

		public bool Connect(IPAddress addr, int port)
		{
			return Connect(new IPEndPoint(addr, port));
		}

		public bool Connect(IPEndPoint ep)
		{
			// Returns false rather than reconnecting when a connection is already open. After
			// Disconnect the client is null, so a fresh TcpClient is made, since a closed one
			// cannot be reused.
			if (client != null && client.Connected)
				return false;

			if (client == null)
				client = new TcpClient(AddressFamily.InterNetwork);

			try
			{
				// Framing state is reset so a header left over from an earlier connection is not
				// applied to the new stream.
				waitingForData = false;
				packetSize = 0;
				packetOpcode = 0;
				isConnected = false;

				client.Connect(ep);

				isConnected = true;

				stream = client.GetStream();
				reader = new BinaryReader(stream, Encoding.UTF8);
				writer = new PacketWriter(stream, Encoding.UTF8);

				waitingForHierarchy = false;
				downloadingHierarchy = false;
				hierarchyDownloadCount = 0;

				return true;
			}
			catch(Exception err)
			{
				Debug.LogError("Failed to connect to DrameMex server: " + err.Message);
				return false;
			}
		}

		public void Disconnect()
		{
			if (stream != null)
			{
				stream.Close();
				stream.Dispose();
				stream = null;
			}

			if (reader != null)
			{
				reader.Close();
				reader = null;
			}

			if (writer != null)
			{
				writer.Close();
				writer = null;
			}

			if (client != null)
			{
				client.Close();
				client = null;
			}

			isConnected = false;
		}

		public void ClearOutHierarchy()
		{
			receivedHierarchyList.Clear();
		}

		public void Update()
		{
			if (client != null && client.Connected)
			{
				// Handles as many complete packets as have arrived; the loop stops when ReadData
				// returns false because the next packet is still partial.
				while (client.Available > 0 &&
					ReadData())
				{ }
			}
		}

		/// <summary>
		/// Returns true after handling one packet, which is a little-endian ushort payload size, an
		/// opcode byte, then the payload. With 10 bytes available and a size of 7, it reads the
		/// header, sees 7 &lt;= 7 and handles the packet. With 6 available, only 3 payload bytes
		/// remain, so it returns false, keeps the header, and later calls wait until Available
		/// reaches 7.
		/// </summary>
		bool ReadData()
		{
			int available = client.Available;
			if (available < 3)
				return false;

			if (waitingForData && available < packetSize)
				return false;

			if (!waitingForData)
			{
				waitingForData = true;
				packetSize = reader.ReadUInt16();
				packetOpcode = reader.ReadByte();

				available -= 3;
				if (packetSize > available)
					return false;
			}

			waitingForData = false;
			HandlePacket(packetOpcode, packetSize);

			packetSize = 0;
			packetOpcode = 0;
			return true;
		}

		void HandlePacket(byte packetOpcode, ushort packetSize)
		{
			Debug.Log("Received packet " + (Opcodes)packetOpcode + " with size = " + packetSize);
			switch((Opcodes)packetOpcode)
			{
				case Opcodes.SMSG_START_HIERARCHY:
				{
					// The payload is the requested path as a length-prefixed string and a ushort
					// entry count; the path is kept so each following entry can record it as its
					// parent.
					waitingForHierarchy = false;
					downloadingHierarchy = true;

					downloadingPath = reader.ReadString();

					hierarchyDownloadCount = reader.ReadUInt16();
					break;
				}
				case Opcodes.SMSG_END_HIERARCHY:
				{
					downloadingHierarchy = false;
					downloadingPath = null;
					break;
				}
				case Opcodes.SMSG_HIERARCHY_ENTRY:
				{
					// Entries arriving outside a START/END pair are not stored.
					if (downloadingHierarchy)
					{
						TransformEntry tform = new TransformEntry();
						tform.parentPath = downloadingPath;
						tform.name = reader.ReadString();
						tform.hasChildren = reader.ReadBoolean();
						tform.position = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());

						receivedHierarchyList.Add(tform);
						Debug.Log("Transform: " + tform.name);
					}
					break;
				}
			}
		}

		public void RequestHierarchy(string path)
		{
			// Only one request may be outstanding, so a call while waiting for or receiving a
			// reply does nothing; earlier results are cleared before sending.
			if (client != null && client.Connected &&
				!waitingForHierarchy && !downloadingHierarchy)
			{
				Debug.Log("Requesting hierarchy!");
				receivedHierarchyList.Clear();

				waitingForHierarchy = true;
				hierarchyDownloadCount = 0;

				writer.BeginPacket(Opcodes.CMSG_REQUEST_HIERARCHY);
				writer.Write(path);
				writer.EndPacket();
			}
		}

		public class TransformEntry
		{
			public string parentPath;
			public string name;
			public bool hasChildren;
			public Vector3 position;
		}

	}

}
