using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Device.Framework.Basic;
using Brimeto.PacificBay.Device.Framework.Frame;
using Brimeto.PacificBay.GNSS.Core.Data.Epoch;
using Brimeto.PacificBay.GNSS.System.GNSS.Data;
using Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Epoch;
using Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Status;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types;
using Brimeto.PacificBay.GNSS.System.GNSS.SendData;
using Brimeto.PacificBay.Core;


namespace Brimeto.PacificBay.GNSS.System.GNSS.Device
{
    /// <summary>
    /// Generic implementation of a data factory for a GNSS device
    /// </summary>
    public abstract class GNSSReceiverBase : BasicDeviceBase,
                                             IGNSSReceiver
    {
        #region Constructors


        /// <summary>
        /// Constructor
        /// </summary>
        protected GNSSReceiverBase()
        {
        }

        #endregion


        #region Public Methods


        /// <summary>
        /// Open a device for the given connection
        /// </summary>
        public override void Open(IConnection connection)
        {
            // The connection is checked before Suspend, because Suspend would fail on a null
            // reference.
            if (connection == null)
            {
                throw new ArgumentNullException("The 'connection' parameter is null");
            }

            // Prevent connection from sending data until we have completed handshaking - subclasses are responsible for resuming
            connection.Suspend();

            // The base class is opened only after suspending, so no data can flow before
            // handshaking is queued.
            base.Open(connection);

            // Queue handshaking
            WorkQueue.Enqueue(OnInitialise);
        }

        /// <summary>
        /// Set data from the subclass of the device options
        /// </summary>
        public virtual void Configure(IGNSSSendData configData)
        {
            // Before Open there may be no WorkQueue, and then the configuration is dropped rather
            // than raising an exception.
            WorkQueue?.Enqueue(OnConfigure, configData);
        }

        /// <summary>
        /// Method for sending data
        /// </summary>
        public virtual void Request(IGNSSRequest requestData)
        {
            // As with Configure, the request is ignored when no work queue exists yet.
            WorkQueue?.Enqueue(OnRequest, requestData);
        }

        #endregion


        #region Interface IEpochDataEvents


        /// <summary>
        /// Event raised when a device is initialised
        /// </summary>
        public virtual event ProtectedEventHandler<IReceiverInfo, IReceiverCapabilities> Initialised;

        /// <summary>
        /// Event raised when a device initialise failed
        /// </summary>
        public virtual event ProtectedEventHandler InitialiseFailed;

        /// <summary>
        /// Event raised when receiver hardware status is received
        /// </summary>
        public virtual event ProtectedEventHandler<IHardwareStatus> HardwareStatusReceived;

        /// <summary>
        /// Event raised when epoch week / time is received
        /// </summary>
        public virtual event ProtectedEventHandler<IWeekTime> WeekTimeReceived;

        /// <summary>
        /// Event raised when epoch position solution is received
        /// </summary>
        public virtual event ProtectedEventHandler<IPositionSolution> PositionSolutionReceived;

        /// <summary>
        /// Event raised when epoch GNSS signal tracking state received
        /// </summary>
        public virtual event ProtectedEventHandler<ITrackingState> TrackingStateReceived;

        #endregion


        #region Interface IRealtimeStatusEvents

        /// <summary>
        /// Event raised when an RTC status message is received
        /// </summary>
        public virtual event ProtectedEventHandler<IRTCStatus> RTCStatusReceived;

        /// <summary>
        /// Event raised when an Internet status message is received
        /// </summary>
        public virtual event ProtectedEventHandler<IRTCStatusInternet> InternetStatusReceived;

        /// <summary>
        /// Event raised when an OmniSTAR status message is received
        /// </summary>
        public virtual event ProtectedEventHandler<IRTCStatusOmniSTAR> OmniSTARStatusReceived;

        /// <summary>
        /// Event raised when an SBAS status message is received
        /// </summary>
        public virtual event ProtectedEventHandler<IRTCStatusSBAS> SBASStatusReceived;

        /// <summary>
        /// Event raised when an ITRF status message is received
        /// </summary>
        public virtual event ProtectedEventHandler<IRTCStatusITRFEpoch> ITRFEpochStatusReceived;

        /// <summary>
        /// Event raised when an RTX subscription status message is received
        /// </summary>
        public virtual event ProtectedEventHandler<ReadOnlyDictionary<RTXSubscriptionType, IRTCStatusRTXSubscription>> RTXSubscriptionStatusReceived;

        #endregion


        #region Protected event handlers

        /// <summary>
        /// Raised when configuration data is to be written to the device
        /// </summary>
        protected virtual event ProtectedEventHandler<IGNSSSendData> ConfigureData;

        /// <summary>
        /// Raised when receiver feature data is to be requested from the device
        /// </summary>
        protected virtual event ProtectedEventHandler<IGNSSRequest> RequestData;

        #endregion


        #region Protected Methods


        /// <summary>
        /// Called when an idle timeout occurred when data is supposed to be received
        /// </summary>
        protected override void OnIdleTimeout()
        {
        }

        /// <summary>
        /// Create initialisation procedure
        /// </summary>
        protected virtual void OnInitialise()
        {
            // This resumes the connection that Open suspended, and only if it is still open.
            // Subclasses that override this method must resume it themselves.
            if (Connection.IsOpen)
            {
                Connection.Resume();
            }
        }

        /// <summary>
        /// Forward configration to the subclass
        /// </summary>
        protected virtual void OnConfigure(IGNSSSendData configData)
        {
            // Configuration is raised as a protected event so that subclass handlers run on the
            // work queue that called this method.
            ConfigureData.Publish(configData);
        }

        /// <summary>
        /// Forward request for data to the subclass
        /// </summary>
        protected virtual void OnRequest(IGNSSRequest requestData)
        {
            // Requests reach subclass handlers through this protected event, called from the work
            // queue.
            RequestData.Publish(requestData);
        }

        /// <summary>
        /// Notify subscribers when the hardware status data is received
        /// </summary>
        protected virtual void OnHardwareStatusReceived(IHardwareStatus data)
        {
            // Each On...Received method only forwards its data to subscribers. Subclasses call
            // these after decoding a message.
            HardwareStatusReceived.Publish(data);
        }

        /// <summary>
        /// Notify subscribers when the week/time data is received
        /// </summary>
        protected virtual void OnWeekTimeReceived(IWeekTime data)
        {
            WeekTimeReceived.Publish(data);
        }

        /// <summary>
        /// Notify subscribers when the position/autonomous status is received
        /// </summary>
        protected virtual void OnPositionSolutionReceived(IPositionSolution data)
        {
            PositionSolutionReceived.Publish(data);
        }

        /// <summary>
        /// Notify subscribers when the tracking state data is received
        /// </summary>
        protected virtual void OnTrackingStateReceived(ITrackingState data)
        {
            TrackingStateReceived.Publish(data);
        }

        /// <summary>
        /// Notify subscribers when the RTC status data is received
        /// </summary>
        protected virtual void OnRTCStatusReceived(IRTCStatus data)
        {
            RTCStatusReceived.Publish(data);
        }

        /// <summary>
        /// Notify subscribers when the RTC Internet status data is received
        /// </summary>
        protected virtual void OnInternetStatusReceived(IRTCStatusInternet data)
        {
            InternetStatusReceived.Publish(data);
        }

        /// <summary>
        /// Notify subscribers when the RTC OmniSTAR status data is received
        /// </summary>
        protected virtual void OnOmniSTARStatusReceived(IRTCStatusOmniSTAR data)
        {
            OmniSTARStatusReceived.Publish(data);
        }

        /// <summary>
        /// Notify subscribers when the RTC SBAS status data is received
        /// </summary>
        protected virtual void OnSBASStatusReceived(IRTCStatusSBAS data)
        {
            SBASStatusReceived.Publish(data);
        }

        /// <summary>
        /// Notify subscribers when the RTC ITRF Epoch status data is received
        /// </summary>
        protected virtual void OnITRFEpochStatusReceived(IRTCStatusITRFEpoch data)
        {
            ITRFEpochStatusReceived.Publish(data);
        }

        /// <summary>
        /// Notify subscribers when the RTC RTX Subscription status data is received
        /// </summary>
        protected virtual void OnRTXSubscriptionStatusReceived(ReadOnlyDictionary<RTXSubscriptionType, IRTCStatusRTXSubscription> data)
        {
            // The dictionary is read-only, so subscribers cannot change the receiver's
            // subscription state.
            RTXSubscriptionStatusReceived.Publish(data);
        }

        /// <summary>
        /// Publish the initialised event
        /// </summary>
        protected void PublishInitialised(IReceiverInfo info, IReceiverCapabilities capabilities)
        {
            // Initialised carries both the identity and the capabilities together, so subscribers
            // get a consistent pair in one event.
            Initialised.Publish(info, capabilities);
        }

        /// <summary>
        /// Publish the initialise failed event
        /// </summary>
        protected void PublishInitialiseFailed()
        {
            // Subclasses raise this when handshaking fails, so subscribers can tell it apart from
            // a successful initialisation.
            InitialiseFailed.Publish();
        }

        #endregion
    }
}
