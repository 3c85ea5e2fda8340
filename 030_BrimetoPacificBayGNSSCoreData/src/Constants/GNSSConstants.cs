using System.Collections.Generic;

namespace Brimeto.PacificBay.GNSS.Core.Constants
{
	/// <summary>
	/// Fixed GNSS values the app offers and looks up.
	/// </summary>
	public static class GNSSConstants
	{
		public static class OmniSTAR
		{
			/// <summary>
			/// A correction satellite with the frequency and data rate it broadcasts on; zero
			/// frequency and data rate leave them to the receiver, which tunes a named satellite
			/// itself.
			/// </summary>
			public class SVFrequencyEntry
			{
				public OmniSTARSatelliteType Satellite { get; set; }

				public uint FrequencyHz { get; set; }

				public ushort DataRate { get; set; }
			}

			/// <summary>
			/// The RTX correction satellites, Auto Select first. The frequency and data rate of
			/// each satellite are not held here (zero): the receiver tunes a named satellite by its
			/// id, and a custom satellite takes the user's values.
			/// </summary>
			public static readonly IList<SVFrequencyEntry> RTXFrequencies = new List<SVFrequencyEntry>
			{
				new SVFrequencyEntry { Satellite = OmniSTARSatelliteType.AutoSelect },
				new SVFrequencyEntry { Satellite = OmniSTARSatelliteType.Custom },
				new SVFrequencyEntry { Satellite = OmniSTARSatelliteType.RTXNA },
				new SVFrequencyEntry { Satellite = OmniSTARSatelliteType.RTXSA },
				new SVFrequencyEntry { Satellite = OmniSTARSatelliteType.RTXEA },
				new SVFrequencyEntry { Satellite = OmniSTARSatelliteType.RTXAP },
				new SVFrequencyEntry { Satellite = OmniSTARSatelliteType.RTXIO },
			}.AsReadOnly();
		}
	}
}
