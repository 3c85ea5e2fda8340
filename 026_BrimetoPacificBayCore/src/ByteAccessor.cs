using System;
using System.Text;

namespace Brimeto.PacificBay.Core
{
	/// <summary>
	/// Reads values from a byte array at index, moving index past each value read. Values are read
	/// in the platform's native byte order through BitConverter and strings as UTF-8, the layout
	/// <see cref="StreamAccessor"/> writes. Reading past the end of the array throws.
	/// </summary>
	public static class ByteAccessor
	{
		public static byte GetByte(this byte[] data, ref int index)
		{
			byte value = data[index];
			index += sizeof(byte);
			return value;
		}

		public static byte[] GetBytes(this byte[] data, ref int index, int length)
		{
			byte[] value = new byte[length];
			Array.Copy(data, index, value, 0, length);
			index += length;
			return value;
		}

		public static bool GetBool(this byte[] data, ref int index)
		{
			bool value = BitConverter.ToBoolean(data, index);
			index += sizeof(bool);
			return value;
		}

		public static short GetInt16(this byte[] data, ref int index)
		{
			short value = BitConverter.ToInt16(data, index);
			index += sizeof(short);
			return value;
		}

		public static ushort GetUInt16(this byte[] data, ref int index)
		{
			ushort value = BitConverter.ToUInt16(data, index);
			index += sizeof(ushort);
			return value;
		}

		public static int GetInt32(this byte[] data, ref int index)
		{
			int value = BitConverter.ToInt32(data, index);
			index += sizeof(int);
			return value;
		}

		public static uint GetUInt32(this byte[] data, ref int index)
		{
			uint value = BitConverter.ToUInt32(data, index);
			index += sizeof(uint);
			return value;
		}

		public static long GetInt64(this byte[] data, ref int index)
		{
			long value = BitConverter.ToInt64(data, index);
			index += sizeof(long);
			return value;
		}

		public static Guid GetGuid(this byte[] data, ref int index)
		{
			return new Guid(GetBytes(data, ref index, Guid.Empty.ToByteArray().Length));
		}

		/// <summary>
		/// Reads a two-byte count and then that many bytes of UTF-8 text. A zero count gives null,
		/// as <see cref="StreamAccessor.GetStringTwoByteCount"/> does.
		/// </summary>
		public static string GetStringTwoByteCount(this byte[] data, ref int index)
		{
			ushort length = GetUInt16(data, ref index);
			if (length == 0)
				return null;

			return Encoding.UTF8.GetString(GetBytes(data, ref index, length));
		}
	}
}
