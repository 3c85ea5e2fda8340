using System;
using System.Collections.ObjectModel;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.GNSS.Core.Data.Epoch;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.SendData;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types;
using Brimeto.PacificBay.GNSS.System.GNSS.SendData;

namespace Brimeto.PacificBay.GNSS.Engine
{
    /// <summary>
    /// Base class for instances of <see cref="IGNSSEngineCore"/>. A <see cref="IGNSSEngineCore"/> object represents a connection to a
    /// receiver, and allows for receiving current receiver data and sending receiver configuration.
    /// </summary>
    public abstract class GNSSEngineCoreBase : IGNSSEngineCore, Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Status.IReceiverStatusEvents, Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Epoch.IEpochDataEvents, IRealtimeStatusEvents, IBrimetoRealtimeStatusEvents
    {
        #region Events

        /// <summary>
        /// Event notification of a receiver connection. A receiver connection is considered successful when the receiver has sent both its
        /// <see cref="Brimeto.PacificBay.GNSS.System.GNSS.Data.IReceiverInfo"/> and its <see cref="Brimeto.PacificBay.GNSS.System.GNSS.Data.IReceiverCapabilities"/> information.
        /// </summary>
        public virtual event ProtectedEventHandler<Brimeto.PacificBay.GNSS.System.GNSS.Data.IReceiverInfo, Brimeto.PacificBay.GNSS.System.GNSS.Data.IReceiverCapabilities> Connected;
        /// <summary>
        /// Event notification of receiver disconnection.
        /// </summary>
        public virtual event ProtectedEventHandler<DisconnectedReason> Disconnected;

        /// <summary>
        /// Event notification of an update to the <see cref="Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Status.IHardwareStatus"/>
        /// </summary>
        public virtual event ProtectedEventHandler<Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Status.IHardwareStatus> HardwareStatusReceived;
        /// <summary>
        /// Event notification of an update to the <see cref="IWeekTime"/>.
        /// </summary>
        public virtual event ProtectedEventHandler<IWeekTime> WeekTimeReceived;
        /// <summary>
        /// Event notification of an update to the <see cref="ITrackingState"/>.
        /// </summary>
        public virtual event ProtectedEventHandler<ITrackingState> TrackingStateReceived;
        /// <summary>
        /// Event notification of an update to the <see cref="IPositionSolution"/>.
        /// </summary>
        public virtual event ProtectedEventHandler<IPositionSolution> PositionSolutionReceived;

        /// <summary>
        /// Event notification of an update to the <see cref="IRTCStatus"/>.
        /// </summary>
        public virtual event ProtectedEventHandler<IRTCStatus> RTCStatusReceived;
        /// <summary>
        /// Event notification of an update to the <see cref="IRTCStatusInternet"/>.
        /// </summary>
        public virtual event ProtectedEventHandler<IRTCStatusInternet> InternetStatusReceived;
        /// <summary>
        /// Event notification of an update to the <see cref="IRTCStatusOmniSTAR"/>.
        /// </summary>
        public virtual event ProtectedEventHandler<IRTCStatusOmniSTAR> OmniSTARStatusReceived;
        /// <summary>
        /// Event notification of an update to the <see cref="IRTCStatusSBAS"/>.
        /// </summary>
        public virtual event ProtectedEventHandler<IRTCStatusSBAS> SBASStatusReceived;
        /// <summary>
        /// Event notification of an update to the <see cref="IRTCStatusITRFEpoch"/>.
        /// </summary>
        public virtual event ProtectedEventHandler<IRTCStatusITRFEpoch> ITRFEpochStatusReceived;
        /// <summary>
        /// Event of an update to the <see cref="RTXSubscriptionStatus"/>
        /// </summary>
        public virtual event ProtectedEventHandler<ReadOnlyDictionary<RTXSubscriptionType, IRTCStatusRTXSubscription>> RTXSubscriptionStatusReceived;

        #endregion Events

        #region Attributes

