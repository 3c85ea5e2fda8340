/*
 * Represents one stream line of an NTRIP source table and converts between it and its
 * semicolon-separated text. FromString reads fields in a fixed order, tolerates an optional
 * leading STR tag and missing or malformed fields, and can compute DistanceKM from a caller
 * position given in radians. ToString writes the same field order back, without the STR tag or the
 * distance. Equality compares every field, strings case-insensitively, while the hash uses only
 * MountPoint, which stays consistent because equal entries must share it.
 */
using System;
using Brimeto.PacificBay.GNSS.Core.Algorithms;

namespace Brimeto.PacificBay.GNSS.Corrections
{
    public class NTRIPSourceTableEntry : IEquatable<NTRIPSourceTableEntry>
    {
        /// <summary>
        /// Degrees-to-radians factor, pi divided by 180. Entry coordinates are stored in degrees,
        /// while the position overloads take the caller's position in radians.
        /// </summary>
        private const double Deg2Rad = 0.017453292519943295;

        public enum CarrierPhaseType { None = 0, SingleFrequency = 1, DualFrequency = 2 }

        public enum AuthenticationType { None = 0, Basic = 1, Digest = 2 }
        /// <summary>
        /// Defaults are no carrier phase, position 0,0, no authentication or fee, bit rate 0, and
        /// DistanceKM NaN, meaning no distance was computed. String properties stay null.
        /// </summary>
        public NTRIPSourceTableEntry()
        {
            CarrierPhase = CarrierPhaseType.None;
            Latitude = 0.0;
            Longitude = 0.0;
            RequiresPosition = false;
            NetworkedSolutions = false;
            Authentication = AuthenticationType.None;
            UsageFee = false;
            BitRate = 0;
            DistanceKM = double.NaN;
        }

        public NTRIPSourceTableEntry(string mountPoint)
        {
            MountPoint = mountPoint;
            CarrierPhase = CarrierPhaseType.None;
            Latitude = 0.0;
            Longitude = 0.0;
            RequiresPosition = false;
            NetworkedSolutions = false;
            Authentication = AuthenticationType.None;
            UsageFee = false;
            BitRate = 0;
            DistanceKM = double.NaN;
        }

        /// <summary>
        /// Copies every property, so Clone returns a separate entry. All properties are strings,
        /// enums or plain values, so nothing mutable is shared.
        /// </summary>
        public NTRIPSourceTableEntry(NTRIPSourceTableEntry other)
        {
            MountPoint = other.MountPoint;
            SourceID = other.SourceID;
            Format = other.Format;
            FormatDetails = other.FormatDetails;
            CarrierPhase = other.CarrierPhase;
            NavigationSystems = other.NavigationSystems;
            Network = other.Network;
            Country = other.Country;
            Latitude = other.Latitude;
            Longitude = other.Longitude;
            RequiresPosition = other.RequiresPosition;
            NetworkedSolutions = other.NetworkedSolutions;
            Generator = other.Generator;
            CompressionAlgorithm = other.CompressionAlgorithm;
            Authentication = other.Authentication;
            UsageFee = other.UsageFee;
            BitRate = other.BitRate;
            Misc = other.Misc;
            DistanceKM = other.DistanceKM;
        }

        public NTRIPSourceTableEntry Clone()
        {
            return new NTRIPSourceTableEntry(this);
        }
        #region equality
        /// <summary>
        /// Object.Equals returns true for two nulls and false when only one is null, then defers to
        /// Equals, so both operators accept null operands.
        /// </summary>
        public static bool operator ==(NTRIPSourceTableEntry first, NTRIPSourceTableEntry second)
        {
            return Object.Equals(first, second);
        }
        public static bool operator !=(NTRIPSourceTableEntry first, NTRIPSourceTableEntry second)
        {
            return !(first == second);
        }
        public override bool Equals(object other)
        {
            return Equals(other as NTRIPSourceTableEntry);
        }
        public bool Equals(NTRIPSourceTableEntry other)
        {
            // This uses the overloaded ==, which goes through Object.Equals(other, null) and
            // returns without recursing back here.
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // The exact runtime type must match, so a derived-class instance never equals a base
            // instance holding the same data.
            if (this.GetType() != other.GetType())
            {
                return false;
            }
            // Strings compare ignoring case under the invariant culture, so mp1 and MP1 match;
            // doubles compare exactly. Two NaN distances are matched explicitly, because NaN ==
            // NaN is false.
            return (StringComparer.InvariantCultureIgnoreCase.Equals(MountPoint, other.MountPoint) &&
                    StringComparer.InvariantCultureIgnoreCase.Equals(SourceID, other.SourceID) &&
                    StringComparer.InvariantCultureIgnoreCase.Equals(Format, other.Format) &&
                    StringComparer.InvariantCultureIgnoreCase.Equals(FormatDetails, other.FormatDetails) &&
                    CarrierPhase == other.CarrierPhase &&
                    StringComparer.InvariantCultureIgnoreCase.Equals(NavigationSystems, other.NavigationSystems) &&
                    StringComparer.InvariantCultureIgnoreCase.Equals(Network, other.Network) &&
                    StringComparer.InvariantCultureIgnoreCase.Equals(Country, other.Country) &&
                    Latitude == other.Latitude &&
                    Longitude == other.Longitude &&
                    RequiresPosition == other.RequiresPosition &&
                    NetworkedSolutions == other.NetworkedSolutions &&
                    StringComparer.InvariantCultureIgnoreCase.Equals(Generator, other.Generator) &&
                    StringComparer.InvariantCultureIgnoreCase.Equals(CompressionAlgorithm, other.CompressionAlgorithm) &&
                    Authentication == other.Authentication &&
                    UsageFee == other.UsageFee &&
                    BitRate == other.BitRate &&
                    StringComparer.InvariantCultureIgnoreCase.Equals(Misc, other.Misc) &&
                    ((double.IsNaN(DistanceKM) && double.IsNaN(other.DistanceKM)) ||
                     DistanceKM == other.DistanceKM)
                    );
        }
        /// <summary>
        /// Hashes only MountPoint with the same case-insensitive comparer, so entries equal under
        /// Equals always hash alike; a null mount point hashes to 0.
        /// </summary>
        public override int GetHashCode()
        {
            return MountPoint == null ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(MountPoint);
        }
        #endregion

