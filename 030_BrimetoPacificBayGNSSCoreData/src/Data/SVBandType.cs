namespace Brimeto.PacificBay.GNSS.Core.Data
{
	/// <summary>
	/// Frequency band of a tracked signal. The values are sent to clients as integers, so they
	/// keep the client's numbering; new entries go at the end.
	/// </summary>
	public enum SVBandType : int
	{
		/// <summary>
		/// Zero means no band.
		/// </summary>
		None = 0,
		L1,
		L2,
		L5,
		G1,
		G2,
		G3,
		E1,
		E5A,
		E5B,
		E5AB,
		E6,
		B1,
		B2,
		B3,
		L1C,
		L2C,
		S,
	}
}
