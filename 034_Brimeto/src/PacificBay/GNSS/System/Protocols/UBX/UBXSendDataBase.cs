namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX
{
	using global::System;
	using Brimeto.PacificBay.Core;
	using Brimeto.PacificBay.Device.Framework.Basic;
	using Brimeto.PacificBay.GNSS.System.Protocols.UBX.SendData;

	internal abstract class UBXSendDataBase :
		BasicSendDataBase,
		IUBXSendData
	{
		/// <summary>
		/// Returns the byte at index 2, which Initialise writes as the high byte of the message ID.
		/// Arrays of four bytes or fewer give 0.
		/// </summary>
		public static UBXSendDataID ExtractID(Byte[] store)
		{
			Byte id = 0;
			if (3 < store.Length)
			{
				id = store[2];
			}
			return (UBXSendDataID)id;
		}

		/// <summary>
		/// Gets the id.
		/// </summary>
		public UBXSendDataID ID { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="UBXSendDataBase"/> class.
		/// </summary>
		public UBXSendDataBase()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="UBXSendDataBase"/> class.
		/// </summary>
		/// <param name="id">The id.</param>
		protected UBXSendDataBase(UBXSendDataID id)
		{
			this.ID = id;
			// Only the ID constructor stamps a timestamp; the parameterless one leaves ID and
			// Timestamp at their defaults.
			this.Timestamp = new Timestamp();
		}

		protected abstract void BuildFrame(IUBXSendFrame frame);

		/// <summary>
		/// Each call builds a new frame, so the command can be turned into a frame more than once.
		/// </summary>
		public override Device.Framework.Frame.IFrameSendData ConstructFrame()
		{
			var result = new UBXSendFrame(this.ID);
			this.BuildFrame(result);
			return result;
		}

		public T ConstructFrame<T>() where T : UBXSendFrame, new()
		{
			var result = new T { SendID = this.ID };
			this.BuildFrame(result);
			return result;
		}
	}
}
