using System.Collections.Generic;

namespace Brimeto.PacificBay.GNSS.Core.Data.Epoch
{
	/// <summary>
	/// The satellites a receiver tracks in one epoch, at most one entry per SVID.
	/// </summary>
	public interface ITrackingState : IEnumerable<SatelliteDetails>
	{
		int Count { get; }

		void SetDetails(SatelliteDetails svDetails);
	}
}
