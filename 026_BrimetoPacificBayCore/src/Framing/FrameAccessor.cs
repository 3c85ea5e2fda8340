using System;
using System.Collections.ObjectModel;
using System.Text;

namespace Brimeto.PacificBay.Core.Framing
{
	/// <summary>
	/// Reads values from a frame at its index, moving the index past each value, and appends values
	/// to a frame. Multi-byte values are read and written in the frame's byte order unless another
	/// order is given; strings are ASCII.
	/// </summary>
	public static class FrameAccessor
	{
		#region Readers

		/// <summary>
		/// Gets the next byte.
		/// </summary>
		public static Byte GetValue(this IFrameData frame)
		{
			Byte value = frame.Store[frame.Index];

			++frame.Index;

			return value;
		}

		/// <summary>
		/// Gets the next length bytes as they stand in the frame.
		/// </summary>
		public static Byte[] GetValue(this IFrameData frame, Int32 length)
		{
			Byte[] value = new Byte[length];

			Array.Copy(frame.Store, frame.Index, value, 0, length);

			frame.Index += length;

			return value;
		}

		/// <summary>
		/// Gets the next length bytes, reversed if reverse is set.
		/// </summary>
		public static void GetValue(this IFrameData frame, out Byte[] data, Int32 length, Boolean reverse)
		{
			data = GetValue(frame, length);

			if (reverse)
				Array.Reverse(data);
		}

		public static void GetValue(this IFrameData frame, out Byte value)
		{
			value = GetValue(frame);
		}

		public static void GetValue(this IFrameData frame, out Int16 value)
		{
			value = BitConverter.ToInt16(GetOrdered(frame, sizeof(Int16)), 0);
		}

		public static void GetValue(this IFrameData frame, out UInt16 value)
		{
			value = BitConverter.ToUInt16(GetOrdered(frame, sizeof(UInt16)), 0);
		}

		public static void GetValue(this IFrameData frame, out Int32 value)
		{
			value = BitConverter.ToInt32(GetOrdered(frame, sizeof(Int32)), 0);
		}

		/// <summary>
		/// Gets a signed integer length bytes wide (at most 8) in the given byte order; for
		/// example the 6-byte value FF FF FF FF FF FE in big-endian order gives -2.
		/// </summary>
		public static void GetValue(this IFrameData frame, out Int64 value, Int32 length, ByteOrderType order)
		{
			Byte[] data = GetValue(frame, length);

			if (order == ByteOrderType.LittleEndian)
				Array.Reverse(data);

			value = 0;
			foreach (Byte item in data)
				value = (value << 8) | item;

			// Widen the sign bit of the top byte read.
			if (length > 0 && length < sizeof(Int64))
			{
				Int32 shift = 8 * (sizeof(Int64) - length);
				value = (value << shift) >> shift;
			}
		}

		public static SByte GetSByteValue(this IFrameData frame)
		{
			return (SByte)GetValue(frame);
		}

		public static Int16 GetInt16Value(this IFrameData frame)
		{
			Int16 value;
			GetValue(frame, out value);
			return value;
		}

		public static UInt16 GetUInt16Value(this IFrameData frame)
		{
			UInt16 value;
			GetValue(frame, out value);
			return value;
		}

		public static Int32 GetInt32Value(this IFrameData frame)
		{
			Int32 value;
			GetValue(frame, out value);
			return value;
		}

		public static UInt32 GetUInt32Value(this IFrameData frame)
		{
			return BitConverter.ToUInt32(GetOrdered(frame, sizeof(UInt32)), 0);
		}

		/// <summary>
		/// Gets count consecutive UInt32 values.
		/// </summary>
		public static ReadOnlyCollection<UInt32> GetUInt32Values(this IFrameData frame, Int32 count)
		{
			UInt32[] values = new UInt32[count];

			for (Int32 i = 0; i < count; ++i)
				values[i] = GetUInt32Value(frame);

			return new ReadOnlyCollection<UInt32>(values);
		}

		public static Single GetSingleValue(this IFrameData frame)
		{
			return BitConverter.ToSingle(GetOrdered(frame, sizeof(Single)), 0);
		}

		public static Double GetDoubleValue(this IFrameData frame)
		{
			return BitConverter.ToDouble(GetOrdered(frame, sizeof(Double)), 0);
		}

		/// <summary>
		/// Gets the next length bytes as ASCII text.
		/// </summary>
		public static String GetStringValue(this IFrameData frame, Int32 length)
		{
			return Encoding.ASCII.GetString(GetValue(frame, length));
		}

		#endregion

		#region Writers

		public static void Add(this IFrameData frame, Byte value)
		{
			frame.Add(value);
		}

		public static void Add(this IFrameData frame, Int16 value)
		{
			AddOrdered(frame, BitConverter.GetBytes(value));
		}

		public static void Add(this IFrameData frame, UInt16 value)
		{
			AddOrdered(frame, BitConverter.GetBytes(value));
		}

		public static void Add(this IFrameData frame, UInt32 value)
		{
			AddOrdered(frame, BitConverter.GetBytes(value));
		}

		public static void Add(this IFrameData frame, UInt64 value)
		{
			AddOrdered(frame, BitConverter.GetBytes(value));
		}

		public static void Add(this IFrameData frame, Double value)
		{
			AddOrdered(frame, BitConverter.GetBytes(value));
		}

		/// <summary>
		/// Appends length bytes of data from index, as they stand.
		/// </summary>
		public static void Add(this IFrameData frame, Byte[] data, Int32 index, Int32 length)
		{
			for (Int32 i = index; i < index + length; ++i)
				frame.Add(data[i]);
		}

		/// <summary>
		/// Appends the text as ASCII bytes, in reverse order if reverse is set.
		/// </summary>
		public static void Add(this IFrameData frame, String value, Boolean reverse)
		{
			Byte[] data = Encoding.ASCII.GetBytes(value);

			if (reverse)
				Array.Reverse(data);

			foreach (Byte item in data)
				frame.Add(item);
		}

		#endregion

		#region Private Operations

		/// <summary>
		/// Gets the next length bytes in the system's order, ready for BitConverter.
		/// </summary>
		private static Byte[] GetOrdered(IFrameData frame, Int32 length)
		{
			Byte[] value = GetValue(frame, length);

			if (frame.ByteOrder != ByteOrdering.SystemOrder)
				Array.Reverse(value);

			return value;
		}

		/// <summary>
		/// Appends bytes given in the system's order in the frame's order.
		/// </summary>
		private static void AddOrdered(IFrameData frame, Byte[] value)
		{
			if (frame.ByteOrder != ByteOrdering.SystemOrder)
				Array.Reverse(value);

			foreach (Byte item in value)
				frame.Add(item);
		}

		#endregion
	}
}