        public string MountPoint { get; set; }
        public string SourceID { get; set; }
        public string Format { get; set; }
        public string FormatDetails { get; set; }
        public CarrierPhaseType CarrierPhase { get; set; }
        public string NavigationSystems { get; set; }
        public string Network { get; set; }
        public string Country { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public bool RequiresPosition { get; set; }
        public bool NetworkedSolutions { get; set; }
        public string Generator { get; set; }
        public string CompressionAlgorithm { get; set; }
        public AuthenticationType Authentication { get; set; }
        public bool UsageFee { get; set; }
        public int BitRate { get; set; }
        public string Misc { get; set; }

        /// <summary>
        /// Distance in kilometres to a caller's position. It is filled only by the FromString
        /// overloads that take a position, or by a caller, and is NaN otherwise.
        /// </summary>
        public double DistanceKM { get; set; }

        #region parsing

        public override string ToString()
        {
            return ToString(this);
        }

        /// <summary>
        /// Writes 18 fields in source-table order, each followed by a semicolon, with coordinates
        /// fixed to two decimals and flags as 0 or 1. Example: latitude 37.7749 becomes 37.77,
        /// Basic authentication becomes B, and null strings become empty fields between separators.
        /// Enum values outside the named ones write 0 and N.
        /// </summary>
        public static string ToString(NTRIPSourceTableEntry entry)
        {
            string carrierPhase = "0";
            switch (entry.CarrierPhase)
            {
                case CarrierPhaseType.SingleFrequency:
                    carrierPhase = "1";
                    break;
                case CarrierPhaseType.DualFrequency:
                    carrierPhase = "2";
                    break;
                case CarrierPhaseType.None:
                default:
                    break;
            }

            string authentication = "N";
            switch (entry.Authentication)
            {
                case AuthenticationType.Basic:
                    authentication = "B";
                    break;
                case AuthenticationType.Digest:
                    authentication = "D";
                    break;
                case AuthenticationType.None:
                default:
                    break;
            }

            return entry.MountPoint + ";" +
                   entry.SourceID + ";" +
                   entry.Format + ";" +
                   entry.FormatDetails + ";" +
                   carrierPhase + ";" +
                   entry.NavigationSystems + ";" +
                   entry.Network + ";" +
                   entry.Country + ";" +
                   entry.Latitude.ToString("F2", global::System.Globalization.CultureInfo.InvariantCulture) + ";" +
                   entry.Longitude.ToString("F2", global::System.Globalization.CultureInfo.InvariantCulture) + ";" +
                   (entry.RequiresPosition ? "1" : "0") + ";" +
                   (entry.NetworkedSolutions ? "1" : "0") + ";" +
                   entry.Generator + ";" +
                   entry.CompressionAlgorithm + ";" +
                   authentication + ";" +
                   (entry.UsageFee ? "1" : "0") + ";" +
                   entry.BitRate.ToString(global::System.Globalization.CultureInfo.InvariantCulture) + ";" +
                   entry.Misc + ";";

        }

        /// <summary>
        /// Parses already-split fields without a position, leaving DistanceKM NaN.
        /// </summary>
        public static NTRIPSourceTableEntry FromString(string[] fields)
        {
            return FromString(fields, false, double.NaN, double.NaN);
        }

        /// <summary>
        /// Null or empty text returns null; otherwise the text is split on semicolons. A string
        /// from ToString parses back, and its trailing semicolon adds one empty element that is
        /// never read.
        /// </summary>
        public static NTRIPSourceTableEntry FromString(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            return FromString(value.Split(';'), false, double.NaN, double.NaN);
        }

        /// <summary>
        /// Like the position-less overload, but also fills DistanceKM; the caller's latitude and
        /// longitude must already be in radians.
        /// </summary>
        public static NTRIPSourceTableEntry FromString(string[] fields, double latitudeRadians, double longitudeRadians)
        {
            return FromString(fields, true, latitudeRadians, longitudeRadians);
        }

        public static NTRIPSourceTableEntry FromString(string value, double latitudeRadians, double longitudeRadians)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            return FromString(value.Split(';'), true, latitudeRadians, longitudeRadians);
        }

