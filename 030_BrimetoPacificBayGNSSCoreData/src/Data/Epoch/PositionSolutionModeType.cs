namespace Brimeto.PacificBay.GNSS.Core.Data.Epoch
{
	/// <summary>
	/// Mode of a position solution. The value is sent to clients as a byte, so the numbering
	/// follows the client's PositionSolutionModeType.
	/// </summary>
	public enum PositionSolutionModeType : int
	{
		/// <summary>
		/// Zero means no solution.
		/// </summary>
		None = 0,
		Old,
		ClockOnly,
		LatLon,
		LatLonAlt,
		Pseudorange_DiffFilter,
	}
}
