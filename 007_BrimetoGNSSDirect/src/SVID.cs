using System;
using System.Collections.Generic;

namespace Brimeto.GNSSDirect
{
	/// <summary>
	/// Represents a unique satellite identifier.
	/// </summary>
	[CLSCompliantEx( true )]
	public sealed class SVID : IEquatable<SVID>
	{
		/// <summary>
		/// Holds the GNSS system PRN or SV ID.
		/// </summary>
		public byte PRN { get; internal set; }

		/// <summary>
		/// Holds the GNSS system type.
		/// </summary>
		public GNSSType System { get; internal set; }

		/// <summary>
		/// Construct an SVID given a PRN/SVID and system.
		/// </summary>
		/// <param name="prn">PRN or SVID number.</param>
		/// <param name="system">The GNSS system type.</param>
		public SVID( byte prn, GNSSType system )
		{
			PRN = prn;
			this.System = system;
		}

		/// <summary>
		/// Construct an SVID from another object.
		/// </summary>
		/// <param name="other">Another SVID object.</param>
		public SVID( SVID other )
		{
			PRN = other.PRN;
			this.System = other.System;
		}

		#region Operators

		/// <summary>
		/// Determines if two <see cref="SVID"/> objects are equal.
		/// </summary>
		/// <param name="first">First SVID object.</param>
		/// <param name="second">Second SVID object.</param>
		/// <returns>True if the objects are equal; false otherwise.</returns>
		public static bool operator ==( SVID first, SVID second )
		{
			return object.Equals( first, second );
		}

		/// <summary>
		/// Determines if two <see cref="SVID"/> objects are not equal.
		/// </summary>
		/// <param name="first">First SVID object.</param>
		/// <param name="second">Second SVID object.</param>
		/// <returns>True if the objects are not equal; false otherwise.</returns>
		public static bool operator !=( SVID first, SVID second )
		{
			return !( first == second );
		}

		/// <summary>
		/// Determines if the specified object is equal to the current object.
		/// </summary>
		/// <param name="other">The object to compare with the current object.</param>
		/// <returns>True if the specified object is equal to the current object; otherwise, false.</returns>
		public override bool Equals( object other )
		{
			return Equals( other as SVID );
		}

		/// <summary>
		/// Determines whether the specified <see cref="SVID"/> object is equal to the current object.
		/// </summary>
		/// <param name="other">The <see cref="SVID"/> object to compare with the current object.</param>
		/// <returns>True if the specified <see cref="SVID"/> object is equal to the current object; otherwise, false.</returns>
		public bool Equals( SVID other )
		{
			if ( (object)other == null )
			{
				return false;
			}

			if ( (object)this == (object)other )
			{
				return true;
			}

			// PRN and system together form the identity, so the same PRN in two systems means two
			// different satellites.
			return PRN == other.PRN && this.System == other.System;
		}

		/// <summary>
		/// Serves as a hash function for a single instance of <see cref="SVID"/>.
		/// </summary>
		/// <returns>A hash code for the current instance of the <see cref="SVID"/> object.</returns>
		public override int GetHashCode()
		{
			// Example: a PRN of 5 with a system value of 1 gives (5 << 8) | 1 = 0x0501 = 1281.
			return ( PRN << 8 ) | (byte)this.System;
		}

		#endregion Operators

