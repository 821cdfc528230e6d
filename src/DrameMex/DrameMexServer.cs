/*
 * Listens for TCP connections from DrameMex clients and lets them inspect and change the running
 * scene. Startup opens the listener. Update, called each frame by the owning MonoBehaviour,
 * accepts pending connections, then pumps every Client and drops those whose socket has closed.
 * Each Client decodes the same size-opcode-payload framing as DrameMexClient. Hierarchy requests
 * are answered by a coroutine on the owning MonoBehaviour that streams entries over several
 * frames, while move, rotate, scale and attach requests change the transform at a scene path at
 * once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

namespace DrameMex {

	public class DrameMexServer {

		private MonoBehaviour behaviour;
		private TcpListener listener;
		private bool isListening;

		private List<Client> clients;

		public DrameMexServer(MonoBehaviour behaviour)
		{
			this.behaviour = behaviour;
		}

		public void Startup(int port)
		{
			Startup(IPAddress.Any, port);
		}

		public void Startup(IPAddress localIP, int port)
		{
			// Throws if already listening; Shutdown nulls the listener, so Startup can be called
			// again afterwards.
			if (listener != null && isListening)
				throw new Exception("Server is already started.");

			clients = new List<Client>();

			listener = new TcpListener(localIP, port);
			listener.Start();

			isListening = true;

			Debug.Log("Started listening for connections at " + listener.LocalEndpoint);
		}

		public void Shutdown()
		{
			isListening = false;

			if (clients != null)
			{
				foreach(Client client in clients)
				{
					client.Dispose();
				}

				clients.Clear();
				clients = null;
			}

			if (listener != null)
			{
				listener.Stop();
				listener = null;
			}
		}

		public void Update()
		{
			UpdateListener();
			UpdateClients();
		}

		void UpdateListener()
		{
			if (listener != null && isListening)
			{
				try
				{
					// Pending is checked first so AcceptTcpClient, which blocks when nothing is
					// queued, is only called for connections already waiting; all queued
					// connections are taken in the same frame.
					while (listener.Pending())
					{
						TcpClient client = listener.AcceptTcpClient();
						Client newClient = new Client(this, client);
						clients.Add(newClient);

						Debug.Log("A new debug client connected: " + client.Client.RemoteEndPoint);
					}
				}
				catch (Exception exc)
				{
					Debug.LogException(exc);
					Debug.LogError("Unable to accept TCP client: " + exc.Message);
				}
			}
		}

		void UpdateClients()
		{
			// Disconnected clients are collected and removed after the loop because removing from
			// a List while enumerating it with foreach throws.
			List<Client> clientsToRemove = null;
			foreach(Client client in clients)
			{
				client.Update();
				if (client.IsDisconnected)
				{
					if (clientsToRemove == null)
						clientsToRemove = new List<Client>();

					clientsToRemove.Add(client);
				}
			}

			if(clientsToRemove != null)
			{
				foreach(Client client in clientsToRemove)
				{
					clients.Remove(client);
					client.Dispose();
				}
			}
		}

		/// <summary>
		/// Coroutines run on the owning MonoBehaviour, since this class is not one itself.
		/// </summary>
		Coroutine StartCoroutine(IEnumerator routine)
		{
			return behaviour.StartCoroutine(routine);
		}

		/// <summary>
		/// One connected peer, which owns its socket, reader and PacketWriter and keeps its own
		/// partial-packet state between Update calls.
		/// </summary>
		class Client : IDisposable
		{
			DrameMexServer server;
			TcpClient client;
			NetworkStream stream;

			BinaryReader reader;
			PacketWriter writer;

			bool isDisconnected;

			bool waitingForData;
			ushort packetSize;
			byte packetOpcode;

			public Client(DrameMexServer server, TcpClient client)
			{
				this.server = server;
				this.client = client;
				this.stream = client.GetStream();
				this.reader = new BinaryReader(stream, Encoding.UTF8);
				this.writer = new PacketWriter(stream, Encoding.UTF8);

				this.client.NoDelay = true;

				this.waitingForData = false;
				this.packetSize = 0;
				this.packetOpcode = 0;
			}

			public bool IsDisconnected {
				get { return isDisconnected; }
			}

			public void Dispose()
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
					try
					{
						client.Close();
					}
					catch
					{ } // Just making sure
					client = null;
				}
			}

			/// <summary>
			/// Only flags the client and closes the socket; the server removes and disposes it on
			/// its next UpdateClients.
			/// </summary>
			public void Disconnect()
			{
				this.isDisconnected = true;
				if (this.client != null)
					this.client.Close();
			}

			public void Update()
			{
				if (!isDisconnected)
				{
					// A socket found closed marks the client disconnected so UpdateClients drops
					// it.
					if (this.client.Connected)
					{
						while(this.client.Available > 0 &&
							ReadData())
						{ }
					}
					else
					{
						isDisconnected = true;
					}
				}
			}

			/// <summary>
			/// Uses the same framing as DrameMexClient.ReadData: the 3-byte header is read once,
			/// and the packet is handled only when Available covers its payload size.
			/// </summary>
			bool ReadData()
			{
				int available = client.Available;
				Debug.Log("Available bytes: " + available);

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
					Debug.Log("Incoming " + packetSize + " bytes for packet " + packetOpcode);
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
				switch ((Opcodes)packetOpcode)
				{
					// Each request payload starts with a length-prefixed path relative to the
					// scene root; the move, rotate and scale cases follow it with three floats.
					case Opcodes.CMSG_REQUEST_HIERARCHY:
					{
						string path = reader.ReadString();
						// Runs as a coroutine so large listings are spread over several frames.
						StartCoroutine(SendHierarchy(path));
						break;
					}
					case Opcodes.CMSG_MOVE_OBJECT:
					{
						string path = reader.ReadString();
						Vector3 pos = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
						MoveObject(path, pos);
						break;
					}
					case Opcodes.CMSG_ROTATE_OBJECT:
					{
						string path = reader.ReadString();
						Vector3 pos = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
						RotateObject(path, pos);
						break;
					}
					case Opcodes.CMSG_SCALE_OBJECT:
					{
						string path = reader.ReadString();
						Vector3 pos = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
						ScaleObject(path, pos);
						break;
					}
					case Opcodes.CMSG_ATTACH_OBJECT:
					{
						string path = reader.ReadString();
						string parentPath = reader.ReadString();
						AttachObject(path, parentPath);
						break;
					}
				}
			}

			/// <summary>
			/// An empty path lists the root objects; otherwise the direct children of the object at
			/// the path are listed. An unknown path yields a START packet with count 0, followed by
			/// END.
			/// </summary>
			IEnumerator SendHierarchy(string path)
			{
				// Retrieve a list of objects. They'll all be added to a
				// list initially, to keep things easy.
				List<Transform> transforms = new List<Transform>();

				if (path == string.Empty)
				{
					// Send the root heirarchy.
					Transform[] tforms = UnityEngine.Object.FindObjectsOfType<Transform>();
					foreach(var tform in tforms)
					{
						if (tform.parent == null)
							transforms.Add(tform);
					}
				}
				else
				{
					// Send the first depth of objects.
					GameObject gameObject = GameObject.Find("/" + path);
					if(gameObject != null)
					{
						Transform selfTransform = gameObject.transform;
						int childCount = selfTransform.childCount;
						for(int i = 0; i < childCount; i++)
						{
							transforms.Add(selfTransform.GetChild(i));
						}
					}
				}

				// Wrap up the packet.
				writer.BeginPacket(Opcodes.SMSG_START_HIERARCHY);
				// The START packet echoes the path and the entry count so the client knows where
				// the entries belong and how many to expect.
				writer.Write(path);
				writer.Write((ushort)transforms.Count);
				writer.EndPacket();

				// Build packets for all the objects.
				for (int i = 0; i < transforms.Count; i++)
				{
					// Positions are local, relative to the listed object's parent.
					Vector3 localPos = transforms[i].localPosition;

					writer.BeginPacket(Opcodes.SMSG_HIERARCHY_ENTRY);
					writer.Write(transforms[i].name);
					writer.Write(transforms[i].childCount > 0);
					writer.Write(localPos.x);
					writer.Write(localPos.y);
					writer.Write(localPos.z);
					writer.EndPacket(false);

					// Entries are buffered, sent every 8 entries, and the coroutine pauses until
					// the next frame every 100. For example, 250 children give 31 flushes and two
					// pauses, and the last two entries go out with the END packet's flush.
					if ((i+1) % 8 == 0)
						writer.Flush();

					if((i+1) % 100 == 0)
						yield return null;
				}

				// Just to make sure they're not holding onto references to dead stuff.
				transforms.Clear();

				// Wrap up the packet.
				writer.BeginPacket(Opcodes.SMSG_END_HIERARCHY);
				writer.EndPacket();
			}

			void MoveObject(string path, Vector3 localPosition)
			{
				// Potentially find object & move it to position.
				GameObject gameObject = GameObject.Find("/" + path);

				if (gameObject != null)
				{
					gameObject.transform.localPosition = localPosition;
				}
			}

			void RotateObject(string path, Vector3 localRotation)
			{
				// The leading slash makes Find match from the scene root, so "Level/Door" finds
				// the child Door of the root object Level; the same lookup is used by the other
				// edit handlers.
				GameObject gameObject = GameObject.Find("/" + path);

				if (gameObject != null)
				{
					// Quaternion.Euler takes the three values as angles in degrees.
					gameObject.transform.localRotation = Quaternion.Euler(localRotation);
				}
			}

			void ScaleObject(string path, Vector3 localScale)
			{
				GameObject gameObject = GameObject.Find("/" + path);

				if(gameObject != null)
				{
					gameObject.transform.localScale = localScale;
				}
			}

			void AttachObject(string path, string newParentPath)
			{
				GameObject gameObject = GameObject.Find("/" + path);

				if(gameObject != null)
				{
					GameObject parent = null;

					if(!string.IsNullOrEmpty(newParentPath))
					{
						parent = GameObject.Find("/" + newParentPath);
					}

					// A null or empty parent path, or one that matches nothing, moves the object
					// to the scene root; assigning parent keeps the object's world position.
					gameObject.transform.parent = parent != null ? parent.transform : null;
				}
			}

			Coroutine StartCoroutine(IEnumerator routine)
			{
				return server.StartCoroutine(routine);
			}
		}

	}
}
