/*
 * Describes NMEA output for one receiver port as a version plus a list of items; the list is read
 * as a read-only collection and replaced only through SetItems.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace Brimeto.PacificBay.GNSS.System.GNSS.SendData
{
    using Brimeto.PacificBay.GNSS.System.GNSS.Data;

    public enum NMEAOutputVersion
    {
        Legacy,
        V410,
    }

    public interface INMEAOutputSettings
         : IGNSSSendData
    {
        ReceiverPort Port { get; set; }

        NMEAOutputVersion Version { get; set; }

        ReadOnlyCollection<NMEAOutputSettingsItem> Items { get; }
        void SetItems(List<NMEAOutputSettingsItem> items);
    }
}
