using System.Collections.Generic;
using System.Collections.ObjectModel;
using Brimeto.PacificBay.GNSS.System.GNSS.Data;

namespace Brimeto.PacificBay.GNSS.System.GNSS.SendData
{
    /// <summary>
    /// The NMEA sentences a receiver port outputs, in the given NMEA version.
    /// </summary>
    public class NMEAOutputSettings : GNSSSendDataBase, INMEAOutputSettings
    {
        public ReceiverPort Port { get; set; }

        public NMEAOutputVersion Version { get; set; }

        /// <summary>
        /// Null when no items were given.
        /// </summary>
        public ReadOnlyCollection<NMEAOutputSettingsItem> Items { get; private set; }

        public NMEAOutputSettings(ReceiverPort port, NMEAOutputVersion version, List<NMEAOutputSettingsItem> items)
        {
            Port = port;
            Version = version;
            SetItems(items);
        }

        public void SetItems(List<NMEAOutputSettingsItem> items)
        {
            Items = (items == null) ? null : new ReadOnlyCollection<NMEAOutputSettingsItem>(new List<NMEAOutputSettingsItem>(items));
        }
    }
}
