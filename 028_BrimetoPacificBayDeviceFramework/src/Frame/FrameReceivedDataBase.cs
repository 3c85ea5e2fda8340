using System;
using System.Linq;

using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Core.Framing;


namespace Brimeto.PacificBay.Device.Framework.Frame
{
	/// <summary>
	/// Base class for unpacking <see cref="IFrameData"/> into a int, double, and so on.
	/// </summary>
	public abstract class FrameReceivedDataBase : FrameData, IFrameReceivedData
	{
		#region Properties

		/// <summary>
		/// Gets/sets the frame ID.
		/// </summary>
		/// <remarks>
		/// Implementers must ensure this value is set when an <see cref="IFrameData"/>
		/// frame is built.
		/// </remarks>
		public Int32 ID { get; protected set; }

		/// <summary>
		/// Gets/sets the index at which the payload starts.
		/// </summary>
		public Int32 PayloadStartIndex { get; protected set; }

		/// <summary>
		/// Gets/sets the payload length.
		/// </summary>
		public Int32 PayloadLength { get; protected set; }

		/// <summary>
		/// See <see cref="IPublishable"/>.
		/// </summary>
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
				// A frame is valid only once it is complete and stamped. Complete sets the stamp
				// and Reset clears it.
				if (Timestamp == null || !IsComplete)
					return false;

