/*
 * Converts between byte arrays and text using a fixed 32-character alphabet, where each
 * character's index in the alphabet is a 5-bit value. Bits are packed least-significant first. The
 * first character holds the low 5 bits of the first byte, and the next holds that byte's top 3
 * bits plus the low 2 bits of the second byte.
 */
using System;
using System.Text;

public static class Base32
{
	private const string BASE32_VALID_CHARS = "QAZ2WSX3EDC4RFV5TGB6YHN7UJM8K9LP";

	public static string GetStringFromBase32(byte[] bytes, bool stripEnd)
	{
		StringBuilder builder = new StringBuilder((int)Math.Ceiling((bytes.Length * 8d)/5d));
		
		byte b;
		int digit = 5;
		int index = 0;
		
		while (index < bytes.Length)
		{
			// A digit above 8 means the 5-bit group straddles two bytes. With stripEnd, a trailing
			// partial group is dropped, so a single byte gives one character instead of two.
			if (digit > 8)
			{
				b = (byte)(bytes[index++] >> (digit - 5));
				if (index != bytes.Length)
				{
					b = (byte)((byte)(bytes[index] << (16 - digit)) >> 3 | b);
				}
				else if (stripEnd)
				{
					break;
				}
				digit -= 3;
			}
			else if (digit == 8)
			{
				b = (byte)(bytes[index++] >> 3);
				digit -= 3;
			}
			else
			{
				b = (byte)((byte)(bytes[index] << (8 - digit)) >> 3);
				digit += 5;
			}
			builder.Append(BASE32_VALID_CHARS[b]);
		}
		
		return builder.ToString();
	}
	
	public static bool IsValidBase32(string str)
	{
		foreach (char c in str) {
			if (BASE32_VALID_CHARS.IndexOf(c) == -1) 
			{
				return false;
			}
		}
		return true;
	}
	
	public static byte[] GetBytesFromBase32(string str)
	{
		int bytes = (int)Math.Ceiling((str.Length * 5d)/8d);
		byte[] ret = new byte[bytes];
		
		if (str.Length < 3)
		{
			ret[0] = (byte)( BASE32_VALID_CHARS.IndexOf(str[0]) | BASE32_VALID_CHARS.IndexOf(str[1]) << 5 );
			return ret;
		}
		
		int bits = BASE32_VALID_CHARS.IndexOf(str[0]) | BASE32_VALID_CHARS.IndexOf(str[1]) << 5;
		
		int end;
		int digit = 10;
		end = 2;

		for (int i = 0; i < ret.Length; i++)
		{
			ret[i] = (byte)bits;
			bits >>= 8;
			digit -= 8;
			
			for (; digit < 8 && end < str.Length; digit += 5)
			{
				bits |= BASE32_VALID_CHARS.IndexOf(str[end++]) << digit;
			}
		}
		
		return ret;
	}
}
