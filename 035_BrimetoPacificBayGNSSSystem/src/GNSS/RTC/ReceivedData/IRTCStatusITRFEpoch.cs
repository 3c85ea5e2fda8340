/*
 * Defines the ITRF epoch status carried by ITRFEpochStatusReceived: frame flag, epoch and tectonic
 * plate as raw long values, plus three velocity components. IRTCSettingsITRFEpoch types the same
 * three fields as FrameFlagType, short and TectonicPlateType, so values read here need a cast
 * before they are compared with those settings.
 */
using System;
using Brimeto.PacificBay.Core;

namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData
{
    public interface IRTCStatusITRFEpoch : IRTCReceivedData
                                         , IPublishable
                                         , ICloneable
                                         , IEquatable<IRTCStatusITRFEpoch>
    {
        #region Properties
        #region FrameFlag
        long FrameFlag { get; set; }
        #endregion

        #region Epoch
        long Epoch { get; set; }
        #endregion

        #region TectonicPlate
        long TectonicPlate { get; set; }
        #endregion

        #region VelocityX
        double VelocityX { get; set; }
        #endregion

        #region VelocityY
        double VelocityY { get; set; }
        #endregion

        #region VelocityZ
        double VelocityZ { get; set; }
        #endregion
        #endregion
    }
}