        /// <summary>
        /// Provides access to <see cref="IReceiverConfiguration"/> stored information in the connected receiver.
        /// </summary>
        protected IReceiverConfiguration _receiverConfiguration = null; // Will store last received ReceiverConfiguration information from receiver

        #endregion Attributes

        #region Properties

        #region Send

        /// <summary>
        /// Sending configuration <see cref="IReceiverConfiguration"/> to the receiver is not supported from a <see cref="IGNSSEngineCore"/>.
        /// </summary>
        /// <exception cref="NotImplementedException">Thrown when property setter has been called</exception>
        public virtual IReceiverConfiguration ReceiverConfiguration { get { return _receiverConfiguration; } set { throw new NotImplementedException("Only for subclasses which implement IGNSSEngine"); } }

        /// <summary>
        /// Sending configuration <see cref="IReceiverSettings"/> to the receiver is not supported from a <see cref="IGNSSEngineCore"/>.
        /// </summary>
        /// <exception cref="NotImplementedException">Thrown when property setter has been called</exception>
        public virtual IReceiverSettings ReceiverSettings {
            // Null until a configuration has been received, and again after ResetConfiguration.
            get { return _receiverConfiguration == null ? (IReceiverSettings)null : _receiverConfiguration.ReceiverSettings; }
            set { throw new NotImplementedException("Only for subclasses which implement IGNSSEngine"); }
        }

        /// <summary>
        /// Sending receiver realtime settings <see cref="IRealtimeSettings"/> to the receiver is not supported from a <see cref="IGNSSEngineCore"/>.
        /// </summary>
        /// <exception cref="NotImplementedException">Thrown when property setter has been called</exception>
        public virtual IRealtimeSettings RealtimeSettings
        {
            // Null until a configuration has been received, and again after ResetConfiguration.
            get { return _receiverConfiguration == null ? (IRealtimeSettings)null : _receiverConfiguration.RealtimeSettings; }
            set { throw new NotImplementedException("Only for subclasses which implement IGNSSEngine"); }
        }

        #endregion Send

        #region Receive

        /// <summary>
        /// Indicates whether the receiver config <see cref="Brimeto.PacificBay.GNSS.System.GNSS.Data.IReceiverInfo">info</see>,
        /// <see cref="Brimeto.PacificBay.GNSS.System.GNSS.Data.IReceiverCapabilities">capabilities</see>, and the receiver's
        /// <see cref="Brimeto.PacificBay.GNSS.System.GNSS.SendData.IReceiverSettings">send configuration</see> have been
        /// <b>successfully</b> processed, i.e. available. For <see cref="IGNSSEngineCore"/> objects this means the respective
        /// properties in this instance have been updated.
        /// </summary>
        /// <value><c>true</c> when a new instance of <see cref="IGNSSEngineCore"/> has been constructed properly</value>
        public virtual bool IsConnected
        {
            // Set to true in OnConnected and to false in OnDisconnected and ResetStatus.
            get;
            protected set;
        }

        /// <summary>
        /// Provides access to <see cref="Brimeto.PacificBay.GNSS.System.GNSS.Data.IReceiverInfo">info</see> data.
        /// </summary>
        public virtual Brimeto.PacificBay.GNSS.System.GNSS.Data.IReceiverInfo ReceiverInfo
        {
            get;
            protected set;
        }

        /// <summary>
        /// Provides access to <see cref="Brimeto.PacificBay.GNSS.System.GNSS.Data.IReceiverCapabilities">capabilities</see> information.
        /// </summary>
        public virtual Brimeto.PacificBay.GNSS.System.GNSS.Data.IReceiverCapabilities ReceiverCapabilities
        {
            get;
            protected set;
        }
        
        /// <summary>
        /// Provides access to <see cref="Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Status.IHardwareStatus">status</see> information.
        /// </summary>
        public virtual Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Status.IHardwareStatus HardwareStatus
        {
            get;
            protected set;
        }

        /// <summary>
        /// Provides access to <see cref="IWeekTime"/> information.
        /// </summary>
        public virtual IWeekTime WeekTime
        {
            get;
            protected set;
        }

