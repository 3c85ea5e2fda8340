using Brimeto.PacificBay.GNSS.Core.Data;
using System;

namespace Brimeto.PacificBay.GNSS.Core.Algorithms
{
	/// <summary>
	/// Calculations on receiver data. Angles are in radians, speeds in metres per second.
	/// </summary>
	public static class GNSSAlgorithms
	{
		public const double DegreesToRadians = Math.PI / 180.0;
		/// <summary>
		/// Below this horizontal speed the course over ground is mostly noise, so the locked
		/// heading holds its last value.
		/// </summary>
		private const double HeadingLockSpeed = 0.5;
		/// <summary>
		/// Horizontal accuracy is the root sum square of the north and east sigmas; vertical
		/// accuracy is the up sigma.
		/// </summary>
		public static Axis2D CalculateCEA(Axis3D qaqcInfo)
		{
			return new Axis2D(Math.Sqrt(qaqcInfo.North * qaqcInfo.North + qaqcInfo.East * qaqcInfo.East), qaqcInfo.Up);
		}
		/// <summary>
		/// The unlocked heading is the course of the north and east velocity, from 0 to 2π
		/// clockwise from north; the locked heading follows LockHeading.
		/// </summary>
		public static Heading CalculateHeading(Axis3D velocity, Heading lastHeading)
		{
			double heading = Math.Atan2(velocity.East, velocity.North);
			if (heading < 0.0)
			{
				heading += 2.0 * Math.PI;
			}
			double speed = Math.Sqrt(velocity.North * velocity.North + velocity.East * velocity.East);
			return new Heading(GNSSAlgorithms.LockHeading(speed, heading, lastHeading), heading);
		}
		/// <summary>
		/// Below HeadingLockSpeed the last locked heading is kept; otherwise, or with no last
		/// heading, the new heading is taken.
		/// </summary>
		public static double LockHeading(double speed, double heading, Heading lastHeading)
		{
			if (speed < GNSSAlgorithms.HeadingLockSpeed && lastHeading != null)
			{
				return lastHeading.Locked;
			}
			return heading;
		}
	}
}
