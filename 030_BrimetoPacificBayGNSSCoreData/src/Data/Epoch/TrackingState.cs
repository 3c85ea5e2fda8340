using System;
using System.Collections;
using System.Collections.Generic;

namespace Brimeto.PacificBay.GNSS.Core.Data.Epoch
{
	/// <summary>
	/// Tracked satellites keyed by SVID, which compares by PRN and system, so each satellite has
	/// at most one entry.
	/// </summary>
	public sealed class TrackingState : ITrackingState
	{
		private Dictionary<SVID, SatelliteDetails> _satelliteDetails;

		public int Count
		{
			get
			{
				return this._satelliteDetails.Count;
			}
		}
		public TrackingState()
		{
			this._satelliteDetails = new Dictionary<SVID, SatelliteDetails>();
		}
		/// <summary>
		/// A second entry with the same ID replaces the first.
		/// </summary>
		public void SetDetails(SatelliteDetails svDetails)
		{
			if (svDetails == null)
			{
				throw new ArgumentNullException("svDetails");
			}
			this._satelliteDetails[svDetails.ID] = svDetails;
		}
		/// <summary>
		/// The order follows the dictionary, not any SVID order.
		/// </summary>
		public IEnumerator<SatelliteDetails> GetEnumerator()
		{
			return this._satelliteDetails.Values.GetEnumerator();
		}
		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
	}
}
