/*
 * Groups the per-service correction settings into one outbound package: general, internet,
 * IRTCSettingsOmniSTAR, SBAS, RTK radio and ITRF epoch. Through IGNSSSendData it already carries a
 * transaction number and a wait handle, so it fits IGNSSReceiver.Configure. Each sub-settings
 * interface offers a typed Clone, while this one returns object through ICloneable.
 */
using System;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings;

namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.SendData
{
    public interface IRealtimeSettings : IGNSSSendData
                                       , ITransactionable
                                       , IPublishable
                                       , IEquatable< IRealtimeSettings >
                                       , ICloneable
    {
        #region Properties
        #region RealtimeSettings
        IRTCSettings RTCSettings { get; set; }
        #endregion

        #region InternetSettings
        IRTCSettingsInternet InternetSettings { get; set; }
        #endregion

        #region OmniSTARSettings
        IRTCSettingsOmniSTAR OmniSTARSettings { get; set; }
        #endregion

        #region SBASSettings
        IRTCSettingsSBAS SBASSettings { get; set; }
        #endregion

        #region RTKRadioSettings
        IRTCSettingsRTKRadio RTKRadioSettings { get; set; }
        #endregion

        #region ITRFEpochSettings
        IRTCSettingsITRFEpoch ITRFEpochSettings { get; set; }
        #endregion
        #endregion
    }
}
