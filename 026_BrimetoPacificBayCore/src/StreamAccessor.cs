/*
 * Extension methods that write primitive values, GUIDs, dates and UTF-8 strings to a Stream and
 * read them back in the same layout. Numbers, char and bool travel as BitConverter bytes in the
 * machine's byte order, and single bytes are written raw. A DateTime travels as its ToBinary long,
 * and strings carry a one-, two- or four-byte count of UTF-8 bytes. Each Get overload returns
 * false when the stream ends before a full value arrives, and the matching GetX wrapper turns that
 * false into EndOfStreamException. Readers throw NullReferenceException for a null stream while
 * writers return silently, and values carry no tags, so reads must follow the writer's order.
 */
using System;
using System.IO;
using System.Text;

namespace Brimeto.PacificBay.Core
{
	public static class StreamAccessor
	{
		/// <summary>
		/// Throws EndOfStreamException when fewer than length bytes remain, and also when length is
		/// zero, because Get treats zero bytes read as failure.
		/// </summary>
		public static byte[] GetBytes(this Stream stream, int length)
		{
			byte[] value;
			
			if(!Get(stream, out value, length))
				throw new EndOfStreamException();
			
			return value;
		}

		public static char GetChar(this Stream stream)
		{
			char value;
			
			if(!Get(stream, out value))
				throw new EndOfStreamException();
			
			return value;
		}

		public static bool GetBool(this Stream stream)
		{
			bool value;
			
			if(!Get(stream, out value))
				throw new EndOfStreamException();
			
			return value;
		}

		public static byte GetByte(this Stream stream)
		{
			byte value;
			
			if(!Get(stream, out value))
				throw new EndOfStreamException();
			
			return value;
		}

		public static sbyte GetInt8(this Stream stream)
		{
			sbyte value;
			
			if(!Get(stream, out value))
				throw new EndOfStreamException();
			
			return value;
		}

		/// <summary>
		/// Reads the same single raw byte as GetByte.
		/// </summary>
		public static byte GetUInt8(this Stream stream)
		{
			return GetByte(stream);
		}

		public static short GetInt16(this Stream stream)
		{
			short value;
			
			if(!Get(stream, out value))
				throw new EndOfStreamException();
			
			return value;
		}

		public static ushort GetUInt16(this Stream stream)
		{
			ushort value;
			
			if(!Get(stream, out value))
				throw new EndOfStreamException();
			
			return value;
		}
		
		public static int GetInt32(this Stream stream)
		{
			int value;
			
			if(!Get(stream, out value))
				throw new EndOfStreamException();
			
			return value;
		}
		
		public static uint GetUInt32(this Stream stream)
		{
			uint value;
			
			if(!Get(stream, out value))
				throw new EndOfStreamException();
			
			return value;
		}
		
		public static long GetInt64(this Stream stream)
		{
			long value;
			
			if(!Get(stream, out value))
				throw new EndOfStreamException();
			
			return value;
		}
		
		public static ulong GetUInt64(this Stream stream)
		{
			ulong value;
			
			if(!Get(stream, out value))
				throw new EndOfStreamException();
			
			return value;
		}

		public static float GetFloat(this Stream stream)
		{
			float value;
			
			if(!Get(stream, out value))
				throw new EndOfStreamException();
			
			return value;
		}

		public static double GetDouble(this Stream stream)
		{
			double value;
			
			if(!Get(stream, out value))
				throw new EndOfStreamException();
			
			return value;
		}

		/// <summary>
		/// Returns null, not an empty string, when the count byte is zero, which is what
		/// WriteOneByteCount emits for both null and empty input.
		/// </summary>
		public static string GetStringOneByteCount(this Stream stream)
		{
			string value;
			
			if(!GetOneByteCount(stream, out value))
				throw new EndOfStreamException();
			
			return value;
		}

		public static string GetStringTwoByteCount(this Stream stream)
		{
			string value;

			if(!GetTwoByteCount(stream, out value))
				throw new EndOfStreamException();

			return value;
		}
		
