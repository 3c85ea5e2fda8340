/*
 * Immutable north/east/up triple whose values are fixed at construction and only copied
 * afterwards; PositionSolution uses it for 3D velocity and QAQCInfo.
 */
namespace Brimeto.PacificBay.GNSS.Core.Data
{
	public sealed class Axis3D
	{
		public double North
		{
			get;
			private set;
		}
		public double East
		{
			get;
			private set;
		}
		public double Up
		{
			get;
			private set;
		}
		public Axis3D(double north, double east, double up)
		{
			this.North = north;
			this.East = east;
			this.Up = up;
		}
		public Axis3D(Axis3D other)
		{
			this.North = other.North;
			this.East = other.East;
			this.Up = other.Up;
		}
	}
}
