using System;
using System.Globalization;

namespace Brimeto.GNSSDirect
{
	/// <summary>
	/// This class represents version information.  The date can be null if it is unknown.
	/// </summary>
	[CLSCompliantEx( true )]
	public sealed class VersionInfo
	{
		/// <summary>
		/// Attempts to construct a new Version info given the version and release data as a string.  The first item in the string is
		/// considered the version, the second one is considered the release date.
		/// </summary>
		/// <param name="version">String containing version information.</param>
		public VersionInfo( string version )
		{
			// A null version throws NullReferenceException. Splitting on single spaces means a
			// double space produces an empty token.
			string[] versions = version.Trim().Split( ' ' );

			// Split always returns at least one element, so this branch always runs. For example,
			// "4.10" gives Value 4.1 and Date stays null.
			if ( versions.Length > 0 )
			{
				// Parsing uses the invariant culture, so a comma decimal separator throws
				// FormatException.
				Value = Double.Parse( versions[ 0 ], CultureInfo.InvariantCulture );
			}

			if ( versions.Length > 1 )
			{
				// Only the second token is read, and any later tokens are ignored. Text that does
				// not parse as a date throws FormatException.
				Date = DateTime.Parse( versions[ 1 ], DateTimeFormatInfo.InvariantInfo );
			}
		}

        /// <summary>
        /// Constructs a new VersionInfo given a version and date.
        /// </summary>
        /// <param name="version">Version.</param>
        /// <param name="date">Date.</param>
        public VersionInfo( double version, DateTime? date )
		{
			// A null date means the release date is unknown.
			Value = version;
			Date = date;
		}

		/// <summary>
		/// Gets the value of the version.
		/// </summary>
		public double Value { get; internal set; }

		/// <summary>
		/// Gets the date of the version.
		/// </summary>
		public DateTime? Date { get; internal set; }

		/// <summary>
		/// Constructing a VersionInfo object from another, by copying its values.
		/// </summary>
		/// <param name="other">Another VersionInfo object.</param>
		public VersionInfo( VersionInfo other )
		{
			// There is no null check, so a null source throws NullReferenceException.
			Value = other.Value;
			Date = other.Date;
		}
	}
}
