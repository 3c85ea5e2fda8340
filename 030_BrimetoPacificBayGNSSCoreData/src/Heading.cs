/*
 * Immutable pair of locked and unlocked heading values fixed at construction; PositionSolution
 * copies it through the copy constructor, which needs a non-null source.
 */
using Brimeto.PacificBay.Core;

namespace Brimeto.PacificBay.GNSS.Core.Data
{
	public sealed class Heading
	{
		public double Locked
		{
			get;
			private set;
		}
		public double Unlocked
		{
			get;
			private set;
		}
		public Heading(double lockedHeading, double unlockedHeading)
		{
			this.Locked = lockedHeading;
			this.Unlocked = unlockedHeading;
		}
		public Heading(Heading other)
		{
			this.Locked = other.Locked;
			this.Unlocked = other.Unlocked;
		}
	}
}
