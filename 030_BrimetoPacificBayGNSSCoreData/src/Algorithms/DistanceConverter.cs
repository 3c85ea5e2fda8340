using System;

namespace Brimeto.PacificBay.GNSS.Core.Algorithms
{
	/// <summary>
	/// Distances between positions on the earth.
	/// </summary>
	public static class DistanceConverter
	{
		/// <summary>
		/// Mean earth radius in kilometres.
		/// </summary>
		private const double EarthRadiusKM = 6371.0088;
		/// <summary>
		/// Great-circle (haversine) distance in kilometres between two positions given in radians.
		/// </summary>
		public static double FromPositionKM(double latitude1, double longitude1, double latitude2, double longitude2)
		{
			double sinLat = Math.Sin((latitude2 - latitude1) / 2.0);
			double sinLon = Math.Sin((longitude2 - longitude1) / 2.0);
			double a = sinLat * sinLat + Math.Cos(latitude1) * Math.Cos(latitude2) * sinLon * sinLon;
			return 2.0 * EarthRadiusKM * Math.Asin(Math.Min(1.0, Math.Sqrt(a)));
		}
	}
}
