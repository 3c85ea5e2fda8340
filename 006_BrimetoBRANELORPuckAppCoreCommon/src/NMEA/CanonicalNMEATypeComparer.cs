/*
 * Sorts NMEA output types by a fixed rank table instead of the enum's numeric order. Each value is
 * used as an index into the table, and an index outside the table throws
 * ArgumentOutOfRangeException.
 */
using System;
using System.Collections.Generic;
using Brimeto.GNSSDirect;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.NMEA
{
	public class CanonicalNMEATypeComparer : IComparer<NMEAOutputSettingsItem.NMEAOutputType>
	{
		private static readonly int[] _CanonicalSortArray;

		public int Compare(NMEAOutputSettingsItem.NMEAOutputType lhs, NMEAOutputSettingsItem.NMEAOutputType rhs)
		{
			if ((int)lhs < 0 || (int)lhs >= _CanonicalSortArray.Length)
			{
				throw new ArgumentOutOfRangeException("lhs", "Unrecognized NMEA OutputTypes");
			}
			if ((int)rhs < 0 || (int)rhs >= _CanonicalSortArray.Length)
			{
				throw new ArgumentOutOfRangeException("rhs", "Unrecognized NMEA OutputTypes");
			}
			// The two ranks are compared, not the enum values. For example, if value 0 has rank 5
			// and value 1 has rank 2, Compare(0, 1) is positive and value 1 sorts first.
			return Comparer<int>.Default.Compare(_CanonicalSortArray[(int)lhs], _CanonicalSortArray[(int)rhs]);
		}
	}
}