        /// <summary>
        /// Provides access to <see cref="ITrackingState"/> information.
        /// </summary>
        public virtual ITrackingState TrackingState
        {
            get;
            protected set;
        }

        /// <summary>
        /// Provides access to <see cref="IPositionSolution"/> information.
        /// </summary>
        public virtual IPositionSolution PositionSolution
        {
            get;
            protected set;
        }
        #endregion Receive

        #region Realtime
        /// <summary>
        /// Provides access to <see cref="IRTCStatus"/> information.
        /// </summary>
        public virtual IRTCStatus RTCStatus
        {
            get;
            protected set;
        }
        /// <summary>
        /// Provides access to the <see cref="IRTCStatusInternet"/> information.
        /// </summary>
        public virtual IRTCStatusInternet InternetStatus
        {
            get;
            protected set;
        }
        /// <summary>
        /// Provides access to the <see cref="IRTCStatusOmniSTAR"/> information.
        /// </summary>
        public virtual IRTCStatusOmniSTAR OmniSTARStatus
        {
            get;
            protected set;
        }
        /// <summary>
        /// Provides access to the <see cref="IRTCStatusSBAS"/> information.
        /// </summary>
        public virtual IRTCStatusSBAS SBASStatus
        {
            get;
            protected set;
        }
        /// <summary>
        /// Provides access to the <see cref="IRTCStatusITRFEpoch"/> information.
        /// </summary>
        public virtual IRTCStatusITRFEpoch ITRFEpochStatus { get; protected set; }
        /// <summary>
        /// Provides access to the <see cref="IRTCStatusRTXSubscription"/> information.
        /// </summary>
        public virtual ReadOnlyDictionary<RTXSubscriptionType, IRTCStatusRTXSubscription> RTXSubscriptionStatus { get; protected set; }
        #endregion Realtime

        #endregion Properties

        #region Methods

        /// <summary>
        /// Resets the <see cref="IReceiverConfiguration"/> send configuration. This method wipes out the state transfer data.
        /// </summary>
        protected virtual void ResetConfiguration()
        {
            // Only the stored configuration is cleared; status properties and IsConnected are
            // kept. Call ResetStatus to clear those.
            _receiverConfiguration = null;
        }

        /// <summary>
        /// Resets the <see cref="IGNSSEngineCore"/> instance. This method wipes out all properties and state transfer data.
        /// </summary>
        protected virtual void ResetStatus()
        {
            // Every cached receiver value is cleared, but no event is raised, so subscribers are
            // not told the values went to null.
            IsConnected = false;
            ReceiverInfo = null;
            ReceiverCapabilities = null;
            HardwareStatus = null;
            WeekTime = null;
            TrackingState = null;            
            PositionSolution = null;
            RTCStatus = null;
            InternetStatus = null;
            OmniSTARStatus = null;
            SBASStatus = null;
            ITRFEpochStatus = null;
            RTXSubscriptionStatus = null;
        }

        #region Publishing

