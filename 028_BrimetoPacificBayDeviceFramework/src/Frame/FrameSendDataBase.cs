using System;
using System.Linq;

using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Core.Framing;


namespace Brimeto.PacificBay.Device.Framework.Frame
{
	/// <summary>
	/// Base class for an object used when sending binary data.
	/// </summary>
	public abstract class FrameSendDataBase : FrameData, IFrameSendData
	{
		#region Properties

		/// <summary>
		/// See <see cref="IPublishable"/>.
		/// </summary>
		/// <remarks>
		/// Implementers/overriders must ensure this value is
		/// set if/when this instance is built.
		/// </remarks>
		public ITimestamp Timestamp { get; set; }

		/// <summary>
		/// See <see cref="IPublishable"/>.
		/// </summary>
		/// <remarks>
		/// Overriders should be sure to call base.IsValid to ensure
		/// this top-level check of validity is made.
		/// </remarks>
		public virtual Boolean IsValid
		{
			get
			{
				// The same validity rule as in FrameReceivedDataBase: the frame must be complete
				// and stamped.
				if (Timestamp == null || !IsComplete)
					return false;

				return true;
			}
			set
			{
				if (!value)
					Timestamp = null;
				else
					Timestamp = new Timestamp();
			}
		}

		#endregion

		#region Construction

		/// <summary>
		/// Default constructor.
		/// </summary>
		public FrameSendDataBase()
		{
			// This calls FrameData's parameterless constructor, unlike FrameReceivedDataBase,
			// which passes LittleEndian explicitly.
			Timestamp = null;
		}

		/// <summary>
		/// Constructor with specific Byte ordering.
		/// </summary>
		/// <param name="byteOrder"></param>
		public FrameSendDataBase(ByteOrderType byteOrder) : base(byteOrder)
		{
			Timestamp = null;
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="frame"></param>
		public FrameSendDataBase(FrameSendDataBase frame) : base(frame)
		{
			// The frame is dereferenced with no null check. The copy shares the source's Timestamp
			// instance.
			Timestamp = frame.Timestamp;
		}

		#endregion

		#region Public Operations

		/// <summary>
		/// See <see cref="FrameData.Complete"/>.
		/// </summary>
		/// <remarks>
		/// Overriders must ensure this function is called.
		/// </remarks>
		public override void Complete()
		{
			base.Complete();

			Timestamp = new Timestamp();
		}

		/// <summary>
		/// See <see cref="FrameData.Reset"/>.
		/// </summary>
		/// <remarks>
		/// Overriders must ensure this function is called.
		/// </remarks>
		public override void Reset()
		{
			base.Reset();

			Timestamp = null;
		}

		/// <summary>
		/// Adds the provided data to the current storage array.
		/// </summary>
		/// <param name="data"></param>
		/// <param name="length">length of the data to be added.</param>
		public virtual void Add(Byte[] data, Int16 length)
		{
			// Store is expected to grow by length, because the copy below writes into its last
			// length bytes.
			AddStorage(length);

			// Copy data into store.
			Array.Copy(data, 0, Store, Store.Length - length, length);

			// Position the index at the end of the data.
			Index += length;
		}

		/// <summary>
		/// Adds the provided data to the current storage array.
		/// </summary>
		/// <param name="data"></param>
		/// <param name="length">length of the data to be added.</param>
		/// <param name="reverse">
		/// Flag to indicate whether Byte order should be changed (Little <-> Big endian).
		/// </param>
		public virtual void Add(Byte[] data, Int16 length, Boolean reverse)
		{
			// Reversal is done on a clone, so the caller's array is never changed. Only the leading
			// length bytes are reversed, so with a length shorter than data it is the leading bytes
			// that get added, reversed.
			Byte[] newData = data;

			if (reverse)
			{
				newData = (Byte[])data.Clone();
				Array.Reverse(newData, 0, length);
			}

			Add(newData, length);
		}

		#endregion
	}
}
