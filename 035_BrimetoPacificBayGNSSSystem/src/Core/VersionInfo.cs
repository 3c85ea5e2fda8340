/*
 * Stores a version as integer Major and Minor parts plus an optional date, where Minor counts
 * hundredths. Constructors set these parts directly, through decimal or double setters that split
 * a number into parts, or by parsing text. AtLeast orders versions by the decimal Value and uses
 * the date only to break ties.
 */
using System;
using System.Globalization;
using Brimeto.PacificBay.Core;

namespace Brimeto.PacificBay.GNSS.System.Core
{
    public class VersionInfo : IVersionInfo
    {
        #region Alias fields
        public decimal Value
        {
            // Major 2 with Minor 5 gives 2.05. A Minor above 99 carries into the whole part, so
            // Minor 150 gives 2.50.
            get { return Major + (decimal)Minor/100; }
            set
            {
                Major= (int)value;
                // Extra decimals are truncated, not rounded, so 2.345 gives Minor 34. A negative
                // value splits into two negative parts: -1.25 becomes Major -1 and Minor -25.
                Minor= (int)((value % 1m) * 100);
            }
        }

        public double DoubleValue
        {
            get { return Major + Minor / 100.0; }
            set
            {
                Major = (int)value;
                // Converting to decimal before taking the fraction keeps 2.3 from becoming Minor
                // 29 through binary rounding.
                Minor = (int)((decimal) value % 1m * 100);
            }
        }

        public DateTime? Date {get; set; }

        public int Major {get; set;}

        public int Minor {get; set;}
        #endregion

        #region Constructors
        public VersionInfo(decimal value)
        {
            this.Value = value;
            this.Date = null;
        }

        public VersionInfo(double value)
        {
            this.DoubleValue = value;
            this.Date = null;
        }

        public VersionInfo(int major, int minor)
        {
            Major= major;
            Minor= minor;
            this.Date = null;
        }

        public VersionInfo(decimal value, int year, int month, int day)
        {
            this.Value = value;
            this.Date = new DateTime(year, month, day);
        }

        public VersionInfo(double value, int year, int month, int day)
        {
            this.DoubleValue = value;
            this.Date = new DateTime(year, month, day);
        }

        public VersionInfo(decimal value, DateTime dateTime)
        {
            this.Value = value;
            this.Date = dateTime;
        }

        public VersionInfo(double value, DateTime dateTime)
        {
            this.DoubleValue = value;
            this.Date = dateTime;
        }

        public VersionInfo(int major, int minor, int year, int month, int day)
        {
            Major= major;
            Minor= minor;
            this.Date = new DateTime(year, month, day);
        }

        /// <summary>
        /// Expects "major.minor", optionally followed by a space and a date parsed with the
        /// invariant culture. A single-digit minor is read as tenths. Without a dot,
        /// splitNumbers[1] throws IndexOutOfRangeException, and non-numeric parts throw
        /// FormatException.
        /// </summary>
        public VersionInfo(string version)
        {
            string[] split = version.Trim().Split(' ');
            if (split.Length != 0)
            {
                string[] splitNumbers = split[0].Split('.');
                Major = int.Parse(splitNumbers[0]);
                Minor = int.Parse(splitNumbers[1]);
                if (splitNumbers[1].Length == 1)
                {
                    // A single digit after the dot is tenths, so "2.5" reads as Minor 50.
                    Minor *= 10;
                }
            }
            if( split.Length > 1 )
            {
                this.Date = DateTime.Parse(split[ 1 ], DateTimeFormatInfo.InvariantInfo);
            }
        }

        /// <summary>
        /// Date is a nullable value type, so the clone shares nothing with its source.
        /// </summary>
        private VersionInfo(IVersionInfo other)
        {
            this.Major = other.Major;
            this.Minor = other.Minor;
            this.Date = other.Date;
        }

        protected VersionInfo()
        {
            
        }
        #endregion

        #region Interface
        #region IVersionInfo
        #region AtLeast(IVersionInfo minimum)
        #region (1) AtLeast
        /// <summary>
        /// Compares the scaled Value, so 2.50 is at least 2.05. A null minimum throws
        /// NullReferenceException when its Value is read.
        /// </summary>
        public bool AtLeast(IVersionInfo minimum)
        {
            if (this.Value == minimum.Value)
            {
                // When the numbers are equal, a missing date on either side counts as satisfying
                // the minimum.
                if(!this.Date.HasValue || !minimum.Date.HasValue)
                {
                    return true;
                }
                if(this.Date >= minimum.Date)
                {
                    return true;
                }
                return false;
            }
            else if (this.Value < minimum.Value)
            {
                return false;
            }
            return true;
        }
        #endregion

        #region (2) AtLeast(int major, int minor)
        /// <summary>
        /// Minor is in hundredths here, so AtLeast(2, 5) tests against 2.05, whereas the string
        /// "2.5" would mean 2.50.
        /// </summary>
        public bool AtLeast(int major, int minor)
        {
            return AtLeast( new VersionInfo( major, minor ) );
        }
        #endregion

        #region (3) AtLeast(int major, int minor, int year, int month, int day)
        public bool AtLeast(int major, int minor, int year, int month, int day)
        {
            return AtLeast( new VersionInfo( major, minor, year, month, day ) );
        }
        #endregion
        #endregion

        #region Clone()
        public object Clone()
        {
            return new VersionInfo(this);
        }
        #endregion
        #endregion
        #endregion

        #region Methods
        #region ToString
        public override string ToString()
        {
            if (this.Date.HasValue)
            {
                // Padding the minor to two digits prints Minor 5 as 2.05. The string constructor
                // reads this text back into the same parts.
                return String.Format( NumberFormatInfo.InvariantInfo, "{0}.{1:00} ", this.Major, this.Minor) + this.Date.Value.ToString("d", DateTimeFormatInfo.InvariantInfo);
            }
            return String.Format(NumberFormatInfo.InvariantInfo, "{0}.{1:00}", this.Major, this.Minor);
        }
        #endregion
        #endregion
    }
}
