namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX.SendData
{
	using global::System;
	using Brimeto.PacificBay.Core.Framing;

	/// <summary>
	/// The UBX-CFG-NAV5 message requests only.
	/// </summary>
	internal sealed class SendData_UBX_CFG_NAV5 :
		UBXSendDataBase
	{
		public enum DynamicModel :
			int
		{
			None = 0,
			/// <summary>
			/// Portable shares the value 0 with None, so a value of 0 cannot show which of the two
			/// was meant.
			/// </summary>
			Portable = 0,	// Applications with low acceleration, e.g. portable devices. Changed in FW 6.0. Portable applications with higher acceleration than PORTABLE. Only recommended with good SBAS/GNSS coverage and if 3D accuracy is not crucial. Default setting in GPS module. Changed in FW6.0. Applications with low acceleration, e.g. portable devices. Suitable for most situations.
			Stationary = 2,	// Used in timing applications (antenna must be stationary) or other stationary applications.	
			Pedestrian = 3,	// Applications with low acceleration and speed, e.g. how you might move when walking or running.
			Automotive = 4,	// Used for applications with equivalent dynamics to those of a passenger car.
			Sea = 5,	// Recommended for applications at sea, with zero vertical velocity. GPS module velocity is constrained at 10 m/s. Vertical velocity is set to zero.
			AirBorne1G = 6,	// Used for applications with equivalent dynamics to those of a fixed wing aircraft.
			AirBorne2G = 7,	// Airborne with <2g Acceleration
			AirBorne4G = 8	// Airborne with < 4g Acceleration. Not supported in protocol versions less than 18. Added in u-blox 8 and higher.
		}

		public enum FixMode :
			int
		{
			None = 0,
			TwoDimensionsOnly = 1, // Fix always fixed at current height
			ThreeDimensionsOnly = 2, // Fix doesn't handle low altitude situations in 3D mode
			Auto2D3D = 3
		}

		[Flags]
		public enum ConfigMasks :
			ushort
		{
			None = 0x0,
			DynamicModel = 0x1,
			MinElevation = 0x2,
			FixMode = 0x4,
			DRLimit = 0x8,
			TimeMask = 0x20,
			StaticHoldMask = 0x40,
			DGPSMask = 0x80,
		}

		private Boolean _pollOnly;
		private UInt16 _mask;
		private Byte _dynamicModel;
		private Byte _fixMode;
		private Byte _minElevation;
		private Byte _dgpsTimeout;

		/// <summary>
		/// Initialises a new instance of the <see cref="SendData_UBX_CFG_NAV5"/> class.
		/// </summary>
		public SendData_UBX_CFG_NAV5()
			: base(UBXSendDataID.CFG_NAV5)
		{
			_pollOnly = true;
		}

		/// <summary>
		/// Initialises a new instance of the <see cref="SendData_UBX_CFG_NAV5"/> class.
		/// </summary>
		public SendData_UBX_CFG_NAV5(
			ushort mask,
			byte dynamicModel,
			byte fixMode,
			byte minElevation,
			byte dgpsTimeout)
			: base(UBXSendDataID.CFG_NAV5)
		{
			_pollOnly = false;
			_mask = mask;
			_dynamicModel = dynamicModel;
			_fixMode = fixMode;
			_minElevation = minElevation;
			_dgpsTimeout = dgpsTimeout;
		}

		protected override void BuildFrame(IUBXSendFrame frame)
		{
			frame.Initialise();

			if (!_pollOnly)
			{
				frame.Add(_mask);
				// Each field is written only when its mask bit is set and is 0 otherwise. The mask
				// is cast to byte here, so mask bits above 0xFF never enable a field.
				frame.Add((Byte)((_mask & (byte)ConfigMasks.DynamicModel) == (Byte)ConfigMasks.DynamicModel ? _dynamicModel : 0));
				frame.Add((Byte)((_mask & (byte)ConfigMasks.FixMode) == (Byte)ConfigMasks.FixMode ? _fixMode : 0));
				// These fixed fields are always written as the constants shown, whatever the mask
				// says.
				frame.Add((UInt32)0); // meters
				frame.Add((UInt32)0);
				frame.Add((Byte)((_mask & (byte)ConfigMasks.MinElevation) == (Byte)ConfigMasks.MinElevation ? _minElevation : 0));
				frame.Add((Byte)0);
				// Constant values 10000, 10000, 100, 100 are sent whatever the mask says.
				frame.Add((UInt16)10000);
				frame.Add((UInt16)10000);
				frame.Add((UInt16)100);
				frame.Add((UInt16)100);
				frame.Add((Byte)0);
				frame.Add((Byte)((_mask & (byte)ConfigMasks.DGPSMask) == (Byte)ConfigMasks.DGPSMask ? _dgpsTimeout : 0));
				frame.Add((UInt32)0); // Reserved
				frame.Add((UInt32)0); // Reserved
				frame.Add((UInt32)0); // Reserved
			}
			frame.Complete();
		}
	}
}
