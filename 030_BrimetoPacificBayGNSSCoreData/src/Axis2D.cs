/*
 * Mutable pair of doubles that PositionSolution uses for 2D velocity and for both CEA values; the
 * copy constructor needs a non-null source.
 */
namespace Brimeto.PacificBay.GNSS.Core.Data
{
	public sealed class Axis2D
	{
		public double Horizontal
		{
			get;
			set;
		}
		public double Vertical
		{
			get;
			set;
		}
		public Axis2D(double horizontal, double vertical)
		{
			this.Horizontal = horizontal;
			this.Vertical = vertical;
		}
		public Axis2D(Axis2D other)
		{
			this.Horizontal = other.Horizontal;
			this.Vertical = other.Vertical;
		}
	}
}
