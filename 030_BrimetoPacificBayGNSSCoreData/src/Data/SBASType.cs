namespace Brimeto.PacificBay.GNSS.Core.Data
{
	/// <summary>
	/// Augmentation system of an SBAS or QZSS satellite, as SVID.GetSBASSystem gives it.
	/// </summary>
	public enum SBASType : int
	{
		/// <summary>
		/// Zero is reserved as invalid.
		/// </summary>
		Invalid = 0,
		WAAS,
		EGNOS,
		MSAS,
		QZSS,
		GAGAN,
		SDCM,
		AUSNZ
	}
}
