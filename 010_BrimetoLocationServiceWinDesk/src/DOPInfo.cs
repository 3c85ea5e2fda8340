/*
 * Holds PDOP, HDOP and VDOP values that only the constructor sets.
 */
using System;

namespace Brimeto.LocationService.WinDesk
{
	public class DOPInfo
	{
		public double PDOP { get; private set; }
		public double HDOP { get; private set; }
		public double VDOP { get; private set; }

		public DOPInfo(double pdop, double hdop, double vdop) {
            // Any NaN throws ArgumentException before assignment, so a built instance never holds
            // NaN.
            if (Double.IsNaN(pdop) || Double.IsNaN(hdop) || Double.IsNaN(vdop))
            {
                throw new System.ArgumentException();
            }

			this.PDOP = pdop;
			this.HDOP = hdop;
			this.VDOP = vdop;
		}
	}
}
