namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX
{
	using global::System;
	using Brimeto.PacificBay.Core;
	using Brimeto.PacificBay.Core.Framing;
	using Brimeto.PacificBay.Device.Framework.Frame;
	using Brimeto.PacificBay.GNSS.System.Protocols.UBX.SendData;

	/// <summary>
	/// Frame layout: two sync bytes, a two-byte ID, a two-byte length, the payload, then a two-byte
	/// checksum. With no payload that is 8 bytes.
	/// </summary>
	internal class UBXSendFrame :
		FrameSendDataBase,
		IUBXSendFrame
	{
		public const int MinPacketSize = 8;

		private UBXSendDataID _sendID;

		/// <summary>
		/// The id that Initialise writes; a frame made with the parameterless constructor gets it here.
		/// </summary>
		internal UBXSendDataID SendID
		{
			get { return _sendID; }
			set { _sendID = value; }
		}

		/// <summary>
		/// Initialises a new instance of the <see cref="UBXSendFrame"/> class.
		/// </summary>
		public UBXSendFrame()
			: base(ByteOrderType.LittleEndian)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="UBXSendFrame"/> class.
		/// </summary>
		/// <param name="id">The id.</param>
		public UBXSendFrame(UBXSendDataID id)
			: base(ByteOrderType.LittleEndian)
		{
			_sendID = id;
		}

		public void Initialise()
		{
			this.Add((byte)0xb5); // sync char 1
			this.Add((byte)0x62); // sync char 2
			this.Add((byte)((UInt16)this._sendID >> 8));
			this.Add((byte)((UInt16)this._sendID & 0xff));
			// Placeholder for the length; Complete fills in these bytes at indices 4 and 5 once
			// the payload is known.
			this.Add((UInt16)0x0); // packet length
		}

		/// <summary>
		/// Override to add checksum after each frame is complete.
		/// </summary>
		public override void Complete()
		{
			// A frame shorter than the 6-byte header is left without length or checksum and is not
			// passed to base.Complete.
			if (this.Count < UBXSendFrame.MinPacketSize - 2)
			{
				return;
			}

			// Payload length is Count - 6 because the checksum is not added yet. For example, a
			// 10-byte frame has a 4-byte payload.
			var length = this.Count - UBXSendFrame.MinPacketSize + 2;
			// Index 5 takes the high byte and index 4 the low byte, so the length is stored
			// little-endian like the rest of the frame.
			this.Store.SetValue((Byte)(length >> 8), 5);
			this.Store.SetValue((Byte)(length & 0xff), 4);

			this.AddChecksum();
			base.Complete();
		}

		/// <summary>
		/// Adds the checksum.
		/// </summary>
		private void AddChecksum()
		{
			// The checksum covers everything from the ID bytes to the end of the payload, skipping
			// the two sync bytes, so it must be computed after the length is written.
			var checksum = Checksums.RFC1145(this.Store, 2, this.Count - 2);
			this.Add((Byte)(checksum >> 8));
			this.Add((Byte)(checksum & 0xff));
		}
	}
}
