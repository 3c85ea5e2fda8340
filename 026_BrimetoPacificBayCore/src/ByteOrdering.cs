using System;
using System.Buffers.Binary;

namespace Brimeto.PacificBay.Core
{
	public static class ByteOrdering
	{
		/// <summary>
		/// The byte order of this machine, the order BitConverter reads and writes.
		/// </summary>
		public static ByteOrderType SystemOrder
		{
			get { return BitConverter.IsLittleEndian ? ByteOrderType.LittleEndian : ByteOrderType.BigEndian; }
		}

		/// <summary>
		/// Swaps the bytes of the value when order differs from the system order, so it converts
		/// both ways between the system order and the given order.
		/// </summary>
		public static UInt16 Convert(UInt16 value, ByteOrderType order)
		{
			if (order == SystemOrder)
				return value;

			return BinaryPrimitives.ReverseEndianness(value);
		}

		public static UInt32 Convert(UInt32 value, ByteOrderType order)
		{
			if (order == SystemOrder)
				return value;

			return BinaryPrimitives.ReverseEndianness(value);
		}
	}
}
