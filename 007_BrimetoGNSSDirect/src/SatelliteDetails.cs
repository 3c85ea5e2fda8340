using System;
using System.Collections.Generic;

namespace Brimeto.GNSSDirect
{
	/// <summary>
	/// Contains information about each SV.
	/// </summary>
	[CLSCompliantEx( true )]
	public sealed class SatelliteDetails
	{
		/// <summary>
        /// The satellite's id.
        /// </summary>
        public SVID ID { get; internal set; }

		/// <summary>
		/// The band status information.
		/// </summary>
		public Dictionary<SVBandType, SVBandDetails> Bands { get; internal set; }

		/// <summary>
		/// The satellite's elevation.
		/// </summary>
		public double Elevation { get; internal set; }

		/// <summary>
		/// The satellite's azimuth.
		/// </summary>
		public double Azimuth { get; internal set; }

		/// <summary>
		/// If true, then the satellite is being tracked.
		/// </summary>
		public bool IsTracked { get; internal set; }

		/// <summary>
		/// True, if the satellite is disabled, otherwise false. Satellites may disabled by the user or if the
		/// satellite is considered unhealthy.
		/// </summary>
		public bool IsDisabled { get; internal set; }

		/// <summary>
		/// True if the satellite is unhealthy, otherwise false.
		/// </summary>
		public bool IsUnhealthy { get; internal set; }

		/// <summary>
		/// If true, then the satellite is being used.
		/// </summary>
		public bool IsUsed { get; internal set; }

		/// <summary>
		/// Constructing a SatelliteDetails object from another.
		/// </summary>
		/// <param name="other">Another SatelliteDetails object.</param>
		/// <exception cref="System.ArgumentNullException">Thrown when the provided object is null, or contains any other null object.</exception>
		public SatelliteDetails( SatelliteDetails other )
		{
			// A source whose Bands is null is rejected too, because the dictionary copy below
			// needs it.
			if ( other == null || other.Bands == null )
			{
				throw new ArgumentNullException();
			}

			// ID, Elevation, Azimuth and the four state flags are copied from the source.
			ID = other.ID;
			Elevation = other.Elevation;
			Azimuth = other.Azimuth;
			IsTracked = other.IsTracked;
			IsDisabled = other.IsDisabled;
			IsUnhealthy = other.IsUnhealthy;
			IsUsed = other.IsUsed;
			// This is a new dictionary, so adding or removing bands does not affect the source.
			// The SVID and SVBandDetails objects are still shared.
			Bands = new Dictionary<SVBandType, SVBandDetails>( other.Bands );
		}

		/// <summary>
		/// Constructing a SatelliteDetails object given a number of details.
		/// </summary>
		/// <param name="svID">The satellite's id.</param>
		/// <param name="bands">The band status information.</param>
		/// <exception cref="System.ArgumentNullException">Thrown when the provided object is null, or contains any other null object.</exception>
		internal SatelliteDetails( SVID svID, Dictionary<SVBandType, SVBandDetails> bands )
		{
			// Only bands is checked. A null svID is accepted.
			if ( bands == null )
			{
				throw new ArgumentNullException();
			}

			ID = svID;
			// The caller's dictionary is kept by reference, so later changes to it show through.
			Bands = bands;
		}
	}
}
