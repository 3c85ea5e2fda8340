/*
 * Mutable per-band signal record holding SNR and whether the signal is tracked locally and at the
 * base. The default constructor zeroes everything, and SatelliteDetails stores these by band and
 * reads IsTracking in SetBand.
 */
using Brimeto.PacificBay.Core;

namespace Brimeto.PacificBay.GNSS.Core.Data
{
	public class SVBandDetails
	{
		public double SNR
		{
			get;
			set;
		}
		public bool IsTracking
		{
			get;
			set;
		}
		public bool IsTrackingAtBase
		{
			get;
			set;
		}
		public SVBandDetails()
		{
			this.SNR = 0.0;
			this.IsTracking = false;
			this.IsTrackingAtBase = false;
		}
		public SVBandDetails(double snr, bool isTracking, bool isTrackingAtBase)
		{
			this.SNR = snr;
			this.IsTracking = isTracking;
			this.IsTrackingAtBase = isTrackingAtBase;
		}
		public SVBandDetails(SVBandDetails other)
		{
			this.SNR = other.SNR;
			this.IsTracking = other.IsTracking;
			this.IsTrackingAtBase = other.IsTrackingAtBase;
		}
	}
}
