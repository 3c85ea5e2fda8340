/*
 * Describes a version as major and minor integers plus an optional date, also exposed as decimal
 * and double aliases of those two integers. The AtLeast overloads test it against a minimum given
 * as a version, as a major-minor pair, or as a pair with a date.
 */
using System;
using Brimeto.PacificBay.Core;

namespace Brimeto.PacificBay.GNSS.System.Core
{
    public interface IVersionInfo : ICloneable
    {
        #region Alias fields
        double DoubleValue{ get; set; }
        decimal Value { get; set; }
        DateTime? Date { get; set; }
        int Major { get; set; }
        int Minor { get; set; }
        #endregion

        #region Methods
        #region AtLeast
        #region (1) AtLeast(IVersionInfo minimum)
        bool AtLeast(IVersionInfo minimum);
        #endregion

        #region (2) AtLeast(int major, int minor)
        bool AtLeast(int major, int minor);
        #endregion

        #region (3) AtLeast(int major, int minor, int year, int month, int day)
        bool AtLeast(int major, int minor, int year, int month, int day);
        #endregion
        #endregion
        #endregion
    }
}
