/*
 * Immutable position fixed at construction. ToNMEA multiplies Latitude and Longitude by 180/π, so
 * it treats them as radians, and it prints Altitude with three decimals followed by M.
 */
namespace Brimeto.PacificBay.GNSS.Core.Data
{
	public sealed class Position3D
	{
		public double Latitude
		{
			get;
			private set;
		}
		public double Longitude
		{
			get;
			private set;
		}
		public double Altitude
		{
			get;
			private set;
		}
		public bool AltitudeIsHAE
		{
			get;
			private set;
		}
		public Position3D(double latitude, double longitude, double altitude, bool altitudeIsHAE)
		{
			this.Latitude = latitude;
			this.Longitude = longitude;
			this.Altitude = altitude;
			this.AltitudeIsHAE = altitudeIsHAE;
		}
		public Position3D(Position3D other)
		{
			this.Latitude = other.Latitude;
			this.Longitude = other.Longitude;
			this.Altitude = other.Altitude;
			this.AltitudeIsHAE = other.AltitudeIsHAE;
		}
	}
}