		/// <summary>
		/// Tests if the SVID is a valid SBAS id.
		/// </summary>
		/// <param name="svID">SVID to test.</param>
		/// <returns>True if SVID is a valid SBAS id, otherwise false.</returns>
		public static bool IsSBASID( SVID svID )
		{
			// QZSS IDs count as SBAS here as well as SBAS ones. A null svID throws
			// NullReferenceException.
			if ( svID.System != GNSSType.SBAS && svID.System != GNSSType.QZSS )
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns an SBASType from an SVID.
		/// </summary>
		/// <param name="id">SVID containing data to convert to an SBASType.</param>
		/// <returns>An SBASType given an SVID.</returns>
		public static SBASType GetSBASSystem( SVID id )
		{
			// A PRN missing from the table, or a system other than SBAS or QZSS, gives Invalid
			// instead of throwing.
			if ( !IsSBASID( id ) )
			{
				return SBASType.Invalid;
			}

			SBASType system;
			if ( !sbasSystems.TryGetValue( id.PRN, out system ) )
			{
				return SBASType.Invalid;
			}

			return system;
		}

		/// <summary>
		/// Creates a SVID from an int hash code.
		/// </summary>
		/// <param name="hashCode">int representing a hash code.</param>
		/// <returns>An SVID.</returns>
		public static SVID GetFromHashCode( int hashCode )
		{
			return new SVID( (byte)( ( hashCode & 0xFF00 ) >> 8 ), (GNSSType)( hashCode & 0xFF ) );
		}

		/// <summary>
		/// Returns a string containing the name of a GNSS system type.
		/// </summary>
		/// <param name="system">GNSSType.</param>
		/// <returns>String containing the name of a GNSS system type.</returns>
		public static string GetName( GNSSType system )
		{
			string res = string.Empty;
			// The whole table is scanned and the last match wins. A system not in the table gives
			// an empty string.
			foreach ( GNSSSystemMapping mapping in mappings )
			{
				if ( mapping.System == system )
				{
					res = mapping.Name;
				}
			}

			return res;
		}

		/// <summary>
		/// Returns a string containing the prefix to a GNSS system type.
		/// </summary>
		/// <param name="system">GNSSType.</param>
		/// <returns>String containing the prefix to a GNSS system type.</returns>
		public static string GetPrefix( GNSSType system )
		{
			string res = string.Empty;
			// Same lookup rule as GetName: last match wins, and no match gives an empty string.
			foreach ( GNSSSystemMapping mapping in mappings )
			{
				if ( mapping.System == system )
				{
					res = mapping.Prefix;
				}
			}

			return res;
		}

		private class GNSSSystemMapping
		{
			public GNSSType System;
			public string Name;
			public string Prefix;
		};

		/// <summary>
		/// Each GNSSType appears once, so the order only matters if a duplicate entry is added.
		/// </summary>
		private static GNSSSystemMapping[] mappings = new GNSSSystemMapping[]
		{
			new GNSSSystemMapping { System = GNSSType.Invalid, Name = "Invalid", Prefix = " " },
			new GNSSSystemMapping { System = GNSSType.GPS, Name = "GPS", Prefix = "G"},
			new GNSSSystemMapping { System = GNSSType.SBAS, Name = "SBAS", Prefix = "S" },
			new GNSSSystemMapping { System = GNSSType.GLONASS, Name = "GLONASS", Prefix = "R" },
			new GNSSSystemMapping { System = GNSSType.Galileo, Name = "Galileo", Prefix = "E" },
			new GNSSSystemMapping { System = GNSSType.QZSS, Name = "QZSS", Prefix = "J" },
			new GNSSSystemMapping { System = GNSSType.BeiDou, Name = "BeiDou", Prefix = "C" },
			new GNSSSystemMapping { System = GNSSType.OmniSTAR, Name = "OmniSTAR", Prefix = "O" }
		};

		/// <summary>
		/// The keys are PRN numbers. A PRN appears once, so each maps to exactly one SBAS service.
		/// </summary>
		static Dictionary<byte, SBASType> sbasSystems = new Dictionary<byte,SBASType>
		{
			{ 120, SBASType.EGNOS },
			{ 123, SBASType.EGNOS },
			{ 136, SBASType.EGNOS },
			{ 127, SBASType.GAGAN },
			{ 128, SBASType.GAGAN },
			{ 132, SBASType.GAGAN },
			{ 122, SBASType.AUSNZ },
			{ 129, SBASType.MSAS },
			{ 137, SBASType.MSAS },
			{ 193, SBASType.QZSS },
			{ 194, SBASType.QZSS },
			{ 195, SBASType.QZSS },
			{ 196, SBASType.QZSS },
			{ 197, SBASType.QZSS },
			{ 200, SBASType.QZSS },
			{ 140, SBASType.SDCM },
			{ 125, SBASType.SDCM },
			{ 141, SBASType.SDCM },
			{ 131, SBASType.WAAS },
			{ 133, SBASType.WAAS },
			{ 135, SBASType.WAAS },
			{ 138, SBASType.WAAS }			
		};

	}
}
