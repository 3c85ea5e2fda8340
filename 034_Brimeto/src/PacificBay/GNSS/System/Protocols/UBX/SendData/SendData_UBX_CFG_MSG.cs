namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX.SendData
{
	using global::System;
	using Brimeto.PacificBay.Core.Framing;

	/// <summary>
	/// The UBX-CFG-MSG message requests only.
	/// </summary>
	internal sealed class SendData_UBX_CFG_MSG :
		UBXSendDataBase
	{
		/// <summary>
		/// Specifies port.
		/// </summary>
		public enum PortID :
			byte
		{
			/// <summary>
			/// None and DDC share the value 0, so they cannot be told apart.
			/// </summary>
			None = 0x0,
			DDC = 0x0,
			UART1 = 0x1,
			UART2 = 0x2,
			USB = 0x3,
			SPI = 0x4
		}

		private Boolean _pollOnly;
		private Boolean _currentPortOnly;

		private byte _portID;
		private UInt16 _msgID;
		private byte _rate;

		/// <summary>
		/// Initializes a new instance of the <see cref="SendData_UBX_CFG_MSG"/> class.
		/// </summary>
		/// <param name="msgID">The message Id.</param>
		public SendData_UBX_CFG_MSG(UInt16 msgID)
			: base(UBXSendDataID.CFG_MSG)
		{
			// The poll form sends only the two message ID bytes.
			_pollOnly = true;
			_msgID = msgID;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SendData_UBX_CFG_MSG"/> class.
		/// </summary>
		/// <param name="msgID">The message Id.</param>
		/// <param name="rate">The message rate.</param>
		public SendData_UBX_CFG_MSG(UInt16 msgID, byte rate)
			: base(UBXSendDataID.CFG_MSG)
		{
			// The rate-only form sends a 3-byte payload.
			_currentPortOnly = true;
			_msgID = msgID;
			_rate = rate;
		}

		public SendData_UBX_CFG_MSG(byte portID, UInt16 msgID, byte rate)
			: base(UBXSendDataID.CFG_MSG)
		{
			_portID = portID;
			_msgID = msgID;
			_rate = rate;
		}

		protected override void BuildFrame(IUBXSendFrame frame)
		{
			frame.Initialise();
			// 16bit identify message
			frame.Add((byte)(_msgID >> 8));
			frame.Add((byte)(_msgID & 0xff));

			// Specific port
			if (!_pollOnly)
			{
				if (_currentPortOnly)
				{
					frame.Add((byte)_rate);
				}
				else
				{
					// The per-port form writes a rate byte for each of five ports plus a reserved
					// byte; only the chosen port gets the rate and all others get 0. A portID
					// above 4 leaves every rate at 0.
					frame.Add((byte)(_portID == 0 ? _rate : 0)); // DDC
					frame.Add((byte)(_portID == 1 ? _rate : 0)); // UART1
					frame.Add((byte)(_portID == 2 ? _rate : 0)); // UART2
					frame.Add((byte)(_portID == 3 ? _rate : 0)); // USB
					frame.Add((byte)(_portID == 4 ? _rate : 0)); // SPI
					frame.Add((byte)0x0);   // Reserved
				}
			}
			frame.Complete();
		}
	}
}
