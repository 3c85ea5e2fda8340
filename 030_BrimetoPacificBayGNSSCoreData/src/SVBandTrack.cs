/*
 * Mutable pairing of a signal band with a tracking type; the copy constructor needs a non-null
 * source.
 */
using Brimeto.PacificBay.Core;

namespace Brimeto.PacificBay.GNSS.Core.Data
{
	public class SVBandTrack
	{
		public SVBandType Band
		{
			get;
			set;
		}
		public SVTrackType Track
		{
			get;
			set;
		}
		public SVBandTrack(SVBandType band, SVTrackType track)
		{
			this.Band = band;
			this.Track = track;
		}
		public SVBandTrack(SVBandTrack bandTrack)
		{
			this.Band = bandTrack.Band;
			this.Track = bandTrack.Track;
		}
	}
}
