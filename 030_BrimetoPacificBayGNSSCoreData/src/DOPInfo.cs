/*
 * Mutable set of four dilution-of-precision values that PositionSolution copies through the copy
 * constructor, which rejects null.
 */
using Brimeto.PacificBay.Core;
using System;

namespace Brimeto.PacificBay.GNSS.Core.Data
{
	public sealed class DOPInfo
	{
		public double PDOP
		{
			get;
			set;
		}
		public double HDOP
		{
			get;
			set;
		}
		public double VDOP
		{
			get;
			set;
		}
		public double TDOP
		{
			get;
			set;
		}
		/// <summary>
		/// NaN marks every value as not yet known; ToNMEA would print an unset HDOP as the text
		/// NaN.
		/// </summary>
		public DOPInfo()
		{
			this.PDOP = double.NaN;
			this.HDOP = double.NaN;
			this.VDOP = double.NaN;
			this.TDOP = double.NaN;
		}
		public DOPInfo(DOPInfo other)
		{
			if (other == null)
			{
				throw new ArgumentNullException("other");
			}
			this.PDOP = other.PDOP;
			this.HDOP = other.HDOP;
			this.VDOP = other.VDOP;
			this.TDOP = other.TDOP;
		}
	}
}