        /// <summary>
        /// Publishes receiver connection notification to event subscribers by invoking the <see cref="Connected"/> event.
        /// </summary>
        /// <param name="info">The connected receiver's info</param>
        /// <param name="capabilities">The connected receiver's capabilities</param>
        protected virtual void PublishConnected(Brimeto.PacificBay.GNSS.System.GNSS.Data.IReceiverInfo info, Brimeto.PacificBay.GNSS.System.GNSS.Data.IReceiverCapabilities capabilities)
        {
            // Both values are needed for the Connected notification; if either is null, no event
            // is raised, even though OnConnected has already marked the core as connected.
            if (info == null || capabilities == null) return;
            Connected.Publish(info, capabilities);

        }
        /// <summary>
        /// Publishes notification of disconnect from the receiver.
        /// </summary>
        /// <param name="reason">The <see cref="DisconnectedReason"/> behind the receiver disconnect.</param>
        protected virtual void PublishDisconnected(DisconnectedReason reason)
        {
            // Published even when the core was already disconnected; there is no guard against
            // repeated notifications.
            Disconnected.Publish(reason);
        }
        /// <summary>
        /// Publishes <see cref="Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Status.IHardwareStatus"/> information notification to event subscribers by invoking the <see cref="HardwareStatusReceived"/> event.
        /// </summary>
        protected virtual void PublishHardwareStatusReceived(Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Status.IHardwareStatus hardwareStatus)
        {
            // A null status is neither stored nor published, so the last non-null status stays in
            // HardwareStatus.
            if (hardwareStatus == null) return;
            // Stored again here because this method may be called directly and not only from
            // OnHardwareStatusReceived. The other Publish methods do not store their values.
            HardwareStatus = hardwareStatus;
            HardwareStatusReceived.Publish(hardwareStatus);
        }
        /// <summary>
        /// Publishes <see cref="IWeekTime"/> information notification to event subscribers by invoking the <see cref="WeekTimeReceived"/> event.
        /// </summary>
        protected virtual void PublishWeekTimeReceived(IWeekTime weekTime)
        {
            if (weekTime == null) return;
            // Unlike the hardware status, the week time is not stored here; it is only stored
            // through OnWeekTimeReceived.
            WeekTimeReceived.Publish(weekTime);
        }

        /// <summary>
        /// Publishes <see cref="ITrackingState"/> information notification to event subscribers by invoking the <see cref="TrackingStateReceived"/> event.
        /// </summary>
        protected virtual void PublishTrackingStateReceived(ITrackingState trackingState)
        {          
            if (trackingState == null) return;
            TrackingStateReceived.Publish(trackingState);
        }

        /// <summary>
        /// Publishes <see cref="IPositionSolution"/> information notification to event subscribers by invoking the <see cref="PositionSolutionReceived"/> event.
        /// </summary>
        protected virtual void PublishPositionSolutionReceived(IPositionSolution posvel)
        {
            if (posvel == null) return;
            PositionSolutionReceived.Publish(posvel);
        }
        /// <summary>
        /// Publishes <see cref="IRTCStatus"/> information notification to event subscribers by invoking the <see cref="RTCStatusReceived"/> event.
        /// </summary>
        protected virtual void PublishRTCStatusReceived(IRTCStatus rtcStatus)
        {
            if (rtcStatus == null) { return; }
            RTCStatusReceived.Publish(rtcStatus);
        }
        /// <summary>
        /// Publishes <see cref="IRTCStatusInternet"/> information notification to event subscribers by invoking the <see cref="InternetStatusReceived"/> event.
        /// </summary>
        protected virtual void PublishInternetStatusReceived(IRTCStatusInternet internetStatus)
        {
            if (internetStatus == null) { return; }
            InternetStatusReceived.Publish(internetStatus);
        }
        /// <summary>
        /// Publishes <see cref="IRTCStatusOmniSTAR"/> information notification to event subscribers by invoking the <see cref="OmniSTARStatusReceived"/> event.
        /// </summary>
        protected virtual void PublishOmniSTARStatusReceived(IRTCStatusOmniSTAR omniSTARStatus)
        {
            if (omniSTARStatus == null) { return; }
            OmniSTARStatusReceived.Publish(omniSTARStatus);
        }
        /// <summary>
        /// Publishes <see cref="IRTCStatusSBAS"/> information notification to event subscribers by invoking the <see cref="SBASStatusReceived"/> event.
        /// </summary>
        protected virtual void PublishSBASStatusReceived(IRTCStatusSBAS sbasStatus)
        {
            if (sbasStatus == null) { return; }
            SBASStatusReceived.Publish(sbasStatus);
        }

        /// <summary>
        /// Publishes <see cref="IRTCStatusITRFEpoch"/> information notification to event subscribers by invoking the <see cref="ITRFEpochStatusReceived"/> event.
        /// </summary>
        protected virtual void PublishITRFEpochStatusReceived(IRTCStatusITRFEpoch epochStatus)
        {
            if (epochStatus == null) { return; }
            ITRFEpochStatusReceived.Publish(epochStatus);
        }

