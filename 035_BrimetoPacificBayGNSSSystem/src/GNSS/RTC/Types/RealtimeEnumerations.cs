/*
 * Lists OmniSTARDecoderStateType, OmniSTARActivationType, OmniSTARServiceType and
 * OmniSTARStatusType. None of these sets explicit values, so members are numbered from zero in
 * declaration order. Inserting or reordering a member shifts every later value wherever the
 * numbers are stored or sent.
 */
using Brimeto.PacificBay.GNSS.System.Core;

namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types
{
    public enum OmniSTARDecoderStateType
    {
        None,

        InitialisationInProgress,

        Initialised,

        UserAccessConfirmed,

        RTCDataReceived,

        DecoderReset,

        DecoderUnavailable,

        NoRecentRTCDataReceived,

        NeedUpdateFromMasterStation,

        NoOffShoreOperationPermitted,

        InvalidRegionOfOperation,

        InvalidSatelliteLink,
    }

    public enum OmniSTARActivationType
    {
        None,

        Deactivated,

        Date,

        ElapsedTime,
    }

    public enum OmniSTARServiceType
    {
        Off,

        AutoTrack,

        VBS,

        XP,

        HP,

        HPXP,

        G2,

        HPG2,

        RTX,

        G4,

        L1,
    }

    public enum OmniSTARStatusType
    {
        None,

        Off,

        Searching,

        Acquired,

        Tracking,
    }
}
