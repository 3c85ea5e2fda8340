using System;

namespace Brimeto.PacificBay.Core.Framing
{
	/// <summary>
	/// The bytes of one frame with a read/write position and the byte order of its multi-byte
	/// values.
	/// </summary>
	public interface IFrameData
	{
		/// <summary>
		/// The frame's bytes, exactly <see cref="Count"/> of them.
		/// </summary>
		Byte[] Store { get; }

		Int32 Count { get; }

		/// <summary>
		/// Position of the next byte to read; adding moves it to the end.
		/// </summary>
		Int32 Index { get; set; }

		ByteOrderType ByteOrder { get; }

		Boolean IsComplete { get; }

		/// <summary>
		/// Appends one byte.
		/// </summary>
		void Add(Byte data);

		void Complete();

		void Reset();
	}
}