        /// <summary>
        /// publishes <see cref="IRTCStatusRTXSubscription"/> information notification to event subscribers by invoking the <see cref="RTXSubscriptionStatusReceived"/> event.
        /// </summary>
        protected virtual void PublishRTXSubscriptionStatusReceived(ReadOnlyDictionary<RTXSubscriptionType, IRTCStatusRTXSubscription> rtxSubscriptionStatus)
        {
            if (rtxSubscriptionStatus == null) { return; }
            RTXSubscriptionStatusReceived.Publish(rtxSubscriptionStatus);
        }
        #endregion Publishing

        #region Property Receivers

        /// <summary>
        /// Event that is raised when a receiver connect has occurred.
        /// </summary>
        /// <param name="info">The connected receiver's <see cref="Brimeto.PacificBay.GNSS.System.GNSS.Data.IReceiverInfo"/></param>
        /// <param name="capabilities">The connected receiver's <see cref="Brimeto.PacificBay.GNSS.System.GNSS.Data.IReceiverCapabilities"/></param>
        protected virtual void OnConnected(Brimeto.PacificBay.GNSS.System.GNSS.Data.IReceiverInfo info, Brimeto.PacificBay.GNSS.System.GNSS.Data.IReceiverCapabilities capabilities)
        {
            // The properties are assigned before the event fires, so handlers for Connected
            // already see the new info, capabilities and IsConnected.
            ReceiverInfo = info;
            ReceiverCapabilities = capabilities;
            // IsConnected becomes true even if info or capabilities is null; in that case
            // PublishConnected raises no event.
            IsConnected = true;
            // Release RTXSubscription if the device is not RTX capable.
            if (ReceiverCapabilities != null && !ReceiverCapabilities.RTXCapable)
            {
                // Clears a subscription status left from an earlier RTX-capable receiver. No event
                // is raised for the change, so subscribers keep the last value they were given.
                RTXSubscriptionStatus = null;
            }
            PublishConnected(info, capabilities); // Notify event of state transferred.
        }
        /// <summary>
        /// Event that is raised when a receiver disconnect has occurred.
        /// </summary>
        /// <param name="reason">The <see cref="DisconnectedReason"/></param>
        protected virtual void OnDisconnected(DisconnectedReason reason)
        {
            // The cached status values are kept after a disconnect; ResetStatus clears them.
            IsConnected = false;
            PublishDisconnected(reason);
        }

        /// <summary>
        /// Event that is raised when the <see cref="Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Status.IHardwareStatus"/> has been received from the connected receiver.
        /// </summary>
        /// <param name="hardwareStatus">The connected receiver's <see cref="Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Status.IHardwareStatus"/></param>
        protected virtual void OnHardwareStatusReceived(Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Status.IHardwareStatus hardwareStatus)
        {
            // object.Equals treats two nulls as equal and otherwise uses the status type's Equals.
            // This means repeated equal statuses raise no event, and a null after a non-null value
            // is stored but not published.
            if (object.Equals(hardwareStatus, HardwareStatus)) return;
            HardwareStatus = hardwareStatus;
            PublishHardwareStatusReceived(hardwareStatus);
        }

        /// <summary>
        /// Event that is raised when a <see cref="IWeekTime"/> response has been received from the connected receiver.
        /// </summary>
        /// <param name="weekTime">The connected receiver's <see cref="IWeekTime"/></param>
        protected virtual void OnWeekTimeReceived(IWeekTime weekTime)
        {
            // There is no duplicate check, so an event is raised for every received value. A null
            // is stored but not published.
            WeekTime = weekTime;
            PublishWeekTimeReceived(weekTime);
        }

        /// <summary>
        /// Event that is raised when a <see cref="ITrackingState"/> response has been received from the connected receiver.
        /// </summary>
        /// <param name="trackingState">The connected receiver's <see cref="ITrackingState"/></param>
        protected virtual void OnTrackingStateReceived(ITrackingState trackingState)
        {
            // There is no duplicate check, so an event is raised for every received value. A null
            // is stored but not published.
            TrackingState = trackingState;
            PublishTrackingStateReceived(trackingState);
        }

