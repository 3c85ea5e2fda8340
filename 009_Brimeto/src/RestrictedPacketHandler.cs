using System;
using System.Collections.Generic;
using Brimeto.Logging;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.GNSS.System.GNSS.Data;
using Brimeto.PacificBay.GNSS.System.GNSS.SendData;

/// <summary>
/// The packet converter of a session whose client has the restricted API: it also reads the
/// restricted requests (apply NMEA output settings).
/// </summary>
internal class RestrictedPacketHandler : GnssPacketConverter
{
    /// <summary>
    /// Reads an apply NMEA output settings request: the wire port, the NMEA version, the item count
    /// and then each item's wire type and interval, one byte each. Items whose type the receiver
    /// side does not know are left out.
    /// </summary>
    public virtual NmeaOutputSettingsMessage ParseApplyNmeaOutputSettingsRequest(byte[] dataBytes)
    {
        CheckArgument(dataBytes);

        try
        {
            int offset = 0;
            ReceiverPort port = ToReceiverPort(ByteAccessor.GetByte(dataBytes, ref offset));
            NMEAOutputVersion version = (NMEAOutputVersion)ByteAccessor.GetByte(dataBytes, ref offset);
            int count = ByteAccessor.GetByte(dataBytes, ref offset);

            List<NMEAOutputSettingsItem> items = new List<NMEAOutputSettingsItem>();
            for (int i = 0; i < count; i++)
            {
                byte wireType = ByteAccessor.GetByte(dataBytes, ref offset);
                byte interval = ByteAccessor.GetByte(dataBytes, ref offset);
                NMEAOutputSettingsItem.NMEAOutputType type;
                if (WireNmeaTypes.TryGetValue(wireType, out type))
                {
                    items.Add(new NMEAOutputSettingsItem(type, interval));
                }
            }

            return new NmeaOutputSettingsMessage(new NMEAOutputSettings(port, version, items));
        }
        catch (Exception ex)
        {
            Log.Instance(typeof(RestrictedPacketHandler)).Error(ex.Message, ex);

            throw;
        }
    }

    /// <summary>
    /// The NMEA sentence types by their wire codes.
    /// </summary>
    private static readonly Dictionary<byte, NMEAOutputSettingsItem.NMEAOutputType> WireNmeaTypes = new Dictionary<byte, NMEAOutputSettingsItem.NMEAOutputType>
    {
        { 1, NMEAOutputSettingsItem.NMEAOutputType.GSA },
        { 2, NMEAOutputSettingsItem.NMEAOutputType.GSV },
        { 3, NMEAOutputSettingsItem.NMEAOutputType.GGA },
        { 4, NMEAOutputSettingsItem.NMEAOutputType.VTG },
        { 5, NMEAOutputSettingsItem.NMEAOutputType.RMC },
        { 6, NMEAOutputSettingsItem.NMEAOutputType.ZDA },
        { 7, NMEAOutputSettingsItem.NMEAOutputType.GST },
        { 10, NMEAOutputSettingsItem.NMEAOutputType.GLL },
        { 11, NMEAOutputSettingsItem.NMEAOutputType.GBS },
    };

    /// <summary>
    /// Maps a wire port code to its port: 1-4 serial, 20 USB, 30-39 network socket, 40-43
    /// Bluetooth, 50-52 iAP2 (NMEA, GNSS, corrections); any other code is no port.
    /// </summary>
    private static ReceiverPort ToReceiverPort(byte wirePort)
    {
        if (wirePort >= 1 && wirePort <= 4)
        {
            return new SerialReceiverPort(wirePort - 1);
        }
        if (wirePort == 20)
        {
            return new USBReceiverPort(0);
        }
        if (wirePort >= 30 && wirePort <= 39)
        {
            return new NetworkSocketReceiverPort(wirePort - 30);
        }
        if (wirePort >= 40 && wirePort <= 43)
        {
            return new BluetoothReceiverPort(wirePort - 40);
        }
        switch (wirePort)
        {
            case 50:
                return new IAP2ReceiverPort(1);
            case 51:
                return new IAP2ReceiverPort(0);
            case 52:
                return new IAP2ReceiverPort(2);
        }
        return null;
    }
}
