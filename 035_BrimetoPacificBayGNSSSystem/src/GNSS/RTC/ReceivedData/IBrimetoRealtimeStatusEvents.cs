/*
 * RTXSubscriptionStatusReceived delivers a read-only dictionary keyed by RTXSubscriptionType, so
 * each subscription type appears at most once in a single update.
 */
using System.Collections.ObjectModel;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types;

namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData
{
    /// <summary>
    /// Status events for Brimeto-specific correction services.
    /// </summary>
    public interface IBrimetoRealtimeStatusEvents
    {
        event ProtectedEventHandler< IRTCStatusOmniSTAR > OmniSTARStatusReceived;

        event ProtectedEventHandler< IRTCStatusITRFEpoch > ITRFEpochStatusReceived;

        event ProtectedEventHandler< ReadOnlyDictionary< RTXSubscriptionType, IRTCStatusRTXSubscription > >
         RTXSubscriptionStatusReceived;

    }
}