        /// <summary>
        /// Event that is raised when a <see cref="IPositionSolution"/> response has been received from the connected receiver.
        /// </summary>
        /// <param name="positionSolution">The connected receiver's <see cref="IPositionSolution"/></param>
        protected virtual void OnPositionSolutionReceived(IPositionSolution positionSolution)
        {
            // There is no duplicate check, so an event is raised for every received value. A null
            // is stored but not published.
            PositionSolution = positionSolution;
            PublishPositionSolutionReceived(positionSolution);
        }
        /// <summary>
        /// Event that is raised when a <see cref="IRTCStatus"/> response has been received from the connected receiver.
        /// </summary>
        protected virtual void OnRTCStatusReceived(IRTCStatus rtcStatus)
        {
            // Equal repeated statuses are dropped. A change to null clears the property without
            // raising an event.
            if (object.Equals(rtcStatus, RTCStatus)) return;
            RTCStatus = rtcStatus;
            PublishRTCStatusReceived(rtcStatus);
        }
        /// <summary>
        /// Event that is raised when a <see cref="IRTCStatusInternet"/> response has been received from the connected receiver.
        /// </summary>
        protected virtual void OnInternetStatusReceived(IRTCStatusInternet internetStatus)
        {
            // Equal repeated statuses are dropped. A change to null clears the property without
            // raising an event.
            if (object.Equals(internetStatus, InternetStatus)) return;
            InternetStatus = internetStatus;
            PublishInternetStatusReceived(internetStatus);
        }
        /// <summary>
        /// Event that is raised when a <see cref="IRTCStatusOmniSTAR"/> response has been received from the connected receiver.
        /// </summary>
        protected virtual void OnOmniSTARStatusReceived(IRTCStatusOmniSTAR omnistarStatus)
        {
            // Equal repeated statuses are dropped. A change to null clears the property without
            // raising an event.
            if (object.Equals(omnistarStatus, OmniSTARStatus)) return;
            OmniSTARStatus = omnistarStatus;
            PublishOmniSTARStatusReceived(omnistarStatus);
        }
        /// <summary>
        /// Event that is raised when a <see cref="IRTCStatusSBAS"/> response has been received from the connected receiver.
        /// </summary>
        protected virtual void OnSBASStatusReceived(IRTCStatusSBAS sbasStatus)
        {
            // Equal repeated statuses are dropped. A change to null clears the property without
            // raising an event.
            if (object.Equals(sbasStatus, SBASStatus)) return;
            SBASStatus = sbasStatus;
            PublishSBASStatusReceived(sbasStatus);
        }

        /// <summary>
        /// Event that is raised when a <see cref="IRTCStatusITRFEpoch"/> response has been received from the connected receiver.
        /// </summary>
        protected virtual void OnITRFEpochStatusReceived(IRTCStatusITRFEpoch itrfEpochStatus)
        {
            // Equal repeated statuses are dropped. A change to null clears the property without
            // raising an event.
            if (object.Equals(itrfEpochStatus, ITRFEpochStatus)) return;
            ITRFEpochStatus = itrfEpochStatus;
            PublishITRFEpochStatusReceived(itrfEpochStatus);
        }

        /// <summary>
        /// Event that is raised when a <see cref="IRTCStatusRTXSubscription"/> response has been received from the connected receiver.
        /// </summary>
        protected virtual void OnRTXSubscriptionStatusReceived(ReadOnlyDictionary<RTXSubscriptionType, IRTCStatusRTXSubscription> rtxSubscriptionStatus)
        {
            // ReadOnlyDictionary does not override Equals, so this compares references. Only the
            // same dictionary instance counts as a duplicate; a new dictionary with the same
            // entries is stored and published again.
            if(object.Equals(rtxSubscriptionStatus, RTXSubscriptionStatus)) { return; }

            RTXSubscriptionStatus = rtxSubscriptionStatus;
            PublishRTXSubscriptionStatusReceived(rtxSubscriptionStatus);
        }

        #endregion Property Receivers

        #endregion Methods
    }
}
