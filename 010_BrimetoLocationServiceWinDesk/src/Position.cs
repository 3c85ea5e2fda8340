/*
 * Holds a latitude, longitude and altitude that only the constructor sets, and it throws
 * ArgumentException if any of them is NaN.
 */
using System;

namespace Brimeto.LocationService.WinDesk
{
	public class Position
	{
		public double Latitude { get; private set; }
		public double Longitude { get; private set; }
		public double Altitude { get; private set; }

		public Position(double latitude, double longitude, double altitude) {
            if (Double.IsNaN(latitude) || Double.IsNaN(longitude) || Double.IsNaN(altitude))
            {
                throw new System.ArgumentException();
            }

			// The setters are private, so these values cannot change after the NaN check.
			this.Latitude = latitude;
			this.Longitude = longitude;
			this.Altitude = altitude;
		}
	}
}
