/*
 * Per-satellite tracking record: a validated SVID, per-band signal details, sky position,
 * ephemeris data and status flags. Bands starts null, and the first SetBand creates it or SetBands
 * replaces it whole.
 */
using System;
using System.Collections.Generic;

namespace Brimeto.PacificBay.GNSS.Core.Data
{
	public class SatelliteDetails
	{
		public SVID ID
		{
			get;
			private set;
		}
		public Dictionary<SVBandType, SVBandDetails> Bands
		{
			get;
			private set;
		}
		public double Elevation
		{
			get;
			set;
		}
		public double Azimuth
		{
			get;
			set;
		}
		public double URA
		{
			get;
			set;
		}
		public ushort IODE
		{
			get;
			set;
		}
		public bool EphemerisAvailable
		{
			get;
			set;
		}
		public bool IsTracked
		{
			get;
			set;
		}
		public bool IsDisabled
		{
			get;
			set;
		}
		public bool IsUnhealthy
		{
			get;
			set;
		}
		public bool IsUsed
		{
			get;
			set;
		}
		public bool IsValid
		{
			get
			{
				return this.ID != null && this.ID.IsValid;
			}
		}
		public SatelliteDetails(SVID svID)
		{
			if (svID == null || !svID.IsValid)
			{
				throw new ArgumentNullException("The parameter 'svID' is not valid");
			}
			this.ID = svID;
		}
		public SatelliteDetails(SatelliteDetails other)
		{
			if (other == null || other.Bands == null)
			{
				throw new ArgumentNullException("The parameter 'other' is null");
			}
			// New dictionary, but the SVBandDetails values are shared with other, so changing one
			// band's details changes both.
			this.Bands = new Dictionary<SVBandType, SVBandDetails>(other.Bands);
		}
		public void SetBand(SVBandType bandType, SVBandDetails details)
		{
			if (this.Bands == null)
			{
				this.Bands = new Dictionary<SVBandType, SVBandDetails>();
			}
			// Overwrites any existing entry for the band; IsTracked only ever turns true here,
			// never back to false.
			this.Bands[bandType] = details;
			if (details.IsTracking)
			{
				this.IsTracked = true;
			}
		}
		public void SetBands(Dictionary<SVBandType, SVBandDetails> bands)
		{
			if (bands == null)
			{
				throw new ArgumentNullException("The parameter 'other' is null");
			}
			// Keeps the caller's dictionary itself, so later changes to it show up here; IsTracked
			// is not recalculated.
			this.Bands = bands;
		}
	}
}
