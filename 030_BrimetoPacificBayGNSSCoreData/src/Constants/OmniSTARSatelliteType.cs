namespace Brimeto.PacificBay.GNSS.Core.Constants
{
	/// <summary>
	/// OmniSTAR/RTX correction satellite. The values up to 21 follow the GNSS Direct client's
	/// numbering and are sparse; the names the receiver protocols add have their own values after
	/// them.
	/// </summary>
	public enum OmniSTARSatelliteType : int
	{
		/// <summary>
		/// No satellite chosen: the receiver selects one.
		/// </summary>
		AutoSelect = 0,
		Custom = 1,
		IOR = 3,
		POR = 4,
		ESAT = 5,
		AORW = 7,
		ASAT = 8,
		AUSAT = 9,
		MSVW = 10,
		MSVC = 11,
		MSVE = 12,
		RTXAP = 15,
		RTXSA = 17,
		RTXIO = 19,
		RTXNA = 20,
		RTXEA = 21,
		AMSC = 22,
		EMSAT = 23,
		AORE = 24,
		AFSAT = 25,
		EASAT = 26,
		OCSAT = 27,
		APSAT = 28,
		IOSAT = 29,
		AMSAT = 30,
		EASAT2 = 31,
		APSAT2 = 32,
		AMSAT2 = 33,
		AMC4 = 34,
		SPK178 = 35,
		PAS8 = 36,
		PAS9 = 37,
		PAS10 = 38,
		XPR = 39,
		EPR = 40,
		ALPHASAT_I_XL = 41,
		SES8 = 42,
		POAMSAT = 43,
		THEOR = 44,
		EUROBREEZE = 45,
		NSS_806_O3B = 46,
		NSS_806_WEST_O3B = 47,
		EUROBIRD_16 = 48,
		E4F4184 = 49,
		E4B5646 = 50,
		Unknown = 51,
		/// <summary>
		/// Service satellites the app's option lists name, after the receiver protocols' names.
		/// </summary>
		NorthAmerica_Existing = 52,
		EuropeAfrica_Existing = 53,
		AsiaPacific_Existing = 54,
		SouthAmerica_Existing = 55,
		Extended_new = 56,
		Precise_new = 57,
		Standard = 58,
		Integrated = 59,
		Trial = 60,
	}
}
