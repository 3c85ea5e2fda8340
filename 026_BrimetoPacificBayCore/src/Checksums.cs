using System;

namespace Brimeto.PacificBay.Core
{
	public static class Checksums
	{
		/// <summary>
		/// Sum of count bytes from offset. With twosComplement the negated sum is returned, so that
		/// adding it to the sum gives zero.
		/// </summary>
		public static int SimpleAdditive(byte[] data, int offset, int count, bool twosComplement)
		{
			int sum = 0;
			for (int i = offset; i < offset + count; ++i)
				sum += data[i];

			if (twosComplement)
				return -sum;

			return sum;
		}

		/// <summary>
		/// 8-bit Fletcher checksum (RFC 1145) of count bytes from offset, as UBX uses it: the first
		/// sum A in the high byte, the sum of sums B in the low byte.
		/// </summary>
		public static UInt16 RFC1145(byte[] data, int offset, int count)
		{
			byte a = 0;
			byte b = 0;
			for (int i = offset; i < offset + count; ++i)
			{
				a += data[i];
				b += a;
			}

			return (UInt16)((a << 8) | b);
		}

		/// <summary>
		/// XOR of all bytes, as NMEA sentences use it.
		/// </summary>
		public static byte SimpleXORByte(byte[] data)
		{
			byte value = 0;
			foreach (byte item in data)
				value ^= item;

			return value;
		}
	}
}