		/// <summary>
		/// Reads a four-byte Int32 count followed by that many UTF-8 bytes, as WriteFull emits
		/// them.
		/// </summary>
		public static string GetStringFull(this Stream stream)
		{
			string value;
			
			if(!GetFull(stream, out value))
				throw new EndOfStreamException();
			
			return value;
		}

		public static Guid GetGuid(this Stream stream)
		{
			Guid value;
			
			if(!Get(stream, out value))
				throw new EndOfStreamException();
			
			return value;
		}
		
		
		public static DateTime GetDateTime(this Stream stream)
		{
			DateTime value;
			
			if(!Get(stream, out value))
				throw new EndOfStreamException();
			
			return value;
		}
		
		
		public static bool Get(this Stream stream, out byte[] value, int length)
		{
			if (stream == null)
				throw new NullReferenceException();

			// A negative length makes this allocation throw before anything is read.
			value = new byte[length];
			
			// Reads again until length bytes arrive; the stream ending first counts as failure.
			int totalRead = 0;
			while (totalRead < length)
			{
				int bytesRead = stream.Read(value, totalRead, length - totalRead);
				if (bytesRead <= 0)
					break;
				totalRead += bytesRead;
			}
			// Example: length 4 with 3 bytes left gives reads of 3 then 0, so totalRead is 3,
			// value becomes null and false is returned; length 0 never enters the loop and fails
			// here too.
			if (totalRead <= 0 || totalRead != length)
			{
				value = null;
				return false;
			}
			
			return true;
		}
		

		public static bool Get(this Stream stream, out char value)
		{
			if (stream == null)
				throw new NullReferenceException();

			// Reads sizeof(char) bytes through BitConverter, matching what Write(Stream, char)
			// emits.
			value = '\0';
			int sizeInBytes = sizeof(char);
			byte[] data = new byte[sizeInBytes];
			// A single Read call is made, so if the stream hands back fewer bytes than asked the
			// method returns false rather than reading again; the fixed-size overloads below work
			// the same way.
			int bytesRead = stream.Read(data, 0, sizeInBytes);
			if (bytesRead <= 0)
				return false;
			
			// If we have a bogus value, leave
			if (bytesRead != sizeInBytes)
				return false;
			
			value = BitConverter.ToChar(data, 0);
			return true;
		}

		/// <summary>
		/// sizeof(bool) is one byte, and BitConverter.ToBoolean gives true for any nonzero byte, so
		/// a stored 0x02 reads back as true.
		/// </summary>
		public static bool Get(this Stream stream, out bool value)
		{
			if (stream == null)
				throw new NullReferenceException();
			
			value = false;
			int sizeInBytes = sizeof(bool);
			byte[] data = new byte[sizeInBytes];
			int bytesRead = stream.Read(data, 0, sizeInBytes);
			if (bytesRead <= 0)
				return false;
			
			// If we have a bogus value, leave
			if (bytesRead != sizeInBytes)
				return false;
			
			value = BitConverter.ToBoolean(data, 0);
			return true;
		}
		
		
		/// <summary>
		/// ReadByte gives -1 at end of stream, otherwise 0 to 255; the cast keeps the bits, so 255
		/// becomes -1 and 128 becomes -128.
		/// </summary>
		public static bool Get(this Stream stream, out sbyte value)
		{
			if (stream == null)
				throw new NullReferenceException();

			value = 0;
			int signedByteValue = stream.ReadByte();
			if (signedByteValue == -1)
				return false;
			
			value = (sbyte)signedByteValue;
			return true;
		}
		
		
		/// <summary>
		/// Uses ReadByte's -1 sentinel instead of a buffer, so reaching the end of the stream is
		/// the only way this returns false.
		/// </summary>
		public static bool Get(this Stream stream, out byte value)
		{
			if (stream == null)
				throw new NullReferenceException();

			value = 0;
			int byteValue = stream.ReadByte();
			if (byteValue == -1)
				return false;

			value = (byte)byteValue;
			return true;
		}
		
		
		/// <summary>
		/// Two bytes in BitConverter order; on a little-endian machine the bytes 0x34 then 0x12
		/// give 0x1234.
		/// </summary>
		public static bool Get(this Stream stream, out short value)
		{
			if (stream == null)
				throw new NullReferenceException();

			value = 0;
			int sizeInBytes = sizeof(Int16);
			byte[] data = new byte[sizeInBytes];
			int bytesRead = stream.Read(data, 0, sizeInBytes);
			if (bytesRead <= 0)
				return false;
			
			// If we have a bogus value, leave
			if (bytesRead != sizeInBytes)
				return false;
			
			value = BitConverter.ToInt16(data, 0);
			return true;
		}
		
		
		public static bool Get(this Stream stream, out ushort value)
		{
			if (stream == null)
				throw new NullReferenceException();
			
			value = 0;
			int sizeInBytes = sizeof(UInt16);
			byte[] data = new byte[sizeInBytes];
			int bytesRead = stream.Read(data, 0, sizeInBytes);
			if (bytesRead <= 0)
				return false;
			
			// If we have a bogus value, leave
			if (bytesRead != sizeInBytes)
				return false;
			
			value = BitConverter.ToUInt16(data, 0);
			return true;
		}