        /// <summary>
        /// Each field sits in its own try block, and ++index runs before the array access or the
        /// parse can fail, so a bad field keeps its default without shifting later fields. Example:
        /// if the carrier phase field is abc, CarrierPhase stays None and NavigationSystems is
        /// still read from the next element. A short array leaves the remaining properties at their
        /// defaults.
        /// </summary>
        private static NTRIPSourceTableEntry FromString(string[] fields, bool positionValid, double latitudeRadians, double longitudeRadians)
        {
            if (fields == null || fields.Length == 0)
            {
                return null;
            }

            NTRIPSourceTableEntry entry = null;

            try
            {
                entry = new NTRIPSourceTableEntry();

                int index = -1;

                // A leading STR tag moves the start by one, so for STR;MP1;... MountPoint is
                // fields[1]; without the tag it is fields[0].
                if (fields[0].Trim().Equals("STR", StringComparison.InvariantCultureIgnoreCase))
                {
                    // Skip the 'STR'
                    index++;
                }

                entry = new NTRIPSourceTableEntry();
                try { entry.MountPoint = fields[++index]; }
                catch (Exception) { }
                try { entry.SourceID = fields[++index]; }
                catch (Exception) { }
                try { entry.Format = fields[++index]; }
                catch (Exception) { }
                try { entry.FormatDetails = fields[++index]; }
                catch (Exception) { }
                // The integer is cast without a range check, so values other than 0, 1 and 2 are
                // stored as they are.
                try { entry.CarrierPhase = (CarrierPhaseType)int.Parse(fields[++index], global::System.Globalization.CultureInfo.InvariantCulture); }
                catch (Exception) { }
                try { entry.NavigationSystems = fields[++index]; }
                catch (Exception) { }
                try { entry.Network = fields[++index]; }
                catch (Exception) { }
                try { entry.Country = fields[++index]; }
                catch (Exception) { }
                try { entry.Latitude = float.Parse(fields[++index], global::System.Globalization.CultureInfo.InvariantCulture); }
                catch (Exception) { }
                try { entry.Longitude = float.Parse(fields[++index], global::System.Globalization.CultureInfo.InvariantCulture); }
                catch (Exception) { }
                // Only the value 1 sets these flags; 0, 2 or any other integer gives false.
                try { entry.RequiresPosition = (int.Parse(fields[++index], global::System.Globalization.CultureInfo.InvariantCulture) == 1 ? true : false); }
                catch (Exception) { }
                try { entry.NetworkedSolutions = (int.Parse(fields[++index], global::System.Globalization.CultureInfo.InvariantCulture) == 1 ? true : false); }
                catch (Exception) { }
                try { entry.Generator = fields[++index]; }
                catch (Exception) { }
                try { entry.CompressionAlgorithm = fields[++index]; }
                catch (Exception) { }
                try
                {
                    // The letters N, B and D match in either case, and any other letter leaves the
                    // default None.
                    string authentication = fields[++index].Trim().ToLower(global::System.Globalization.CultureInfo.InvariantCulture);
                    switch (authentication)
                    {
                        case "n":
                            entry.Authentication = AuthenticationType.None;
                            break;
                        case "b":
                            entry.Authentication = AuthenticationType.Basic;
                            break;
                        case "d":
                            entry.Authentication = AuthenticationType.Digest;
                            break;
                        default:
                            break;
                    }
                }
                catch (Exception) { }

                try { entry.UsageFee = (int.Parse(fields[++index], global::System.Globalization.CultureInfo.InvariantCulture) == 1 ? true : false); }
                catch (Exception) { }
                try { entry.BitRate = int.Parse(fields[++index], global::System.Globalization.CultureInfo.InvariantCulture); }
                catch (Exception) { }
                try { entry.Misc = fields[++index]; }
                catch (Exception) { }
                try
                {
                    // The distance is computed only for the position overloads, from the caller
                    // position and the entry's degrees converted with Deg2Rad. A failure there
                    // leaves DistanceKM NaN.
                    if (positionValid)
                    {
                        entry.DistanceKM = DistanceConverter.FromPositionKM(latitudeRadians, longitudeRadians, entry.Latitude * Deg2Rad, entry.Longitude * Deg2Rad);
                    }
                }
                catch (Exception) { }
            }
            catch (Exception exception)
            {
                // Only failures outside the per-field blocks reach this point, such as a null
                // first element. They are logged and rethrown to the caller.
                Brimeto.Logging.Log.Instance(entry).Error(exception.Message, exception);
                throw;
            }

            return entry;
        }
        #endregion
    }
}
