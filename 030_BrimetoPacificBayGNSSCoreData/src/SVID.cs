/*
 * Identifies a satellite by system and PRN, validates and normalises that pair, and maps three PRN
 * numberings (a combined GNSS range, NMEA and UBX) onto it. Validate both checks and rewrites the
 * instance: an out-of-range pair becomes PRN 0 with system Invalid, and GLONASS 52–84 is shifted
 * down by 51, so even reading IsValid can change an object. The validating constructors throw
 * NotSupportedException on failure. Equality and the hash code both rest on PRN and system, and
 * static tables supply names, one-letter prefixes and SBAS providers.
 */
using Brimeto.PacificBay.Core;
using System;
using System.Collections.Generic;

namespace Brimeto.PacificBay.GNSS.Core.Data
{
	public class SVID : IEquatable<SVID>
	{
		public byte PRN
		{
			get;
			set;
		}
		public GNSSType System
		{
			get;
			set;
		}
		/// <summary>
		/// Reading this may reset or shift PRN and System, because Validate runs on this instance.
		/// </summary>
		public bool IsValid
		{
			get
			{
				return this.Validate(this);
			}
		}
		/// <summary>
		/// Leaves an empty, invalid ID; GetFromGNSSPRN fills one in through the setters, which
		/// skips validation.
		/// </summary>
		public SVID()
		{
			this.PRN = 0;
			this.System = GNSSType.Invalid;
		}
		public SVID(byte prn)
		{
			this.PRN = prn;
			this.System = GNSSType.Invalid;
			if (!this.Validate(this))
			{
				throw new NotSupportedException();
			}
		}
		public SVID(byte prn, GNSSType system)
		{
			this.PRN = prn;
			this.System = system;
			if (!this.Validate(this))
			{
				throw new NotSupportedException();
			}
		}
		/// <summary>
		/// other.IsValid runs first and may normalise other before its values are copied.
		/// </summary>
		public SVID(SVID other)
		{
			if (!other.IsValid)
			{
				throw new NotSupportedException();
			}
			this.PRN = other.PRN;
			this.System = other.System;
			if (!this.Validate(this))
			{
				throw new NotSupportedException();
			}
		}
		/// <summary>
		/// object.Equals treats two nulls as equal, one null as unequal and the same reference as
		/// equal, and otherwise calls the instance Equals.
		/// </summary>
		public static bool operator ==(SVID first, SVID second)
		{
			return object.Equals(first, second);
		}
		public static bool operator !=(SVID first, SVID second)
		{
			return !(first == second);
		}
		public override bool Equals(object other)
		{
			return this.Equals(other as SVID);
		}
		public bool Equals(SVID other)
		{
			// Requires the exact runtime type, so an SVID and a subclass with the same PRN and
			// system are not equal.
			return !((object)other == null) && ((object)this == (object)other || (!(base.GetType() != other.GetType()) && this.PRN == other.PRN && this.System == other.System));
		}
		public override int GetHashCode()
		{
			// PRN goes to bits 8–15 and the system value, cast to byte, to the low byte; for
			// example, PRN 5 puts 0x05 in the second byte.
			return (int)(this.PRN << 8 | (byte)this.System);
		}
		public static bool IsSBASID(SVID svID)
		{
			// QZSS counts as SBAS here; sbasSystems lists QZSS PRNs 193–197.
			return svID.IsValid && (svID.System == GNSSType.SBAS || svID.System == GNSSType.QZSS);
		}
		/// <summary>
		/// Returns Invalid for non-SBAS IDs and for PRNs missing from sbasSystems, such as QZSS
		/// 198.
		/// </summary>
		public static SBASType GetSBASSystem(SVID id)
		{
			if (!SVID.IsSBASID(id))
			{
				return SBASType.Invalid;
			}
			SBASType result;
			if (!SVID.sbasSystems.TryGetValue(id.PRN, out result))
			{
				return SBASType.Invalid;
			}
			return result;
		}
		/// <summary>
		/// One byte range per system: 1–32 is GPS, 52–84 is GLONASS less 51 (60 becomes 9), 120–158
		/// is SBAS and 193–202 is QZSS. 0 and any other value return the empty invalid SVID, and no
		/// exception is raised.
		/// </summary>
		public static SVID GetFromGNSSPRN(byte prn)
		{
			SVID result = new SVID();
			if (prn == 0)
			{
				return result;
			}
			if (1 <= prn && 32 >= prn)
			{
				result.PRN = prn;
				result.System = GNSSType.GPS;
			}
			else
			{
				if (52 <= prn && 84 >= prn)
				{
					result.PRN = (byte)(prn - 51);
					result.System = GNSSType.GLONASS;
				}
				else
				{
					if (120 <= prn && 158 >= prn)
					{
						result.PRN = prn;
						result.System = GNSSType.SBAS;
					}
					else
					{
						if (193 <= prn && 202 >= prn)
						{
							result.PRN = prn;
							result.System = GNSSType.QZSS;
						}
					}
				}
			}
			return result;
		}
		/// <summary>
		/// 33–64 becomes SBAS 120–151 (+87), 65–96 GLONASS 1–32, 255 GLONASS 32, 193–200 QZSS, and
		/// 201–237 BeiDou 1–37; any other value, including 0, gives an empty SVID. Each mapped
		/// result lies inside Validate's ranges, so these constructors do not throw.
		/// </summary>
		public static SVID GetFromNMEAPRN(byte prn)
		{
			if (1 <= prn && 32 >= prn)
			{
				return new SVID(prn, GNSSType.GPS);
			}
			if (33 <= prn && 64 >= prn)
			{
				return new SVID((byte)(prn + 87), GNSSType.SBAS);
			}
			if (65 <= prn && 96 >= prn)
			{
				return new SVID((byte)(prn - 64), GNSSType.GLONASS);
			}
			if (255 <= prn && 255 >= prn)
			{
				return new SVID(32, GNSSType.GLONASS);
			}
			if (193 <= prn && 200 >= prn)
			{
				return new SVID(prn, GNSSType.QZSS);
			}
			if (201 <= prn && 237 >= prn)
			{
				return new SVID((byte)(prn - 200), GNSSType.BeiDou);
			}
			return new SVID();
		}
		/// <summary>
		/// BeiDou comes from 33–64 (less 27, giving 6–37) and from 159–163 (giving 1–5), and
		/// Galileo from 211–246 (giving 1–36). SBAS 120–158 and QZSS 193–197 keep their numbers,
		/// and GLONASS maps as in GetFromNMEAPRN.
		/// </summary>
		public static SVID GetFromUBXPRN(byte prn)
		{
			if (1 <= prn && 32 >= prn)
			{
				return new SVID(prn, GNSSType.GPS);
			}
			if (33 <= prn && 64 >= prn)
			{
				return new SVID((byte)(prn - 27), GNSSType.BeiDou);
			}
			if (65 <= prn && 96 >= prn)
			{
				return new SVID((byte)(prn - 64), GNSSType.GLONASS);
			}
			if (255 <= prn && 255 >= prn)
			{
				return new SVID(32, GNSSType.GLONASS);
			}
			if (120 <= prn && 158 >= prn)
			{
				return new SVID(prn, GNSSType.SBAS);
			}
			if (159 <= prn && 163 >= prn)
			{
				return new SVID((byte)(prn - 158), GNSSType.BeiDou);
			}
			if (193 <= prn && 197 >= prn)
			{
				return new SVID(prn, GNSSType.QZSS);
			}
			if (211 <= prn && 246 >= prn)
			{
				return new SVID((byte)(prn - 210), GNSSType.Galileo);
			}
			return new SVID();
		}
		/// <summary>
		/// Reverses the bit layout of GetHashCode: bits 8–15 hold the PRN and the low byte holds
		/// the system.
		/// </summary>
		public static SVID GetFromHashCode(int hashCode)
		{
			// The decoded pair goes through the validating constructor, so the hash of an invalid
			// ID throws NotSupportedException.
			return new SVID((byte)((uint)(hashCode & 65280) >> 8), (GNSSType)(hashCode & 255));
		}
		/// <summary>
		/// QZSS 193 is shown as 1; OmniSTAR, Invalid and any unlisted system throw.
		/// </summary>
		public static byte GetDisplayPRN(SVID svID)
		{
			switch (svID.System)
			{
			case GNSSType.GPS:
			case GNSSType.SBAS:
			case GNSSType.GLONASS:
			case GNSSType.Galileo:
			case GNSSType.BeiDou:
				return svID.PRN;
			case GNSSType.QZSS:
				return (byte)(svID.PRN - 192);
			}
			throw new NotSupportedException();
		}
		/// <summary>
		/// Gives a zero-based index within each system. For example, SBAS 120, QZSS 193 and GPS 1
		/// map to 0.
		/// </summary>
		public static uint GetBitmap(SVID svID)
		{
			// Invalid IDs throw here before the switch; GPS, GLONASS and the other systems
			// subtract 1, so GLONASS 32 becomes 31.
			if (!svID.IsValid)
			{
				throw new NotSupportedException();
			}
			switch (svID.System)
			{
			case GNSSType.SBAS:
				return (uint)(svID.PRN - 120);
			case GNSSType.QZSS:
				return (uint)(svID.PRN - 193);
			case GNSSType.Invalid:
				throw new NotSupportedException();
			}
			return (uint)(svID.PRN - 1);
		}
		/// <summary>
		/// Linear scan of mappings; if no entry matches, the result is string.Empty.
		/// </summary>
		public static string GetName(GNSSType system)
		{
			string result = string.Empty;
			for (int i = 0; i < SVID.mappings.Length; i++)
			{
				SVID.GNSSSystemMapping gnssSystemMapping = SVID.mappings[i];
				if (gnssSystemMapping.System == system)
				{
					result = gnssSystemMapping.Name;
				}
			}
			return result;
		}
		public static string GetPrefix(GNSSType system)
		{
			string result = string.Empty;
			for (int i = 0; i < SVID.mappings.Length; i++)
			{
				SVID.GNSSSystemMapping gnssSystemMapping = SVID.mappings[i];
				if (gnssSystemMapping.System == system)
				{
					result = gnssSystemMapping.Prefix;
				}
			}
			return result;
		}
		private bool Validate(SVID svID)
		{
			// An all-empty ID is rejected first; a system without a case below only needs a
			// non-zero PRN and a value other than Invalid.
			if (svID.PRN == 0 && svID.System == GNSSType.Invalid)
			{
				return false;
			}
			switch (svID.System)
			{
			case GNSSType.GPS:
				if (1 > svID.PRN || 32 < svID.PRN)
				{
					svID.PRN = 0;
					svID.System = GNSSType.Invalid;
				}
				break;
			case GNSSType.SBAS:
				if (120 > svID.PRN || 158 < svID.PRN)
				{
					svID.PRN = 0;
					svID.System = GNSSType.Invalid;
				}
				break;
			case GNSSType.GLONASS:
				// GLONASS 52–84 is first folded to 1–33, so 60 becomes 9, and is then checked
				// against 1–32.
				if (52 <= svID.PRN && 84 >= svID.PRN)
				{
					svID.PRN -= 51;
				}
				if (1 > svID.PRN || 32 < svID.PRN)
				{
					svID.PRN = 0;
					svID.System = GNSSType.Invalid;
				}
				break;
			case GNSSType.Galileo:
				if (1 > svID.PRN || 52 < svID.PRN)
				{
					svID.PRN = 0;
					svID.System = GNSSType.Invalid;
				}
				break;
			case GNSSType.QZSS:
				if (193 > svID.PRN || 202 < svID.PRN)
				{
					svID.PRN = 0;
					svID.System = GNSSType.Invalid;
				}
				break;
			case GNSSType.BeiDou:
				if (1 > svID.PRN || 63 < svID.PRN)
				{
					svID.PRN = 0;
					svID.System = GNSSType.Invalid;
				}
				break;
			case GNSSType.OmniSTAR:
				if (1 > svID.PRN || 37 < svID.PRN)
				{
					svID.PRN = 0;
					svID.System = GNSSType.Invalid;
				}
				break;
			}
			return svID.PRN != 0 && svID.System != GNSSType.Invalid;
		}
		/// <summary>
		/// One entry per system handled here, giving its display name and one-letter prefix;
		/// Invalid uses a space as its prefix.
		/// </summary>
		private static SVID.GNSSSystemMapping[] mappings = new SVID.GNSSSystemMapping[]
		{
			new SVID.GNSSSystemMapping
			{
				System = GNSSType.Invalid,
				Name = "Invalid",
				Prefix = " "
			},
			new SVID.GNSSSystemMapping
			{
				System = GNSSType.GPS,
				Name = "GPS",
				Prefix = "G"
			},
			new SVID.GNSSSystemMapping
			{
				System = GNSSType.SBAS,
				Name = "SBAS",
				Prefix = "S"
			},
			new SVID.GNSSSystemMapping
			{
				System = GNSSType.GLONASS,
				Name = "GLONASS",
				Prefix = "R"
			},
			new SVID.GNSSSystemMapping
			{
				System = GNSSType.Galileo,
				Name = "Galileo",
				Prefix = "E"
			},
			new SVID.GNSSSystemMapping
			{
				System = GNSSType.QZSS,
				Name = "QZSS",
				Prefix = "J"
			},
			new SVID.GNSSSystemMapping
			{
				System = GNSSType.BeiDou,
				Name = "BeiDou",
				Prefix = "C"
			},
			new SVID.GNSSSystemMapping
			{
				System = GNSSType.OmniSTAR,
				Name = "OmniSTAR",
				Prefix = "O"
			}
		};
		/// <summary>
		/// Maps SBAS and QZSS PRNs to providers; only these sixteen PRNs resolve, and the rest of
		/// 120–158 give Invalid.
		/// </summary>
		private static Dictionary<byte, SBASType> sbasSystems = new Dictionary<byte, SBASType>
		{
			{
				123,
				SBASType.EGNOS
			},
			{
				131,
				SBASType.WAAS
			},
			{
				133,
				SBASType.WAAS
			},
			{
				135,
				SBASType.WAAS
			},
			{
				136,
				SBASType.EGNOS
			},
			{
				138,
				SBASType.WAAS
			},
			{
				129,
				SBASType.MSAS
			},
			{
				137,
				SBASType.MSAS
			},
			{
				127,
				SBASType.GAGAN
			},
			{
				128,
				SBASType.GAGAN
			},
			{
				193,
				SBASType.QZSS
			},
			{
				194,
				SBASType.QZSS
			},
			{
				195,
				SBASType.QZSS
			},
			{
				196,
				SBASType.QZSS
			},
			{
				197,
				SBASType.QZSS
			},
			{
				122,
				SBASType.AUSNZ
			}
		};
		private class GNSSSystemMapping
		{
			public GNSSType System;
			public string Name;
			public string Prefix;
		}
	}
}
