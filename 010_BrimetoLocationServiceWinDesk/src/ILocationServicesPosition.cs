using System;

namespace Brimeto.LocationService.WinDesk
{
	/// <summary>
	/// All members are private, so nothing outside this class can read or set them.
	/// LocationServicePosition declares its own public members with the same names.
	/// </summary>
	public class ILocationServicesPosition
	{
		/// <summary>
		/// Time of the location fix
		/// </summary>
        private DateTime Time { get; set; }

		/// <summary>
		/// Latitude, Longitude and Altitude
		/// </summary>
        private Position Position { get; set; }

		/// <summary>
		/// DOP Information
		/// </summary>
        private DOPInfo DOPInfo { get; set; }

		/// <summary>
		/// 2DRMS Horizontal Accuracy estimate for the current position
		/// </summary>
		private double HorzAccuracy { get; set; }

		/// <summary>
		/// Magnitude of velocity vector - Meters per second
		/// </summary>
		private double Speed { get; set; }

		/// <summary>
		/// Azimuth of velocity vector - A value from 0 to 360.
		/// </summary>
		private double Heading { get; set; }
	}
}
