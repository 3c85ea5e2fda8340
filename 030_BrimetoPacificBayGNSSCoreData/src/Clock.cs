/*
 * Immutable pair of integer bias and drift values, set once by a constructor; the copy constructor
 * needs a non-null source.
 */
namespace Brimeto.PacificBay.GNSS.Core.Data
{
	public sealed class Clock
	{
		public int Bias
		{
			get;
			private set;
		}
		public int Drift
		{
			get;
			private set;
		}
		public Clock(int bias, int drift)
		{
			this.Bias = bias;
			this.Drift = drift;
		}
		public Clock(Clock other)
		{
			this.Bias = other.Bias;
			this.Drift = other.Drift;
		}
	}
}