		/// <summary>
		/// Four bytes; GetFull also reads its string length prefix through this overload.
		/// </summary>
		public static bool Get(this Stream stream, out int value)
		{
			if (stream == null)
				throw new NullReferenceException();
			
			value = 0;
			int sizeInBytes = sizeof(Int32);
			byte[] data = new byte[sizeInBytes];
			int bytesRead = stream.Read(data, 0, sizeInBytes);
			if (bytesRead <= 0)
				return false;
			
			// If we have a bogus value, leave
			if (bytesRead != sizeInBytes)
				return false;
			
			value = BitConverter.ToInt32(data, 0);
			return true;
		}

		public static bool Get(this Stream stream, out uint value)
		{
			if (stream == null)
				throw new NullReferenceException();
			
			value = 0;
			int sizeInBytes = sizeof(UInt32);
			byte[] data = new byte[sizeInBytes];
			int bytesRead = stream.Read(data, 0, sizeInBytes);
			if (bytesRead <= 0)
				return false;
			
			// If we have a bogus value, leave
			if (bytesRead != sizeInBytes)
				return false;
			
			value = BitConverter.ToUInt32(data, 0);
			return true;
		}
		
		/// <summary>
		/// Eight bytes; Get(out DateTime) reads the ToBinary form of a date through this overload.
		/// </summary>
		public static bool Get(this Stream stream, out long value)
		{
			if (stream == null)
				throw new NullReferenceException();
			
			value = 0;
			int sizeInBytes = sizeof(Int64);
			byte[] data = new byte[sizeInBytes];
			int bytesRead = stream.Read(data, 0, sizeInBytes);
			if (bytesRead <= 0)
				return false;
			
			// If we have a bogus value, leave
			if (bytesRead != sizeInBytes)
				return false;
			
			value = BitConverter.ToInt64(data, 0);
			return true;
		}

		public static bool Get(this Stream stream, out ulong value)
		{
			if (stream == null)
				throw new NullReferenceException();
			
			value = 0;
			int sizeInBytes = sizeof(UInt64);
			byte[] data = new byte[sizeInBytes];
			int bytesRead = stream.Read(data, 0, sizeInBytes);
			if (bytesRead <= 0)
				return false;
			
			// If we have a bogus value, leave
			if (bytesRead != sizeInBytes)
				return false;
			
			value = BitConverter.ToUInt64(data, 0);
			return true;
		}
		
		
		/// <summary>
		/// Four bytes in the single-precision layout that BitConverter.GetBytes(float) writes.
		/// </summary>
		public static bool Get(this Stream stream, out float value)
		{
			if (stream == null)
				throw new NullReferenceException();

			value = 0;
			int sizeInBytes = sizeof(Single);
			byte[] data = new byte[sizeInBytes];
			int bytesRead = stream.Read(data, 0, sizeInBytes);
			if (bytesRead <= 0)
				return false;
			
			// If we have a bogus value, leave
			if (bytesRead != sizeInBytes)
				return false;
			
			value = BitConverter.ToSingle(data, 0);
			return true;
		}