				return true;
			}
			set
			{
				// Setting the property only adds or removes the timestamp. Setting it true on an
				// incomplete frame still leaves IsValid false.
				if (!value)
					Timestamp = null;
				else
					Timestamp = new Timestamp();
			}
		}

		/// <summary>
		/// Gets/sets the frames which have been completed.
		/// </summary>
		public UInt32 CompletedFramesCount { get; private set; }

		#endregion

		#region Construction

		/// <summary>
		/// Default constructor.
		/// </summary>
		public FrameReceivedDataBase() : base(ByteOrderType.LittleEndian)
		{
			// The value -1 marks ID, payload start and length as not yet found until the
			// converter's Build sets them.
			ID = -1;
			PayloadStartIndex = -1;
			PayloadLength = -1;

			Timestamp = null;
		}

		/// <summary>
		/// Constructor with specific Byte ordering.
		/// </summary>
		/// <param name="byteOrder"></param>
		public FrameReceivedDataBase(ByteOrderType byteOrder) : base(byteOrder)
		{
			ID = -1;
			PayloadStartIndex = -1;
			PayloadLength = -1;

			Timestamp = null;
		}

		#endregion

		#region Interface Methods

		/// <summary>
		/// Updates the frame with incoming data until
		/// completion or error.
		/// </summary>
		/// <param name="data"></param>
		/// <returns>
		/// <see cref="FrameReceivedState"/>
		/// </returns>
		/// <remarks>
		/// This must be implemented in the specific
		/// converter which must set <see cref="IFrameReceivedData.ID"/>,
		/// <see cref="IFrameReceivedData.PayloadStartIndex"/> and
		/// <see cref="IFrameReceivedData.PayloadLength"/> as soon as they have been
		/// identified/calculated. Once built, a frame then provides easy access to
		/// any of its payload data using one of the "Get" functions.
		/// </remarks>
		public virtual FrameReceivedState Build(Byte data)
		{
			// The base does not implement Build. Each concrete frame must override it, and
			// BasicInputConverter calls it on every byte.
			throw new NotImplementedException();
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
			// The counter is incremented before base.Complete runs, so it counts every call,
			// whatever the base does.
			++CompletedFramesCount;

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
		/// Gets a byte[] of the requested length from the next frame
		/// data available within the store.
		/// </summary>
		/// <param name="length">length to get.</param>
		/// <returns>Requested value.</returns>
		public Byte[] GetValue(Int32 length)
		{
			// Only a null Store gets a null result. A length that runs past the end of Store makes
			// Array.Copy throw before Index moves.
			if (Store == null)
				return null;

			Byte[] value = new Byte[length];

			Array.Copy(Store, base.Index, value, 0, length);

			// The bytes are reversed when the frame's order differs from the system order, so
			// BitConverter reads them in the system order. On a little-endian host with a
			// big-endian frame, Store bytes 01 02 become 02 01.
			if (ByteOrdering.SystemOrder != ByteOrder)
				Array.Reverse(value);

			// Index moves on by length, so each call reads the next field. Reading a 4-byte value
			// from index 6 leaves Index at 10.
			Index += length;

			return value;
		}

		/// <summary>
		/// Gets a byte[] of the requested length from the next frame
		/// data available within the store.
		/// </summary>
		/// <param name="length">length to get.</param>
		/// <param name="reverse">
		/// Flag to indicate whether Byte order should be changed (Little <-> Big endian).
		/// </param>
		/// <returns>Requested value.</returns>
		public Byte[] GetValue(Int32 length, Boolean reverse)
		{
			Byte[] value = GetValue(length);
			
			// If GetValue returned null because Store was null, Array.Reverse throws here when
			// reverse is true.
			if (reverse)
				Array.Reverse(value);

			return value;
		}

		/// <summary>
		/// Outputs the value of the requested length from the next
		/// frame data available within the store.
		/// </summary>
		/// <param name="data"></param>
		/// <param name="length">length to get.</param>
		public void GetValue(out Byte[] data, Int32 length)
		{
			data = GetValue(length);
		}

		/// <summary>
		/// Outputs the value of the requested length from the next
		/// frame data available within the store.
		/// </summary>
		/// <param name="data"></param>
		/// <param name="length">length to get.</param>
		/// <param name="reverse">
		/// Flag to indicate whether Byte order should be changed (Little <-> Big endian).
		/// </param>
		public void GetValue(out Byte[] data, Int32 length, Boolean reverse)
		{
			data = GetValue(length, reverse);
		}

		/// <summary>
		/// Gets/outputs the Byte from the next frame data available within
		/// the store.
		/// </summary>
		/// <param name="numval">Out parameter to receive value.</param>
		public void GetValue(out Byte numval)
		{
			// Byte is always considered big endian when stored as an
			// array, therefore no conversion is required.
			numval = Store[Index++];
		}

		/// <summary>
		/// Gets/outputs the Int16 from the next frame data available within
		/// the store.
		/// </summary>
		/// <param name="numval">Out parameter to receive value.</param>
		public void GetValue(out Int16 numval)
		{
			// Passing false keeps only the ordering applied in GetValue(Int32). The typed readers
			// below follow the same pattern and read 2, 4 or 8 bytes.
			Byte[] value = GetValue(2, false);
			numval = BitConverter.ToInt16(value, 0);
		}

		/// <summary>
		/// Gets/outputs the Int16 from the next frame data available within
		/// the store.
		/// </summary>
		/// <param name="numval">Out parameter to receive value.</param>
		/// <param name="reverse">
		/// Flag to indicate whether the Byte order should be changed (Little <-> Big endian).
		/// </param>
		public void GetValue(out Int16 numval, Boolean reverse)
		{
			Byte[] value = GetValue(2, reverse);
			numval = BitConverter.ToInt16(value, 0);
		}

		public void GetValue(out UInt16 numval)
		{
			Byte[] value = GetValue(2, false);
			numval = BitConverter.ToUInt16(value, 0);
		}

		public void GetValue(out UInt16 numval, Boolean reverse)
		{
			Byte[] value = GetValue(2, reverse);
			numval = BitConverter.ToUInt16(value, 0);
		}

		public void GetValue(out Int32 numval)
		{
			Byte[] value = GetValue(4, false);
			numval = BitConverter.ToInt32(value, 0);
		}

		public void GetValue(out Int32 numval, Boolean reverse)
		{
			Byte[] value = GetValue(4, reverse);
			numval = BitConverter.ToInt32(value, 0);
		}

		public void GetValue(out UInt32 numval)
		{
			Byte[] value = GetValue(4, false);
			numval = BitConverter.ToUInt32(value, 0);
		}

		public void GetValue(out UInt32 numval, Boolean reverse)
		{
			Byte[] value = GetValue(4, reverse);
			numval = BitConverter.ToUInt32(value, 0);
		}

		public void GetValue(out Int64 numval)
		{
			Byte[] value = GetValue(8, false);
			numval = BitConverter.ToInt64(value, 0);
		}

		public void GetValue(out Int64 numval, Boolean reverse)
		{
			Byte[] value = GetValue(8, reverse);
			numval = BitConverter.ToInt64(value, 0);
		}

		public void GetValue(out UInt64 numval)
		{
			Byte[] value = GetValue(8, false);
			numval = BitConverter.ToUInt64(value, 0);
		}

		public void GetValue(out UInt64 numval, Boolean reverse)
		{
			Byte[] value = GetValue(8, reverse);
			numval = BitConverter.ToUInt64(value, 0);
		}

		public void GetValue(out Single numval)
		{
			Byte[] value = GetValue(4, false);
			numval = BitConverter.ToSingle(value, 0);
		}

		public void GetValue(out Single numval, Boolean reverse)
		{
			Byte[] value = GetValue(4, reverse);
			numval = BitConverter.ToSingle(value, 0);
		}

		public void GetValue(out Double numval)
		{
			Byte[] value = GetValue(8, false);
			numval = BitConverter.ToDouble(value, 0);
		}

		public void GetValue(out Double numval, Boolean reverse)
		{
			Byte[] value = GetValue(8, reverse);
			numval = BitConverter.ToDouble(value, 0);
		}

		/// <summary>
		/// The returning forms give the same results as the out forms above and also move Index on
		/// by the value's size.
		/// </summary>
		public Int16 GetInt16Value()
		{
			Byte[] value = GetValue(2, false);
			return (BitConverter.ToInt16(value, 0));
		}

		public Int16 GetInt16Value(Boolean reverse)
		{
			Byte[] value = GetValue(2, reverse);
			return(BitConverter.ToInt16(value, 0));
		}

		public UInt16 GetUInt16Value()
		{
			Byte[] value = GetValue(2, false);
			return (BitConverter.ToUInt16(value, 0));
		}

		public UInt16 GetUInt16Value(Boolean reverse)
		{
			Byte[] value = GetValue(2, reverse);
			return (BitConverter.ToUInt16(value, 0));
		}

		public Int32 GetInt32Value()
		{
			Byte[] value = GetValue(4, false);
			return (BitConverter.ToInt32(value, 0));
		}

		public Int32 GetInt32Value(Boolean reverse)
		{
			Byte[] value = GetValue(4, reverse);
			return (BitConverter.ToInt32(value, 0));
		}

		public UInt32 GetUInt32Value()
		{
			Byte[] value = GetValue(4, false);
			return (BitConverter.ToUInt32(value, 0));
		}

		public UInt32 GetUInt32Value(Boolean reverse)
		{
			Byte[] value = GetValue(4, reverse);
			return (BitConverter.ToUInt32(value, 0));
		}

		public Int64 GetInt64Value()
		{
			Byte[] value = GetValue(8, false);
			return (BitConverter.ToInt64(value, 0));
		}

		public Int64 GetInt64Value(Boolean reverse)
		{
			Byte[] value = GetValue(8, reverse);
			return (BitConverter.ToInt64(value, 0));
		}

		public UInt64 GetUInt64Value()
		{
			Byte[] value = GetValue(8, false);
			return (BitConverter.ToUInt64(value, 0));
		}

		public UInt64 GetUInt64Value(Boolean reverse)
		{
			Byte[] value = GetValue(8, reverse);
			return (BitConverter.ToUInt64(value, 0));
		}

		public Single GetSingleValue()
		{
			Byte[] value = GetValue(4, false);
			return (BitConverter.ToSingle(value, 0));
		}

		public Single GetSingleValue(Boolean reverse)
		{
			Byte[] value = GetValue(4, reverse);
			return (BitConverter.ToSingle(value, 0));
		}

		public Double GetDoubleValue()
		{
			Byte[] value = GetValue(8, false);
			return (BitConverter.ToDouble(value, 0));
		}

		public Double GetDoubleValue(Boolean reverse)
		{
			Byte[] value = GetValue(8, reverse);
			return (BitConverter.ToDouble(value, 0));
		}

		#endregion

		#region Protected Construction

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="other"></param>
		protected FrameReceivedDataBase(FrameReceivedDataBase other) : base(other)
		{
			// The base(other) initializer runs first, so a null other may already fail inside
			// FrameData before this check is reached.
			if (other == null)
				throw new ArgumentNullException("other");

			ID = other.ID;
			PayloadStartIndex = other.PayloadStartIndex;
			PayloadLength = other.PayloadLength;
			CompletedFramesCount = other.CompletedFramesCount;
			// The copy shares the same Timestamp instance as the original.
			Timestamp = other.Timestamp;
		}

		#endregion
	}

}
