/*
 * Defines the status carried by SBASStatusReceived as a read-only collection of satellite details.
 * The property has no setter, so consumers cannot replace the collection or add to it through this
 * interface.
 */
using System;
using System.Collections.ObjectModel;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.GNSS.Core.Data;

namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData
{
    public interface IRTCStatusSBAS : IRTCReceivedData
                                    , IPublishable
                                    , ICloneable
                                    , IEquatable<IRTCStatusSBAS>
    {
        /// <summary>
        /// The satellites currently available to the SBAS module.
        /// </summary>
        ReadOnlyCollection<SatelliteDetails> Satellites { get; }
    }
}