		public static bool Get(this Stream stream, out double value)
		{
			if (stream == null)
				throw new NullReferenceException();
			
			value = 0;
			int sizeInBytes = sizeof(Double);
			byte[] data = new byte[sizeInBytes];
			int bytesRead = stream.Read(data, 0, sizeInBytes);
			if (bytesRead <= 0)
				return false;
			
			// If we have a bogus value, leave
			if (bytesRead != sizeInBytes)
				return false;
			
			value = BitConverter.ToDouble(data, 0);
			return true;
		}

		/// <summary>
		/// The count byte limits the payload to 255 UTF-8 bytes, and a character may take several
		/// bytes, so the decoded string can be shorter than the count.
		/// </summary>
		public static bool GetOneByteCount(this Stream stream, out string value)
		{
			if (stream == null)
				throw new NullReferenceException();

			value = null;
			byte dataLength = 0;
			if (!Get(stream, out dataLength))
				return false;

			// A zero count leaves value null and still returns true, which matches what the writer
			// emits for null or empty strings.
			if(dataLength > 0)
			{
				byte[] data = new byte[dataLength];
				int bytesRead = stream.Read(data, 0, dataLength);
				if (bytesRead <= 0)
					return false;
				
				// If we have a bogus value, leave
				if (bytesRead != dataLength)
					return false;
				
				value = Encoding.UTF8.GetString(data);
			}

			return true;
		}

		/// <summary>
		/// Works like GetOneByteCount but with a two-byte UInt16 count, allowing payloads of up to
		/// 65535 bytes.
		/// </summary>
		public static bool GetTwoByteCount(this Stream stream, out string value)
		{
			if (stream == null)
				throw new NullReferenceException();
			
			value = null;
			UInt16 dataLength = 0;
			if (!Get(stream, out dataLength))
				return false;
			
			if(dataLength > 0)
			{
				byte[] data = new byte[dataLength];
				int bytesRead = stream.Read(data, 0, dataLength);
				if (bytesRead <= 0)
					return false;
				
				// If we have a bogus value, leave
				if (bytesRead != dataLength)
					return false;
				
				value = Encoding.UTF8.GetString(data);
			}
			
			return true;
		}

		public static bool GetFull(this Stream stream, out string value)
		{
			if (stream == null)
				throw new NullReferenceException();
			
			value = null;
			Int32 dataLength = 0;
			if (!Get(stream, out dataLength))
				return false;
			
			// A zero or negative count leaves value null and returns true without reading any
			// further bytes.
			if(dataLength > 0)
			{
				// Reads in blocks so a large count does not rely on one Read returning everything.
				byte[] data = ReadCounted(stream, dataLength);
				
				// If we have a bogus value, leave
				if (data == null)
					return false;
				
				value = Encoding.UTF8.GetString(data);
			}
			
			return true;
		}

		/// <summary>
		/// Gathers exactly length bytes, at most 81920 per Read, and returns null if the stream
		/// ends early. Example: length 200000 uses an 81920-byte block, reads 81920, 81920 and
		/// 36160 bytes, then returns the 200000-byte array.
		/// </summary>
		private static byte[] ReadCounted(Stream stream, int length)
		{
			byte[] block = new byte[Math.Min(length, 81920)];
			using (MemoryStream buffer = new MemoryStream(block.Length))
			{
				int remaining = length;
				while (remaining > 0)
				{
					int bytesRead = stream.Read(block, 0, Math.Min(remaining, block.Length));
					if (bytesRead <= 0)
						return null;
					
					buffer.Write(block, 0, bytesRead);
					remaining -= bytesRead;
				}
				
				return buffer.ToArray();
			}
		}
		
