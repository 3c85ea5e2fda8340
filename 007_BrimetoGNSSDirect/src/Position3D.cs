namespace Brimeto.GNSSDirect
{
	/// <summary>
    /// Stores postion information.
	/// </summary>
	[CLSCompliantEx( true )]
	public sealed class Position3D
	{
        /// <summary>
        /// The latitude expressed in degrees.
        /// </summary>
        public double Latitude { get; internal set; }

		/// <summary>
        /// The longitude expressed in degrees.
        /// </summary>
        public double Longitude { get; internal set; }

		/// <summary>
        /// The altitude expressed in meters.
        /// </summary>
        public double Altitude { get; internal set; }

        /// <summary>
        /// If true, then the given altitude is expressed in meters relative to the WGS-84 ellipsoid, otherwise, meters above 
        /// mean-sea-level. 
        /// </summary>
        public bool AltitudeIsHAE { get; internal set; }

		/// <summary>
		/// Constructing a Position3D object given its latitude, longtidue, and altitude.
		/// </summary>
		/// <param name="latitude">The latitude expressed in degrees.</param>
		/// <param name="longitude">The longitude expressed in degrees.</param>
		/// <param name="altitude">The altitude expressed in meters.</param>
		/// <param name="altitudeIsHAE">If true, then the given altitude is expressed in meters ellipsoid height HAE.</param>
		public Position3D( double latitude, double longitude, double altitude, bool altitudeIsHAE )
		{
			// Nothing is range checked, so out-of-range latitude or longitude values are kept as
			// given.
			Latitude = latitude;
			Longitude = longitude;
			Altitude = altitude;
			AltitudeIsHAE = altitudeIsHAE;
		}

		/// <summary>
		/// Constructing a Position3D object from another, by copying its values.
		/// </summary>
		/// <param name="other">Another Position3D object.</param>
		public Position3D( Position3D other )
		{
			// There is no null check, so a null source throws NullReferenceException. The HAE flag
			// travels with the altitude so that the meaning of the value is kept.
			Latitude = other.Latitude;
			Longitude = other.Longitude;
			Altitude = other.Altitude;
			AltitudeIsHAE = other.AltitudeIsHAE;
		}
	}
}
