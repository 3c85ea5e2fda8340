using System;

namespace Brimeto.GNSSDirect
{
	/// <summary>
	/// Stores DOP information.
	/// </summary>
	[CLSCompliantEx( true )]
	public sealed class DOPInfo
	{
		/// <summary>
        /// The 3D (XYT) dilution of precision in metres.
        /// </summary>
        public double PDOP { get; internal set; }

        /// <summary>
        /// The horizontal dilution of precision in metres.
        /// </summary>
        public double HDOP { get; internal set; }

        /// <summary>
        /// The vertical dilution of precision in metres.
        /// </summary>
        public double VDOP { get; internal set; }

        /// <summary>
        /// The time dilution of precision in metres.
        /// </summary>
        public double TDOP { get; internal set; }

		/// <summary>
		/// Constructing a DOPInfo object given a DOP values.
		/// </summary>
		/// <param name="pdop">The position dilution of precision in metres.</param>
		/// <param name="hdop">The horizontal dilution of precision in metres.</param>
		/// <param name="vdop">The vertical dilution of precision in metres.</param>
		/// <param name="tdop">The time dilution of precision in metres.</param>
		public DOPInfo( double pdop, double hdop, double vdop, double tdop )
		{
			// Values are stored unchecked, with no range or NaN test.
			PDOP = pdop;
			HDOP = hdop;
			VDOP = vdop;
			TDOP = tdop;
		}

		/// <summary>
		/// Constructing a DOPInfo object from another, by copying its values.
		/// </summary>
		/// <param name="other">Another DOPInfo object.</param>
		/// <exception cref="System.ArgumentNullException">Thrown when the provided object is null.</exception>
		public DOPInfo( DOPInfo other )
		{
			// A null source throws ArgumentNullException before any value is copied.
			if ( other == null )
			{
				throw new ArgumentNullException();
			}

			PDOP = other.PDOP;
			HDOP = other.HDOP;
			VDOP = other.VDOP;
			TDOP = other.TDOP;
		}
	}
}