		/// <summary>
		/// Sizes the buffer from Guid.Empty.ToByteArray, which is 16 bytes, and rebuilds the Guid
		/// from the same byte layout that Write(Guid) produces.
		/// </summary>
		public static bool Get(this Stream stream, out Guid value)
		{
			if (stream == null)
				throw new NullReferenceException();
			
			value = Guid.Empty;
			byte[] data = Guid.Empty.ToByteArray();
			int bytesRead = stream.Read(data, 0, data.Length);
			if (bytesRead <= 0)
				return false;
			
			// If we have a bogus value, leave
			if (bytesRead != data.Length)
				return false;
			
			value = new Guid(data);
			return true;
		}
		
		/// <summary>
		/// FromBinary restores both the ticks and the Kind that ToBinary packed into the long.
		/// </summary>
		public static bool Get(this Stream stream, out DateTime value)
		{
			if (stream == null)
				throw new NullReferenceException();
			
			value = new DateTime();
			long binaryDate = 0;
			if (!Get(stream, out binaryDate))
				return false;
			
			value = DateTime.FromBinary(binaryDate);
			return true;
		}
		
		/// <summary>
		/// Writes the raw bytes with no length prefix, and nothing at all for a null or empty
		/// array, so the reader must know the length from elsewhere, as GetBytes requires.
		/// </summary>
		public static void Write(this Stream stream, byte[] data)
		{
			if(stream == null)
				return;

			if(data == null)
				return;

			if(data.Length == 0)
				return;

			stream.Write(data, 0, data.Length);
		}

		/// <summary>
		/// Writes two bytes, the layout that Get(out char) reads back.
		/// </summary>
		public static void Write(this Stream stream, char data)
		{
			if(stream == null)
				return;
			
			byte[] dataBytes = BitConverter.GetBytes(data);
			stream.Write(dataBytes, 0 , dataBytes.Length);
		}
	
		public static void Write(this Stream stream, bool data)
		{
			if(stream == null)
				return;

			byte[] dataBytes = BitConverter.GetBytes(data);
			stream.Write(dataBytes, 0 , dataBytes.Length);
		}
		
		
		public static void Write(this Stream stream, byte data)
		{
			if(stream == null)
				return;
			
			byte[] dataBytes = new byte[1];
			dataBytes[0] = data;
			stream.Write(dataBytes, 0 , dataBytes.Length);
		}

		/// <summary>
		/// The cast keeps the bit pattern, so -1 goes out as 0xFF.
		/// </summary>
		public static void Write(this Stream stream, sbyte data)
		{
			if(stream == null)
				return;
			
			byte[] dataBytes = new byte[1];
			dataBytes[0] = (byte)data;
			stream.Write(dataBytes, 0 , dataBytes.Length);
		}

		public static void Write(this Stream stream, short data)
		{
			if(stream == null)
				return;
			
			byte[] dataBytes = BitConverter.GetBytes(data);
			stream.Write(dataBytes, 0 , dataBytes.Length);
		}
		
	
		
		public static void Write(this Stream stream, ushort data)
		{
			if(stream == null)
				return;
			
			byte[] dataBytes = BitConverter.GetBytes(data);
			stream.Write(dataBytes, 0 , dataBytes.Length);
		}
		
		public static void Write(this Stream stream, int data)
		{
			if(stream == null)
				return;
			
			byte[] dataBytes = BitConverter.GetBytes(data);
			stream.Write(dataBytes, 0 , dataBytes.Length);
		}
		
		
		public static void Write(this Stream stream, uint data)
		{
			if(stream == null)
				return;
			
			byte[] dataBytes = BitConverter.GetBytes(data);
			stream.Write(dataBytes, 0 , dataBytes.Length);
		}
		
		public static void Write(this Stream stream, long data)
		{
			if(stream == null)
				return;
			
			byte[] dataBytes = BitConverter.GetBytes(data);
			stream.Write(dataBytes, 0 , dataBytes.Length);
		}
		

