using System;

namespace Brimeto.PacificBay.Core.Framing
{
	/// <summary>
	/// Byte storage of a frame. The store grows with each byte added and always holds exactly the
	/// frame's bytes, so it can be sent as it is.
	/// </summary>
	public class FrameData : IFrameData
	{
		#region Properties

		public Byte[] Store { get; private set; }

		public Int32 Count
		{
			get { return Store.Length; }
		}

		public Int32 Index { get; set; }

		public ByteOrderType ByteOrder { get; private set; }

		public Boolean IsComplete { get; private set; }

		#endregion

		#region Construction

		/// <summary>
		/// Frame in the system's byte order.
		/// </summary>
		public FrameData() : this(ByteOrdering.SystemOrder)
		{
		}

		public FrameData(ByteOrderType byteOrder)
		{
			ByteOrder = byteOrder;
			Store = new Byte[0];
			Index = 0;
			IsComplete = false;
		}

		/// <summary>
		/// Copy constructor; the copy has its own store.
		/// </summary>
		public FrameData(FrameData other)
		{
			if (other == null)
				throw new ArgumentNullException("other");

			ByteOrder = other.ByteOrder;
			Store = (Byte[])other.Store.Clone();
			Index = other.Index;
			IsComplete = other.IsComplete;
		}

		#endregion

		#region Public Operations

		/// <summary>
		/// Appends one byte and moves the index past it.
		/// </summary>
		public void Add(Byte data)
		{
			AddStorage(1);

			Store[Store.Length - 1] = data;

			++Index;
		}

		/// <summary>
		/// Marks the frame as complete.
		/// </summary>
		public virtual void Complete()
		{
			IsComplete = true;
		}

		/// <summary>
		/// Empties the frame so it can be built again.
		/// </summary>
		public virtual void Reset()
		{
			Store = new Byte[0];
			Index = 0;
			IsComplete = false;
		}

		#endregion

		#region Protected Operations

		/// <summary>
		/// Grows the store by length bytes at its end.
		/// </summary>
		protected void AddStorage(Int32 length)
		{
			Byte[] store = Store;

			Array.Resize(ref store, store.Length + length);

			Store = store;
		}

		#endregion
	}
}
