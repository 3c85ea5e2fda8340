/*
 * Groups position rate, elevation mask and per-system enable flags as settable, equatable
 * send-data.
 */
using System;

namespace Brimeto.PacificBay.GNSS.System.GNSS.SendData
{
    using Brimeto.PacificBay.GNSS.System.GNSS.SendData.Types;

    public interface IReceiverSettings 
        : IGNSSSendData
        , IEquatable<IReceiverSettings>
    {
        PositionFrequencyType PositionFrequency { get; set; }
        /// <summary>
        /// A byte, so the mask can only range from 0 to 255.
        /// </summary>
        byte ElevationMask { get; set; }

        bool EnableGLONASS { get; set; }
        bool EnableGalileo { get; set; }
        bool EnableBeiDou { get; set; }
        bool EnableQZSS { get; set; }
    }
}
