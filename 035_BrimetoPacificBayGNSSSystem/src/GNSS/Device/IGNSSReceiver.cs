/*
 * Defines the full receiver contract by combining basic and frame device behaviour with disposal,
 * epoch and receiver-status events, and three realtime-status event sets. On top of these it adds
 * the outcome of initialisation, raised either as Initialised with the receiver's info and
 * capabilities or as InitialiseFailed with no payload. It also adds two outbound calls: Configure,
 * which takes IGNSSSendData, and Request, which takes IGNSSRequest.
 */
using System;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Device.Framework.Basic;
using Brimeto.PacificBay.Device.Framework.Frame;
using Brimeto.PacificBay.GNSS.Corrections;
using Brimeto.PacificBay.GNSS.System.Core;
using Brimeto.PacificBay.GNSS.System.GNSS.Data;
using Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Epoch;
using Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Status;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.SendData;
using Brimeto.PacificBay.GNSS.System.GNSS.SendData;

namespace Brimeto.PacificBay.GNSS.System.GNSS.Device
{
    public interface IGNSSReceiver : IBasicDevice
                                   , IFrameDevice
                                   , IDisposable
                                   , IEpochDataEvents
                                   , IReceiverStatusEvents
                                   , IRealtimeStatusEvents
                                   , IBrimetoRealtimeStatusEvents
    {
        #region Events
        #region (1) Initialised
        event ProtectedEventHandler<IReceiverInfo, IReceiverCapabilities> Initialised;
        #endregion

        #region (2) InitialiseFailed
        event ProtectedEventHandler InitialiseFailed;
        #endregion
        #endregion

        #region Methods
        #region (1) Configure

        #region a) (1) Configure(IGNSSSendData configData)
        /// <summary>
        /// The argument carries a TransactionID and a settable WaitEvent through IGNSSSendData.
        /// </summary>
        void Configure(IGNSSSendData configData);
        #endregion

        #endregion

        #region (2) Request

        #region a) (1) Request(IGNSSRequest requestData)
        void Request(IGNSSRequest requestData);
        #endregion
        #endregion

        #endregion
    }
}
