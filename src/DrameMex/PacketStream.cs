/*
 * Buffers bytes in memory and sends them to the network stream in one write on Flush, so
 * PacketWriter can assemble whole packets and patch their size fields before anything is sent.
 */
using System.IO;
using System.Net.Sockets;
using UnityEngine;

namespace DrameMex {
	public class PacketStream : MemoryStream {

		private NetworkStream netStream;
		/// <summary>
		/// Count of bytes written since the last Flush; Flush sends exactly this many from the
		/// start of the buffer.
		/// </summary>
		private int length;

		public PacketStream(NetworkStream netStream)
		{
			this.netStream = netStream;
		}

		public override void WriteByte(byte value)
		{
			base.WriteByte(value);
			length++;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			base.Write(buffer, offset, count);
			length += count;
		}

		public override void Flush()
		{
			// Write out to socket.
			Seek(0, SeekOrigin.Begin);
			byte[] buffer = new byte[length];
			int read = Read(buffer, 0, buffer.Length);
			length = 0;
			SetLength(0);
			netStream.Write(buffer, 0, read);
		}

		public void ReductLength(int reductAmt)
		{
			length -= reductAmt;
		}

	}
}
