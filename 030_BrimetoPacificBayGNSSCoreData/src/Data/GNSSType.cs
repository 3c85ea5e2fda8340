namespace Brimeto.PacificBay.GNSS.Core.Data
{
	/// <summary>
	/// Satellite system of an SVID. The numbering follows the GNSS Direct client's GNSSType, and
	/// SVID packs the value into its hash code.
	/// </summary>
	public enum GNSSType : int
	{
		/// <summary>
		/// Zero is reserved for no valid system.
		/// </summary>
		Invalid = 0,
		GPS,
		SBAS,
		GLONASS,
		Galileo,
		QZSS,
		BeiDou,
		OmniSTAR,
		IRNSS,
		GroundTransmitter,
	}
}
