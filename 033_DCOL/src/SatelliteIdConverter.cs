using System.Collections.Generic;
using Brimeto.PacificBay.GNSS.Core.Data;

/// <summary>
/// Lookups from the receiver's own codes: satellite system codes to <see cref="GNSSType"/>, the
/// zero based port ids, the port catalog of a device and the antenna type of an antenna name.
/// </summary>
internal static class SatelliteIdConverter
{
    /// <summary>
    /// Satellite system codes of the satellite records; they follow the order of
    /// <see cref="GNSSType"/>, starting at 0 for GPS.
    /// </summary>
    public enum SystemCodeA : byte
    {
        GPS = 0,
        SBAS = 1,
        GLONASS = 2,
        Galileo = 3,
        QZSS = 4,
        BeiDou = 5,
    }

    /// <summary>
    /// Satellite system codes of the signal entries of a position report.
    /// </summary>
    public enum SystemCodeB : byte
    {
        GPS = 0,
        GLONASS = 1,
        SBAS = 2,
        Galileo = 3,
        BeiDou = 4,
        QZSS = 5,
    }

    /// <summary>
    /// Zero based ids of the receiver's ports, as the receiver numbers them.
    /// </summary>
    public enum ZeroBasedReceiverPortID : byte
    {
        Serial1 = 0,
        Serial2 = 1,
        Serial3 = 2,
        USB = 15,
        BluetoothGNSS = 16,
        BluetoothSPP1 = 17,
        BluetoothSPP2 = 18,
        BluetoothSPP3 = 19,
        NetworkSocket1 = 20,
        NetworkSocket2 = 21,
        NetworkSocket3 = 22,
        NetworkSocket4 = 23,
        NetworkSocket5 = 24,
        NetworkSocket6 = 25,
        NetworkSocket7 = 26,
        NetworkSocket8 = 27,
        NetworkSocket9 = 28,
        NetworkSocket10 = 29,
    }

    /// <summary>
    /// Port catalogs by device ID. The catalog under the fallback key serves every device that has
    /// none of its own.
    /// </summary>
    public static readonly Dictionary<string, IPortCatalog> PortCatalogs = new Dictionary<string, IPortCatalog>()
    {
        { ResourceText.GetString(21311), new StandardPortDiscovery() },
    };

    /// <summary>
    /// Antenna type ids by the antenna name a receiver reports.
    /// </summary>
    public static readonly Dictionary<string, int> AntennaTypes = new Dictionary<string, int>();

    /// <summary>
    /// Codes with no system give <see cref="GNSSType.Invalid"/>.
    /// </summary>
    public static GNSSType FromSystemCodeA(SystemCodeA code)
    {
        switch (code)
        {
            case SystemCodeA.GPS: return GNSSType.GPS;
            case SystemCodeA.SBAS: return GNSSType.SBAS;
            case SystemCodeA.GLONASS: return GNSSType.GLONASS;
            case SystemCodeA.Galileo: return GNSSType.Galileo;
            case SystemCodeA.QZSS: return GNSSType.QZSS;
            case SystemCodeA.BeiDou: return GNSSType.BeiDou;
            default: return GNSSType.Invalid;
        }
    }

    /// <summary>
    /// Codes with no system give <see cref="GNSSType.Invalid"/>.
    /// </summary>
    public static GNSSType FromSystemCodeB(SystemCodeB code)
    {
        switch (code)
        {
            case SystemCodeB.GPS: return GNSSType.GPS;
            case SystemCodeB.GLONASS: return GNSSType.GLONASS;
            case SystemCodeB.SBAS: return GNSSType.SBAS;
            case SystemCodeB.Galileo: return GNSSType.Galileo;
            case SystemCodeB.BeiDou: return GNSSType.BeiDou;
            case SystemCodeB.QZSS: return GNSSType.QZSS;
            default: return GNSSType.Invalid;
        }
    }
}
