using System;
using System.Collections.ObjectModel;

namespace Brimeto.GNSSDirect
{
	/// <summary>
	/// Stores position solution details.
	/// </summary>
	[CLSCompliantEx( true )]
	public sealed class PositionSolution
	{
        /// <summary>
        /// Gets or sets the Receiver week and time of week.
        /// </summary>
        public WeekTime WeekTime { get; set; }
        

        /// <summary>
        /// Gets or sets the Solution mode.
        /// </summary>
        public PositionSolutionModeType SolutionMode { get; set; }

        /// <summary>
        /// Gets or sets the Position information.
        /// </summary>
        public Position3D Position { get; set; }

        /// <summary>
        /// Gets or sets the Two dimensional velocity in metres per second. This value will be null if the velocity information is invalid.
        /// </summary>
        public Axis2D Velocity2D { get; set; }

        /// <summary>
        /// Gets or sets the Three dimensional velocity in metres per second. This value will be null if the velocity information is invalid.
        /// </summary>
        public Axis3D Velocity3D { get; set; }

        /// <summary>
        /// Gets or sets the Heading information.
        /// </summary>
        public Heading Heading { get; set; }

        /// <summary>
        /// Gets or sets the QAQC information.
        /// </summary>
        public Axis3D QAQCInfo { get; set; }

        /// <summary>
        /// Gets or sets the position's circle error.
        /// </summary>
        public Axis2D CEA { get; set; }

        /// <summary>
        /// Gets or sets the DOP information. 
        /// </summary>
        public DOPInfo DOPInfo { get; set; }

        /// <summary>
        /// Gets or sets the Augmentation information.
        /// </summary>
        public Augmentation Augmentation { get; set; }

        /// <summary>
        /// Gets or sets a read-only list of all the satellite ids that were used to compute the given position.
        /// </summary>
        public ReadOnlyCollection<SVID> Satellites { get; set; }

		/// <summary>
		/// Constructing an empty PositionSolution.
		/// </summary>
		public PositionSolution()
		{
		}

		/// <summary>
		/// Constructing a PositionSolution object from another, by copying its values.
		/// </summary>
		/// <param name="other">Another PositionSolution object.</param>
		/// <exception cref="System.ArgumentNullException">Thrown when the provided object is null.</exception>
		public PositionSolution( PositionSolution other )
		{
			// A null source throws ArgumentNullException before any member is copied.
			if ( other == null )
			{
				throw new ArgumentNullException();
			}

			SolutionMode = other.SolutionMode;
			
			// Each nested object is cloned only when present, so null members, such as invalid
			// velocity, stay null in the copy.
			if (other.WeekTime != null)
			{
				WeekTime = new WeekTime(other.WeekTime);
			}

			if ( other.Position != null)
			{
				Position = new Position3D(other.Position);
			}

			if ( other.Velocity3D != null )
			{
				Velocity3D = new Axis3D(other.Velocity3D);
			}

			if ( other.Velocity2D != null )
			{
				Velocity2D = new Axis2D(other.Velocity2D);
			}

			if ( other.Heading != null )
			{
				Heading = new Heading(other.Heading);
			}

			if ( other.QAQCInfo != null )
			{
				QAQCInfo = new Axis3D(other.QAQCInfo);
			}

			if ( other.CEA != null )
			{
				CEA = new Axis2D(other.CEA);
			}

			if ( other.DOPInfo != null )
			{
				DOPInfo = new DOPInfo(other.DOPInfo);
			}

			if ( other.Augmentation != null )
			{
				Augmentation = new Augmentation(other.Augmentation);
			}
			
			// Satellites stays null when the source has no list. An empty list is copied as an
			// empty collection.
			Satellites = null;
			if ( other.Satellites != null )
			{
				// The IDs go into a new array, so the copy does not depend on the source
				// collection. The SVID objects themselves are shared.
				SVID[] svIDs = new SVID[other.Satellites.Count];
				other.Satellites.CopyTo(svIDs, 0);
				Satellites = new ReadOnlyCollection<SVID>( svIDs );
			}
		}
	}
}
