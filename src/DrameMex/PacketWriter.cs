/*
 * Writes framed packets into a PacketStream. BeginPacket reserves a 2-byte size and writes the
 * opcode, the caller writes the payload, and EndPacket fills in the size and by default sends the
 * buffer. Begin and End must alternate, or an exception is thrown.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

namespace DrameMex {
	public class PacketWriter : BinaryWriter {

		private PacketStream ourStream;
		private long packetSizeOffset;

		bool startedPacket;

		public PacketWriter(NetworkStream netStream, Encoding encoding)
			: base(new PacketStream(netStream), encoding)
		{
			ourStream = this.BaseStream as PacketStream;
		}

		public void BeginPacket(Opcodes opcode)
		{
			if (startedPacket)
				throw new Exception("Must call EndPacket before calling BeginPacket again.");

			startedPacket = true;
			packetSizeOffset = ourStream.Position;
			Write((ushort)0);
			Write((byte)opcode);
		}

		public void EndPacket(bool autoFlush = true)
		{
			if (!startedPacket)
				throw new Exception("Must call BeginPacket before calling BeginPacket again.");

			startedPacket = false;

			// Calculate size.
			long position = ourStream.Position;
			// The size counts only the payload. For example, a packet begun at offset 0 with the
			// string "Cube" as payload (1 length byte plus 4) ends at 8, giving 8 - 0 - 3 = 5.
			ushort packetSize = (ushort)(position - packetSizeOffset - 3);

			Debug.Log("Calculated packet size: " + packetSize);

			// Seek back to the packet size offset & write size.
			ourStream.Seek(packetSizeOffset, SeekOrigin.Begin);
			Write(packetSize);

			// Rewriting the size went through Write, which added 2 to the stream's byte count
			// although the stream did not grow, so those 2 are taken back.
			ourStream.ReductLength(2);

			// Seek back to begin again.
			ourStream.Seek(position, SeekOrigin.Begin);

			// Reset length & size.
			this.packetSizeOffset = 0;

			if(autoFlush)
				ourStream.Flush();
		}
	}

}
