namespace Brimeto.GNSSDirect
{
	/// <summary>
	/// Stores heading information.
	/// </summary>
	[CLSCompliantEx( true )]
	public sealed class Heading
	{
		/// <summary>
		/// The true heading in degrees.
		/// </summary>
		public double Locked { get; internal set; }

		/// <summary>
		/// The unlocked heading in degrees.
		/// </summary>
		public double Unlocked { get; internal set; }

		/// <summary>
		/// Constructing a heading given the true heading, and the unlocked heading.
		/// </summary>
		/// <param name="trueHeading">The locked heading in degrees.</param>
		/// <param name="unlockedHeading">The unlocked heading in degrees.</param>
		public Heading( double trueHeading, double unlockedHeading )
		{
			// The argument named trueHeading is stored in Locked.
			Locked = trueHeading;
			Unlocked = unlockedHeading;
		}

		/// <summary>
		/// Constructing a Heading object from another, by copying its values.
		/// </summary>
		/// <param name="other">Another Heading object.</param>
		public Heading( Heading other )
		{
			// There is no null check, so a null source throws NullReferenceException.
			Locked = other.Locked;
			Unlocked = other.Unlocked;
		}
	}
}
