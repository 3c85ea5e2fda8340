namespace Brimeto.PacificBay.GNSS.Core.Data
{
	/// <summary>
	/// Signal tracked on a band. Values are explicit codes shared with the client; keep them fixed
	/// when adding entries.
	/// </summary>
	public enum SVTrackType : int
	{
		None = 0,
		CA = 1,
		P = 2,
		L2EnhancedXCorr = 3,
		L2CCM = 4,
		L2CCL = 5,
		L2CCMCL = 6,
		L5I = 7,
		L5Q = 8,
		L5IQ = 9,
		Y = 10,
		M = 11,
		BPSK10PD = 12,
		BPSK10P = 13,
		BPSK10D = 14,
		AltBOCCompPD = 15,
		AltBOCCompP = 16,
		AltBOCCompD = 17,
		AltBOCPD = 18,
		BOCPD = 19,
		BOCP = 20,
		BOCD = 21,
		MBOCPD = 22,
		MBOCP = 23,
		MBOCD = 24,
		BPSK2B1 = 25,
		BPSK2B12 = 26,
		BPSK2B2 = 27,
		BPSK10B3 = 28,
		QZSSL1CASBAS = 29,
		QZSSLEX = 30,
		G3PD = 31,
		G3P = 32,
		G3D = 33,
		E6PD = 34,
		E6P = 35,
		E6D = 36,
	}
}