		public static void Write(this Stream stream, ulong data)
		{
			if(stream == null)
				return;
			
			byte[] dataBytes = BitConverter.GetBytes(data);
			stream.Write(dataBytes, 0 , dataBytes.Length);
		}
		

		public static void Write(this Stream stream, float data)
		{
			if(stream == null)
				return;
			
			byte[] dataBytes = BitConverter.GetBytes(data);
			stream.Write(dataBytes, 0 , dataBytes.Length);
		}


		public static void Write(this Stream stream, double data)
		{
			if(stream == null)
				return;
			
			byte[] dataBytes = BitConverter.GetBytes(data);
			stream.Write(dataBytes, 0 , dataBytes.Length);
		}

		/// <summary>
		/// Writes one count byte, then the UTF-8 bytes; null and empty both become a zero count.
		/// For example, a two-character string whose second character needs two UTF-8 bytes writes
		/// count 3, then 3 bytes.
		/// </summary>
		public static void WriteOneByteCount(this Stream stream, string data)
		{
			if(stream == null)
				return;

			byte[] dataString = null;
			byte length = 0;
			if (!String.IsNullOrEmpty(data))
			{
				dataString = Encoding.UTF8.GetBytes(data);
				// The count is in UTF-8 bytes, not characters. A string the one-byte count can't
				// hold is refused rather than cut short.
				if (dataString.Length > byte.MaxValue)
					throw new ArgumentOutOfRangeException("data");
				length = (byte)dataString.Length;
			}

			stream.WriteByte(length);
			if(length > 0)
			{
				stream.Write(dataString, 0, length);
			}
		}

		/// <summary>
		/// Writes a two-byte UInt16 count from BitConverter, then the UTF-8 bytes; GetTwoByteCount
		/// reads this layout.
		/// </summary>
		public static void WriteTwoByteCount(this Stream stream, string data)
		{
			if(stream == null)
				return;
			
			byte[] dataString = null;
			UInt16 length = 0;
			if (!String.IsNullOrEmpty(data))
			{
				dataString = Encoding.UTF8.GetBytes(data);
				length = (UInt16)dataString.Length;
			}

			byte[] dataLength = BitConverter.GetBytes(length);
			stream.Write(dataLength, 0, dataLength.Length);

			if(length > 0)
			{
				stream.Write(dataString, 0, length);
			}
		}

		/// <summary>
		/// Writes a four-byte Int32 count, then the UTF-8 bytes; GetFull reads it back and returns
		/// null for a zero count.
		/// </summary>
		public static void WriteFull(this Stream stream, string data)
		{
			if(stream == null)
				return;
			
			byte[] dataString = null;
			Int32 length = 0;
			if (!String.IsNullOrEmpty(data))
			{
				dataString = Encoding.UTF8.GetBytes(data);
				length = dataString.Length;
			}

			byte[] dataLength = BitConverter.GetBytes(length);
			stream.Write(dataLength, 0, dataLength.Length);
			
			if(length > 0)
			{
				stream.Write(dataString, 0, length);
			}
		}

		/// <summary>
		/// Writes the 16 bytes from ToByteArray, the layout Get(out Guid) expects.
		/// </summary>
		public static void Write(this Stream stream, Guid data)
		{
			if(stream == null)
				return;

			byte[] dataBytes = data.ToByteArray();
			stream.Write(dataBytes, 0, dataBytes.Length);
		}

		/// <summary>
		/// Stored as the eight-byte ToBinary value so that Get(out DateTime) can restore ticks and
		/// Kind together.
		/// </summary>
		public static void Write(this Stream stream, DateTime data)
		{
			if(stream == null)
				return;
			
			long binaryDate = data.ToBinary();
			byte[] dataBytes = BitConverter.GetBytes(binaryDate);
			stream.Write(dataBytes, 0, dataBytes.Length);
		}
	}
}
