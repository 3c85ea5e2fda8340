namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX.SendData
{
	using global::System;
	using Brimeto.PacificBay.Core.Framing;

	/// <summary>
	/// The UBX-CFG-NAVX5 message requests only.
	/// </summary>
	internal sealed class SendData_UBX_CFG_NAVX5 :
		UBXSendDataBase
	{
		[Flags]
		public enum ConfigMasks :
			ushort
		{
			None = 0x0,
			MinMax = 0x4,
			MinSNR = 0x8,
			ThreeDminesionFix = 0x40,
			WeekRollOver = 0x200,
			UsePPP = 0x2000,
			UseAOP = 0x4000
		}

		private Boolean _pollOnly;
		private Byte _minSNR;
		private bool _initialFix3D;
		private bool _usePPP;

		/// <summary>
		/// Initialises a new instance of the <see cref="SendData_UBX_CFG_NAVX5"/> class.
		/// </summary>
		public SendData_UBX_CFG_NAVX5()
			: base(UBXSendDataID.CFG_NAVX5)
		{
			_pollOnly = true;
		}

		/// <summary>
		/// Initialises a new instance of the <see cref="SendData_UBX_CFG_NAVX5"/> class.
		/// </summary>
		public SendData_UBX_CFG_NAVX5(
			byte minSNR,
			bool initialFix3D,
			bool usePPP)
			: base(UBXSendDataID.CFG_NAVX5)
		{
			_pollOnly = false;
			_minSNR = minSNR;
			_initialFix3D = initialFix3D;
			_usePPP = usePPP;
		}

		protected override void BuildFrame(IUBXSendFrame frame)
		{
			frame.Initialise();

			if (!_pollOnly)
			{
				// The MinSNR bit is always set, so the minSNR byte is always applied, even when it
				// is 0.
				var mask = ConfigMasks.MinSNR;
				if (_initialFix3D)
				{
					mask |= ConfigMasks.ThreeDminesionFix;
				}
				if (_usePPP)
				{
					// Only enabled if required
					mask |= ConfigMasks.UsePPP;
				}

				// The first ushort is always 0; the mask goes in the second.
				frame.Add((ushort)0);
				frame.Add((ushort)mask);
				frame.Add((UInt32)0);	// reserved0
				frame.Add((Byte)0);		// reserved1
				frame.Add((Byte)0);		// reserved2
				frame.Add((Byte)0);		// reserved3
				frame.Add((Byte)0);		// reserved4
				frame.Add((Byte)_minSNR);
				frame.Add((Byte)(0));   // reserved
				// This flag byte matches the ThreeDminesionFix mask bit, so the mask and its value
				// are always set together.
				frame.Add((Byte)(_initialFix3D ? 0x1 : 0x0));
				frame.Add((Byte)(0));   // reserved
				frame.Add((Byte)(0));   // reserved
				frame.Add((Byte)(0));   // reserved
				frame.Add((ushort)0);   // reserved
				frame.Add((UInt32)0);	// reserved
				frame.Add((Byte)0);		// reserved
				frame.Add((Byte)0);		// reserved
				// This flag byte matches the UsePPP mask bit, so the mask and its value are always
				// set together.
				frame.Add((Byte)(_usePPP ? 0x1 : 0x0));
				frame.Add((Byte)0);		// reserved
				frame.Add((Byte)0);		// reserved
				frame.Add((Byte)0);		// reserved
				frame.Add((ushort)0);	// reserved
				frame.Add((UInt32)0);	// reserved
				frame.Add((UInt32)0);	// reserved
			}
			frame.Complete();
		}
	}
}
