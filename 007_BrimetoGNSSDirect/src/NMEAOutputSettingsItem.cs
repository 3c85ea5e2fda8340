using System;

namespace Brimeto.GNSSDirect
{
	/// <summary>
	/// Represents a single NMEA output setting
	/// </summary>
	[CLSCompliantEx(true)]
	public sealed class NMEAOutputSettingsItem
	{
		/// <summary>
		/// Identifies different types of log info, utilized for setting the enable state and period of individual
		/// types of NMEA output
		/// </summary>
		public enum NMEAOutputType
		{
			/// <summary>
			/// The NMEA type is not defined
			/// </summary>
			None = 0,

			/// <summary>
			/// GSA NMEA type
			/// </summary>
			GSA = 1,

			/// <summary>
			/// GSV NMEA type
			/// </summary>
			GSV = 2,

			/// <summary>
			/// GGA NMEA type
			/// </summary>
			GGA = 3,

			/// <summary>
			/// VTG NMEA type
			/// </summary>
			VTG = 4,

			/// <summary>
			/// RMC NMEA type
			/// </summary>
			RMC = 5,

			/// <summary>
			/// ZDA NMEA type
			/// </summary>
			ZDA = 6,

			/// <summary>
			/// GST NMEA type
			/// </summary>
			GST = 7,

			/// <summary>
			/// GNS NMEA type
			/// </summary>
			GNS = 8,

			/// <summary>
			/// GGK NMEA type
			/// </summary>
			GGK = 9,

			/// <summary>
			/// GLL NMEA type
			/// </summary>
			GLL = 10,

			/// <summary>
			/// GBS NMEA type
			/// </summary>
			GBS = 11,

			/// <summary>
			/// GST NMEA type with extra error statistics
			/// </summary>
			GST_PLUS = 12,

			/// <summary>
			/// PTNL,PJK NMEA type
			/// </summary>
			PTNL_PJK = 13
		}

		#region Public Properties

		/// <summary>
		/// Gets or sets the type of the setting
		/// </summary>
		public NMEAOutputType Type { get; set; }

		/// <summary>
		/// Gets or sets the interval of the setting
		/// </summary>
		public byte Interval { get; set; }

		#endregion Public Properties

		#region Constructors

		/// <summary>
		/// Creates a new instance of the NMEAOutputSettingsItem class.
		/// </summary>
		public NMEAOutputSettingsItem()
		{
		}

		/// <summary>
		/// Creates a new instance of the NMEAOutputSettingsItem class given a nmeaType and an interval.
		/// </summary>
		/// <param name="nmeaType">The type of the setting.</param>
		/// <param name="interval">The interval of the infomation.  A value of 0 means off, and an interval is the number of epochs between reports.</param>
		public NMEAOutputSettingsItem( NMEAOutputType nmeaType, byte interval )
		{
			// An interval of 0 turns the output off. Otherwise it is the number of epochs between
			// reports, up to 255 because it is a byte.
			Type = nmeaType;
			Interval = interval;
		}

		#endregion Constructors
	}
}
