// Stand-in for Unity's Hash128: a 128-bit value (asset bundle versions). Parse reads up to 32 hex digits as bytes
// in order (missing digits are 0) and ToString writes the 32 lowercase hex digits back, so they round-trip.
using System;
using System.Text;

namespace UnityEngine
{
	[Serializable]
	public struct Hash128 : IEquatable<Hash128>
	{
		ulong u64_0;
		ulong u64_1;

		Hash128(ulong u64_0, ulong u64_1)
		{
			this.u64_0 = u64_0;
			this.u64_1 = u64_1;
		}

		public static Hash128 Parse(string hashString)
		{
			byte[] bytes = new byte[16];
			int digits = Math.Min(hashString.Length, 32);
			for (int i = 0; i < digits; i++)
			{
				int nibble = HexValue(hashString[i]);
				if ((i & 1) == 0)
					bytes[i >> 1] = (byte)(nibble << 4);
				else
					bytes[i >> 1] |= (byte)nibble;
			}
			return new Hash128(BitConverter.ToUInt64(bytes, 0), BitConverter.ToUInt64(bytes, 8));
		}

		static int HexValue(char c)
		{
			if (c >= '0' && c <= '9')
				return c - '0';
			if (c >= 'a' && c <= 'f')
				return c - 'a' + 10;
			if (c >= 'A' && c <= 'F')
				return c - 'A' + 10;
			return 0;
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder(32);
			foreach (byte b in BitConverter.GetBytes(u64_0))
				sb.Append(b.ToString("x2"));
			foreach (byte b in BitConverter.GetBytes(u64_1))
				sb.Append(b.ToString("x2"));
			return sb.ToString();
		}

		public static bool operator ==(Hash128 hash1, Hash128 hash2) { return hash1.u64_0 == hash2.u64_0 && hash1.u64_1 == hash2.u64_1; }
		public static bool operator !=(Hash128 hash1, Hash128 hash2) { return !(hash1 == hash2); }

		public bool Equals(Hash128 other) { return this == other; }
		public override bool Equals(object obj) { return obj is Hash128 h && this == h; }
		public override int GetHashCode() { return u64_0.GetHashCode() ^ u64_1.GetHashCode(); }
	}
}
