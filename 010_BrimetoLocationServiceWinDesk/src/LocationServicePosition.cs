using System;

namespace Brimeto.LocationService.WinDesk
{
	public class LocationServicePosition : ILocationServicesPosition
	{
		/// <summary>
		/// NaN defaults mean NewPosition skips a fix until all three are set.
		/// </summary>
		private double horzAccuracy = double.NaN;
		private double speed = double.NaN;
		private double heading = double.NaN;

		/// <summary>
		/// Time of the location fix
		/// </summary>
		public DateTime Time { get; set; }

		/// <summary>
		/// Latitude, Longitude and Altitude
		/// </summary>
		public Position Position { get; set; }

		/// <summary>
		/// DOP Information
		/// </summary>
		public DOPInfo DOPInfo { get; set; }

		/// <summary>
		/// 2DRMS Horizontal Accuracy estimate for the current position
		/// </summary>
		public double HorzAccuracy {
			get {
				return this.horzAccuracy;
			}
			set {
				// Only HorzAccuracy rejects NaN. Speed and Heading accept it, and NewPosition then
				// drops the fix.
				if (double.IsNaN(value))
				{
					throw new System.ArgumentException();
				}
				this.horzAccuracy = value;
			}
		}

		/// <summary>
		/// Magnitude of velocity vector - Meters per second
		/// </summary>
		public double Speed {
			get {
				return this.speed;
			}
			set {
				this.speed = value;
			}
		}

		/// <summary>
		/// Azimuth of velocity vector - A value from 0 to 360.
		/// </summary>
		public double Heading {
			get {
				return this.heading;
			}
			set {
				this.heading = value;
			}
		}

		/// <summary>
		/// Leaves Time at DateTime.MinValue and Position and DOPInfo null.
		/// </summary>
		public LocationServicePosition() { }

		/// <summary>
		/// A NaN horzAccuracy throws here, before speed and heading are assigned. position and
		/// dopInfo may be null.
		/// </summary>
		public LocationServicePosition(DateTime time, Position position, DOPInfo dopInfo, double speed, double heading, double horzAccuracy) {
			this.Time = time;
			this.Position = position;
			this.DOPInfo = dopInfo;
			this.HorzAccuracy = horzAccuracy;
			this.Speed = speed;
			this.Heading = heading;
		}
	}
}
