using System;
using System.Collections.Generic;
using System.Threading;

using Brimeto.Logging;

using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Device.Framework.Basic;
using Brimeto.PacificBay.GNSS.Core;
using Brimeto.PacificBay.GNSS.Core.CorrectionEngine;
using Brimeto.PacificBay.GNSS.Core.Data.Epoch;
using Brimeto.PacificBay.GNSS.Corrections;
using Brimeto.PacificBay.GNSS.System.Core;
using Brimeto.PacificBay.GNSS.System.GNSS;
using Brimeto.PacificBay.GNSS.System.GNSS.Data;
using Brimeto.PacificBay.GNSS.System.GNSS.Device;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.SendData;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types;
using Brimeto.PacificBay.GNSS.System.GNSS.SendData;
using Brimeto.PacificBay.GNSS.System.Protocols.UBX.ReceivedData;
using Brimeto.PacificBay.GNSS.System.Protocols.UBX.SendData;

namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX
{
    /// <summary>
    /// Class to serve as the u-blox output builder object.
    /// </summary>
    /// <seealso cref="GNSSOutputBuilderBase" />
    internal sealed class UBXOutputBuilder : GNSSOutputBuilderBase, IDisposable
    {
        #region Constants

        /// <summary>
        /// Passed as the last CFG_NAV5 argument on every receiver settings configuration.
        /// </summary>
        private const byte _defaultAgeLimit = 240;

        /// <summary>
        /// Interval between AID_HUI requests, in milliseconds.
        /// </summary>
        private const int GNSSDataTimerInterval = 5000;

        /// <summary>
        /// Longest time, in milliseconds, that a realtime configuration blocks waiting for the
        /// CFG_SBAS reply.
        /// </summary>
        private const int SBASDataWaitInterval = 5000;

        #endregion

        #region Fields

        /// <summary>
        /// Cleared on dispose, and every helper checks it for null before use.
        /// </summary>
        private InternetCorrectionEngine _internetCorrectionEngine;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the boot complete event object.
        /// </summary>
        /// <value>The boot complete event object.</value>
        private EventWaitHandle BootCompleteEvent { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this output builder should use a deferred queue.
        /// </summary>
        /// <value><c>true</c> if [use queue deferral]; otherwise, <c>false</c>.</value>
        private bool UseDeferredQueue { get; set; } = true;

        /// <summary>
        /// Gets or sets the defer queue object.
        /// </summary>
        /// <value>The defer queue object.</value>
        private Queue<IGNSSSendData> DeferQueue { get; set; }

        /// <summary>
        /// Gets the defer queue synchronize.
        /// </summary>
        /// <value>The defer queue synchronize.</value>
        private object DeferQueueSync { get; set; } = new object();

        /// <summary>
        /// Gets or sets the receiver information object.
        /// </summary>
        /// <value>The receiver information object.</value>
        private IReceiverInfo ReceiverInfo
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the receiver capabilities object.
        /// </summary>
        /// <value>The receiver capabilities object.</value>
        private UBXReceiverCapabilities ReceiverCapabilities
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the firmware version object.
        /// </summary>
        /// <value>The firmware version object.</value>
        private IVersionInfo FirmwareVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the receiver configuration object.
        /// </summary>
        /// <value>The receiver configuration object.</value>
        private IReceiverConfiguration ReceiverConfiguration
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the receiver settings were configured or not.
        /// </summary>
        /// <value><c>true</c> if [receiver settings configured]; otherwise, <c>false</c>.</value>
        private bool ReceiverSettingsConfigured { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the realtime settings were configured or not.
        /// </summary>
        /// <value><c>true</c> if [realtime settings configured]; otherwise, <c>false</c>.</value>
        private bool RealtimeSettingsConfigured { get; set; }

        /// <summary>
        /// Gets or sets the GNSS data timer.
        /// </summary>
        /// <value>The GNSS data timer.</value>
        private Timer GNSSDataTimer { get; set; }

        /// <summary>
        /// Gets or sets the SBAS data received from the SBAS request.
        /// </summary>
        /// <value>The SBAS data.</value>
        private ReceivedData_UBX_CFG_SBAS SBASData { get; set; }

        /// <summary>
        /// Gets or sets the SBAS data event.
        /// </summary>
        /// <value>The SBAS data event.</value>
        private EventWaitHandle SBASDataEvent { get; set; }

        #endregion

        #region Events

        /// <summary>
        /// Event that publishes when the internet status is received.
        /// </summary>
        public event ProtectedEventHandler<IRTCStatusInternet> InternetStatusReceived;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="UBXOutputBuilder"/> class.
        /// </summary>
        /// <param name="connection">Connection object to bind to this output builder.</param>
        /// <param name="correctionEngine">Correction Engine object to bind to this output builder.</param>
        /// <exception cref="ArgumentException">Correction engine is not compatible.</exception>
        /// <seealso cref="GNSSOutputBuilderBase"/>
        public UBXOutputBuilder(IConnection connection, ICorrectionEngine correctionEngine) : base(connection)
        {
            // Only an InternetCorrectionEngine is accepted. Any other engine, or null, throws
            // here, before any event handler is attached.
            InternetCorrectionEngine iceEngine = correctionEngine as InternetCorrectionEngine;
            if (iceEngine == null)
            {
                throw new ArgumentException("Correction engine is not compatible.");
            }
            _internetCorrectionEngine = iceEngine;
            SubscribeToInternetEngine();

            // Manual reset, so once set it stays set for every OnRequest check until OnBootStart
            // resets it.
            BootCompleteEvent = new ManualResetEvent(false);
            DeferQueue = new Queue<IGNSSSendData>();
            ReceiverInfo = null;
            ReceiverCapabilities = null;
            FirmwareVersion = null;

            ReceiverSettingsConfigured = false;
            RealtimeSettingsConfigured = false;

            ReceiverConfiguration = new ReceiverConfiguration();
        }

        #region Main Functions

        /// <summary>
        /// Method to start the boot process.
        /// </summary>
        public void OnBootStart()
        {
            // After this reset, OnRequest drops requests until OnBootComplete sets the event
            // again.
            BootCompleteEvent.Reset();

            // Request Version
            Transaction transaction = new Transaction();
            transaction.Enqueue(new SendData_UBX_MON_VER());

            // Request Port settings.
            transaction.Enqueue(new SendData_UBX_CFG_PRT());

            SendData(transaction);
        }

        /// <summary>
        /// Method to handle what to do when boot phase 1 happens.
        /// </summary>
        /// <param name="deviceID">Device ID.</param>
        public void OnBootPhase1(string deviceID)
        {
            Transaction transaction = new Transaction();

            // Output messaging.
            SetMessageRate(transaction, 0x0102, 1);
            // Each navigation message is set to rate 1 through the overload without a port ID.
            SetMessageRate(transaction, 0x0103, 1);
            SetMessageRate(transaction, 0x0104, 1);
            SetMessageRate(transaction, 0x0106, 1);
            SetMessageRate(transaction, 0x0112, 1);
            SetMessageRate(transaction, 0x0120, 1);
            SetMessageRate(transaction, 0x0122, 1);
            SetMessageRate(transaction, 0x0130, 1);
            SetMessageRate(transaction, 0x0131, 1);
            SetMessageRate(transaction, 0x0132, 1);

            // deviceID must not be null. The comparison is exact after upper-casing, so "neo-m8t"
            // matches but "NEO-M8T-0" does not.
            bool isNEO_M8T = (deviceID.ToUpper().CompareTo("NEO-M8T") == 0);
            bool isNEO_M8N = (deviceID.ToUpper().CompareTo("NEO-M8N") == 0);

            // Only these two models get CFG_GNSS, and only NEO-M8T adds 0x0215. Every other device
            // gets 0x0210 instead.
            if (isNEO_M8T || isNEO_M8N)
            {
                if (isNEO_M8T)
                {
                    SetMessageRate(transaction, 0x0215, 1);
                }
                transaction.Enqueue(new SendData_UBX_CFG_GNSS());
            }
            else
            {
                SetMessageRate(transaction, 0x0210, 1);
            }

            // Version is queried again at the end of phase 1, after the message rates are applied.
            transaction.Enqueue(new SendData_UBX_MON_VER());
            
            SendData(transaction);
        }

        /// <summary>
        /// Method to handle what to do when boot completes.
        /// </summary>
        /// <param name="info">The receiver information.</param>
        /// <param name="capabilities">The receiver capabilities.</param>
        public void OnBootComplete(IReceiverInfo info, UBXReceiverCapabilities capabilities)
        {
            // Store helper objects
            ReceiverInfo = info;
            // Capabilities must be stored before the deferred queue is drained, because
            // ConfigureReceiverSettings reads ReceiverCapabilities.PPPCapable and would throw a
            // NullReferenceException if it were still null.
            ReceiverCapabilities = capabilities;
            
            // Holding the lock while draining and clearing the flag means a concurrent
            // DeferConfiguration either lands in DeferQueue before the drain or sees the flag
            // false and goes straight to WorkQueue, so no settings are stranded.
            // ProcessDeferredQueue takes the same lock again, which is allowed because Monitor
            // locks are reentrant.
            lock (DeferQueueSync)
            {
                ProcessDeferredQueue();
                UseDeferredQueue = false;

                // The event is set only after the deferred settings have been queued on WorkQueue.
                BootCompleteEvent.Set();
            }

            // Request the first GNSS Data manually.
            RequestGNSSData();
        }

        /// <summary>
        /// Request for AID-HUI data to be sent from the receiver.
        /// </summary>
        public void RequestGNSSData()
        {
            Transaction transaction = new Transaction();
            transaction.Enqueue(new SendData_UBX_AID_HUI());
            SendData(transaction);

            StartGNSSDataTimer();
        }

        /// <summary>
        /// Method to start the GNSS data timer.
        /// </summary>
        public void StartGNSSDataTimer()
        {
            if (GNSSDataTimer != null)
            {
                // already started.
                return;
            }

            // If the connection cannot send, no timer is created and polling stops until
            // RequestGNSSData is called again.
            if (Connection.CanSendData == false)
            {
                // no connection, no timer.
                return;
            }

            // Both due time and period are 5000 ms, but the handler disposes the timer on its
            // first tick, so each timer fires once and a new one is created for every poll.
            GNSSDataTimer = new Timer(GNSSDataHandler, null, GNSSDataTimerInterval, GNSSDataTimerInterval);
        }

        /// <summary>
        /// Method to stop the GNSS data timer.
        /// </summary>
        public void StopGNSSDataTimer()
        {
            // The field is cleared before disposing, so a later StartGNSSDataTimer creates a new
            // timer instead of returning early.
            Timer discardedTimer = GNSSDataTimer;
            GNSSDataTimer = null;

            if (discardedTimer == null)
            {
                return;
            }

            discardedTimer.Dispose();
            discardedTimer = null;
        }

        /// <summary>
        /// Method to handle what to do when data is received.
        /// </summary>
        /// <param name="data">The received data object.</param>
        public void OnDataReceived(IUBXReceivedData data)
        {
            EventWaitHandle dataEvent = null;

            // Only CFG_SBAS replies are acted on here, and every other ID is ignored.
            switch (data.ID)
            {
                case UBXReceivedDataID.CFG_SBAS:
                    {
                        // If the data is not that type, the cast gives null and the SBAS builders
                        // use their defaults. The data is stored before the event is set so the
                        // waiting thread sees it.
                        SBASData = data as ReceivedData_UBX_CFG_SBAS;
                        dataEvent = SBASDataEvent;
                        // Null when no RequestSBASDataAndWait is in progress, in which case the
                        // reply is only stored.
                        dataEvent?.Set();
                        return;
                    }

                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Method to handle what to do when a position from the receiver is received.
        /// </summary>
        /// <param name="data">The position to evaluate.</param>
        public void OnPositionSolutionReceived(IPositionSolution data)
        {
            _internetCorrectionEngine?.OnPositionSolutionReceived(data);
        }

        #endregion

        /// <summary>
        /// Method to handle what to do when on configure.
        /// </summary>
        /// <param name="settings">The settings to send to the receiver.</param>
        /// <see cref="GNSSOutputBuilderBase.OnConfigure(IGNSSSendData)"/>
        protected override void OnConfigure(IGNSSSendData settings)
        {
            // This unlocked check is only a fast path. DeferConfiguration checks the flag again
            // under the lock, because boot may complete between here and there.
            if (UseDeferredQueue)
            {
                DeferConfiguration(settings);
                return;
            }

            // After boot, settings run on WorkQueue in submission order rather than on the
            // caller's thread.
            WorkQueue.Enqueue<IGNSSSendData>(ConfigureInternal, settings);
        }

        /// <summary>
        /// Method to handle what to do when on request.
        /// </summary>
        /// <param name="request">The request to send to the receiver.</param>
        /// <see cref="GNSSOutputBuilderBase.OnRequest(IGNSSRequest)"/>
        protected override void OnRequest(IGNSSRequest request)
        {
            // Make sure we are booted and ready before any requests.
            if (BootCompleteEvent.WaitOne(0) == false)
            {
                // Requests that arrive before boot completes are dropped, not deferred. WaitOne(0)
                // only polls the event and never blocks.
                return;
            }

            Transaction transaction = new Transaction(request.TransactionID);

            // Only Reset adds a message. Other request IDs send an empty transaction that still
            // carries the request's WaitEvent.
            switch (request.RequestID)
            {
                case GNSSRequestID.ResetReceiver:
                    {
                        transaction.Enqueue(new SendData_UBX_CFG_RST());
                        break;
                    }
                case GNSSRequestID.SoftwareVersionRequest:
                case GNSSRequestID.UserOptionsRequest:
                default:
                    {
                        break;
                    }
            }

            SendData(request.WaitEvent, transaction);
        }

        #region Helper Functions

        /// <summary>
        /// Method to configure internally and send to the receiver.
        /// </summary>
        /// <param name="settings">The settings to send to the receiver.</param>
        private void ConfigureInternal(IGNSSSendData settings)
        {
            Transaction transaction = new Transaction();

            // A settings object can implement several of these interfaces, but only the first
            // match in the chain below is applied. A type that matches none of them still reaches
            // SendData with an empty transaction.
            IReceiverConfiguration receiverConfiguration = settings as IReceiverConfiguration;
            IReceiverSettings receiverSettings = settings as IReceiverSettings;
            INMEAOutputSettings nmeaOutputSettings = settings as INMEAOutputSettings;
            IRealtimeSettings realtimeSettings = settings as IRealtimeSettings;
            IInternetState internetState = settings as IInternetState;

            if (receiverConfiguration != null)
            {
                ConfigureReceiver(transaction, receiverConfiguration);
            }
            else if (receiverSettings != null)
            {
                ConfigureReceiverSettings(transaction, receiverSettings);
            }
            else if (nmeaOutputSettings != null)
            {
                ConfigureNMEASettings(transaction, nmeaOutputSettings);
            }
            else if (realtimeSettings != null)
            {
                ConfigureRealtimeSettings(transaction, realtimeSettings);
            }
            else if (internetState != null)
            {
                // Internet state goes only to the engine and adds nothing to the transaction.
                ConfigureInternetState(internetState);
            }

            // Called even when the transaction is empty, so the caller's WaitEvent is always
            // handed on.
            SendData(settings.WaitEvent, transaction);
        }

        /// <summary>
        /// Method to defer the configuration if the flag to do so is enabled.
        /// </summary>
        /// <param name="settings">The settings to send to the receiver.</param>
        private void DeferConfiguration(IGNSSSendData settings)
        {
            lock (DeferQueueSync)
            {
                // Check if we are not using the deferred queue
                if (UseDeferredQueue == false)
                {
                    WorkQueue.Enqueue<IGNSSSendData>(ConfigureInternal, settings);
                    return;
                }

                // During boot only the latest receiver and realtime settings are kept in
                // ReceiverConfiguration. The flags record that the caller supplied them, so
                // ProcessDeferredQueue will not add defaults. A full IReceiverConfiguration counts
                // for both kinds. NMEA and internet state settings leave the flags alone.
                if (settings is IReceiverConfiguration receiverConfiguration)
                {
                    ReceiverConfiguration = receiverConfiguration;
                    ReceiverSettingsConfigured = true;
                    RealtimeSettingsConfigured = true;
                }
                else if (settings is IReceiverSettings receiverSettings)
                {
                    ReceiverConfiguration.ReceiverSettings = receiverSettings;
                    ReceiverSettingsConfigured = true;
                }
                else if (settings is IRealtimeSettings realtimeSettings)
                {
                    ReceiverConfiguration.RealtimeSettings = realtimeSettings;
                    RealtimeSettingsConfigured = true;
                }

                // Every settings object is queued in arrival order, including ones whose values
                // were later replaced, so all of them are replayed in the same order once boot
                // completes.
                DeferQueue.Enqueue(settings);
            }
        }

        /// <summary>
        /// Method to handle what to do when the GNSS data timer expires.
        /// </summary>
        /// <param name="state">The state.</param>
        private void GNSSDataHandler(object state)
        {
            // The timer is stopped first so the next RequestGNSSData finds GNSSDataTimer null and
            // can start a fresh one. The request itself runs through WorkQueue, not on the timer
            // thread.
            StopGNSSDataTimer();
            WorkQueue.Enqueue(RequestGNSSData);
        }

        /// <summary>
        /// Method to process the deferred queue.
        /// </summary>
        private void ProcessDeferredQueue()
        {
            lock (DeferQueueSync)
            {
                // Defaults are queued only for the kinds the caller never supplied, and ahead of
                // the deferred items, so caller settings replayed afterwards run later than any
                // default.
                if (!ReceiverSettingsConfigured)
                {
                    WorkQueue.Enqueue<IGNSSSendData>(ConfigureInternal, new ReceiverSettings());
                }

                if (!RealtimeSettingsConfigured)
                {
                    WorkQueue.Enqueue<IGNSSSendData>(ConfigureInternal, new RealtimeSettings());
                }

                while (DeferQueue.Count > 0)
                {
                    WorkQueue.Enqueue<IGNSSSendData>(ConfigureInternal, DeferQueue.Dequeue());
                }
            }
        }

        /// <summary>
        /// Method to request and wait for the SBAS data.
        /// </summary>
        private void RequestSBASDataAndWait()
        {
            // This runs on the thread doing the configuration and blocks it for up to 5000 ms. If
            // no CFG_SBAS reply arrives in time, the wait simply times out and the SBAS builders
            // fall back to their defaults whenever SBASData is null.
            EventWaitHandle dataEvent = new ManualResetEvent(false);
            // The event is published before the request is sent, so a reply arriving quickly still
            // finds an event to set.
            SBASDataEvent = dataEvent;
            // This is sent on its own rather than in the caller's transaction, because the reply
            // is needed to build the SBAS message that goes into that transaction.
            SendData(new SendData_UBX_CFG_SBAS());
            dataEvent.WaitOne(SBASDataWaitInterval);

            dataEvent = SBASDataEvent;
            SBASDataEvent = null;

            dataEvent = Helpers.Dispose(dataEvent);
        }

        #endregion

        #region Config Functions

        /// <summary>
        /// Method to configure the receiver.
        /// </summary>
        /// <param name="transaction">The transaction object.</param>
        /// <param name="settings">The receiver configuration settings.</param>
        private void ConfigureReceiver(Transaction transaction, IReceiverConfiguration settings)
        {
            // Receiver settings are added before realtime settings, both in the same transaction.
            ConfigureReceiverSettings(transaction, settings.ReceiverSettings);
            ConfigureRealtimeSettings(transaction, settings.RealtimeSettings);
        }

        /// <summary>
        /// Method to configure the receiver settings.
        /// </summary>
        /// <param name="transaction">The transaction object.</param>
        /// <param name="settings">The receiver settings to validate and send to the receiver.</param>
        private void ConfigureReceiverSettings(Transaction transaction, IReceiverSettings settings)
        {
            // Store receiver configuration object.
            ReceiverConfiguration.ReceiverSettings = settings;

            const SendData_UBX_CFG_NAV5.DynamicModel DYNAMIC_MODEL = SendData_UBX_CFG_NAV5.DynamicModel.None;
            const SendData_UBX_CFG_NAV5.FixMode FIX_MODE = SendData_UBX_CFG_NAV5.FixMode.Auto2D3D;
            const SendData_UBX_CFG_NAV5.ConfigMasks MASK = SendData_UBX_CFG_NAV5.ConfigMasks.DynamicModel |
                                                           SendData_UBX_CFG_NAV5.ConfigMasks.MinElevation |
                                                           SendData_UBX_CFG_NAV5.ConfigMasks.FixMode |
                                                           SendData_UBX_CFG_NAV5.ConfigMasks.DRLimit |
                                                           SendData_UBX_CFG_NAV5.ConfigMasks.TimeMask |
                                                           SendData_UBX_CFG_NAV5.ConfigMasks.StaticHoldMask |
                                                           SendData_UBX_CFG_NAV5.ConfigMasks.DGPSMask;

            // The PPP flag follows the capability reported at boot.
            bool pppEnabled = ReceiverCapabilities.PPPCapable;
            transaction.Enqueue(new SendData_UBX_CFG_NAVX5(12, false, pppEnabled));
            // The mask selects which NAV5 fields the receiver applies. Only the elevation mask
            // comes from the caller, and the age limit is always _defaultAgeLimit (240).
            transaction.Enqueue(new SendData_UBX_CFG_NAV5((ushort)MASK, (byte)DYNAMIC_MODEL, (byte)FIX_MODE, settings.ElevationMask, _defaultAgeLimit));
        }

        /// <summary>
        /// Method to configure the NMEA receiver settings.
        /// </summary>
        /// <param name="transaction">The transaction object.</param>
        /// <param name="settings">The NMEA settings to validate and send to the receiver.</param>
        private void ConfigureNMEASettings(Transaction transaction, INMEAOutputSettings settings)
        {
            // validate if it is a USB receiver or not.
            {
                // Ports that are neither serial nor USB are ignored, and nothing is added to the
                // transaction.
                if (!(settings.Port is SerialReceiverPort) && !(settings.Port is USBReceiverPort))
                {
                    return;
                }
            }

            foreach (NMEAOutputSettingsItem item in settings.Items)
            {
                switch (item.Type)
                {
                    case NMEAOutputSettingsItem.NMEAOutputType.GGA:
                        {
                            // The port is mapped again for each item. An unmapped port index
                            // throws ArgumentException out of ConfigureInternal, so SendData is
                            // never reached and items already added to the transaction are not
                            // sent. Output types not listed here are skipped.
                            SetMessageRate(transaction, ReceiverPortToUBXPortID(settings.Port), 0xF000, item.Interval);
                            break;
                        }

                    case NMEAOutputSettingsItem.NMEAOutputType.GLL:
                        {
                            SetMessageRate(transaction, ReceiverPortToUBXPortID(settings.Port), 0xF001, item.Interval);
                            break;
                        }

                    case NMEAOutputSettingsItem.NMEAOutputType.GSA:
                        {
                            SetMessageRate(transaction, ReceiverPortToUBXPortID(settings.Port), 0xF002, item.Interval);
                            break;
                        }

                    case NMEAOutputSettingsItem.NMEAOutputType.VTG:
                        {
                            SetMessageRate(transaction, ReceiverPortToUBXPortID(settings.Port), 0xF005, item.Interval);
                            break;
                        }

                    case NMEAOutputSettingsItem.NMEAOutputType.RMC:
                        {
                            SetMessageRate(transaction, ReceiverPortToUBXPortID(settings.Port), 0xF004, item.Interval);
                            break;
                        }

                    case NMEAOutputSettingsItem.NMEAOutputType.ZDA:
                        {
                            SetMessageRate(transaction, ReceiverPortToUBXPortID(settings.Port), 0xF008, item.Interval);
                            break;
                        }

                    case NMEAOutputSettingsItem.NMEAOutputType.GST:
                        {
                            SetMessageRate(transaction, ReceiverPortToUBXPortID(settings.Port), 0xF007, item.Interval);
                            break;
                        }

                    case NMEAOutputSettingsItem.NMEAOutputType.GRS:
                        {
                            SetMessageRate(transaction, ReceiverPortToUBXPortID(settings.Port), 0xF00D, item.Interval);
                            break;
                        }

                    case NMEAOutputSettingsItem.NMEAOutputType.GSV:
                        {
                            SetMessageRate(transaction, ReceiverPortToUBXPortID(settings.Port), 0xF003, item.Interval);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Method to convert a receiver port object to a UBX port ID.
        /// </summary>
        /// <param name="receiverPort">The receiver port.</param>
        /// <returns>The port ID.</returns>
        /// <exception cref="ArgumentException"></exception>
        private byte ReceiverPortToUBXPortID(ReceiverPort receiverPort)
        {
            // Serial index 0 maps to 1 and index 1 maps to 2. USB index 0 maps to 3. Any other
            // port or index throws.
            if (receiverPort is SerialReceiverPort)
            {
                switch (receiverPort.PortIndex)
                {
                    case 0:
                        return 1;

                    case 1:
                        return 2;

                    default:
                        throw new ArgumentException();
                }
            }

            if (receiverPort is USBReceiverPort)
            {
                switch (receiverPort.PortIndex)
                {
                    case 0:
                        return 3;

                    default:
                        throw new ArgumentException();
                }
            }

            throw new ArgumentException();
        }

        /// <summary>
        /// Method to configure the realtime communication settings.
        /// </summary>
        /// <param name="transaction">The transaction object.</param>
        /// <param name="settings">The realtime settings to send to the receiver.</param>
        private void ConfigureRealtimeSettings(Transaction transaction, IRealtimeSettings settings)
        {
            // With null settings, no SBAS request is made, so DisableSBAS uses SBASData as it
            // stands. The stored RealtimeSettings is left unchanged on this path.
            if (settings == null)
            {
                Logging.Log.Instance(this).Debug($"[RealtimeSettings] [UBX] NULL configuration received.");
                DisableRealtime(transaction);
                return;
            }

            // The receiver's current SBAS settings are queried first so that the messages built
            // below keep its max SVs and scan modes.
            RequestSBASDataAndWait();

            Logging.Log.Instance(this).Debug($"[RealtimeSettings] [UBX] configuration received.");

            // An Internet source leaves SBAS to the backup switch below. OmniSTAR and Internet
            // leaves the internet engine as it was. A value not listed here queues nothing from
            // this switch.
            switch (settings.RTCSettings.Source)
            {

                case RTCSourceType.None:
                    {
                        Logging.Log.Instance(this).Debug($"[RealtimeSettings] [UBX] Configuration source type: None.");
                        DisableRealtime(transaction);
                        break;
                    }

                case RTCSourceType.Internet:
                    {
                        Logging.Log.Instance(this).Debug($"[RealtimeSettings] [UBX] Configuration source type: Internet.");
                        ConfigureInternet(transaction, settings);
                        break;
                    }

                case RTCSourceType.SBAS:
                    {
                        Logging.Log.Instance(this).Debug($"[RealtimeSettings] [UBX] Configuration source type: SBAS.");
                        DisableInternet();
                        ConfigureSBAS(transaction, settings);
                        break;
                    }

                case RTCSourceType.OmniSTAR:
                    {
                        Logging.Log.Instance(this).Debug($"[RealtimeSettings] [UBX] Configuration source type: OmniSTAR - Not supported.");
                        DisableInternet();
                        break;
                    }

                case RTCSourceType.OmniSTAR_and_Internet:
                    {
                        Logging.Log.Instance(this).Debug($"[RealtimeSettings] [UBX] Configuration source type: OmniSTAR and Internet - Not supported.");
                        break;
                    }
            }

            switch (settings.RTCSettings.BackupSource)
            {
                case RTCBackupSourceType.None:
                    {
                        Logging.Log.Instance(this).Debug($"[RealtimeSettings] [UBX] Configuration backup source type: None.");
                        // When SBAS is the primary source, backup None must not disable the SBAS
                        // just configured. With backup SBAS, the primary case has already queued
                        // the message, so it is not queued twice.
                        if (settings.RTCSettings.Source != RTCSourceType.SBAS)
                        {
                            DisableSBAS(transaction);
                        }
                        break;
                    }

                case RTCBackupSourceType.SBAS:
                    {
                        Logging.Log.Instance(this).Debug($"[RealtimeSettings] [UBX] Configuration backup source type: SBAS.");
                        if (settings.RTCSettings.Source != RTCSourceType.SBAS)
                        {
                            ConfigureSBAS(transaction, settings);
                        }
                        break;
                    }
            }

            // Save the configuration locally.
            ReceiverConfiguration.RealtimeSettings = settings;
            // Cleared so a later configuration whose SBAS request times out does not reuse this
            // reply.
            SBASData = null;
        }

        /// <summary>
        /// Method to configure the internet settings.
        /// </summary>
        /// <param name="transaction">The transaction object.</param>
        /// <param name="settings">The realtime settings to send to the receiver.</param>
        private void ConfigureInternet(Transaction transaction, IRealtimeSettings settings)
        {
            InternetCorrectionEngine iceEngine = _internetCorrectionEngine;
            if (iceEngine == null)
            {
                return;
            }

            if (settings == null)
            {
                iceEngine.ConfigureNone();
                return;
            }

            switch (settings.InternetSettings.Server)
            {
                case InternetServerType.Direct:
                    {
                        iceEngine.ConfigureDirect(settings.InternetSettings.Uri, settings.InternetSettings.SourceBase);
                        break;
                    }

                case InternetServerType.NTRIP:
                    {
                        iceEngine.ConfigureNTRIP(settings.InternetSettings.Uri, settings.InternetSettings.SourceBase, settings.InternetSettings.NTRIPSettings.SourceDetails, settings.InternetSettings.NTRIPSettings.Username, settings.InternetSettings.NTRIPSettings.Password);
                        break;
                    }
                case InternetServerType.RTX:
                    {
                        iceEngine.ConfigureRTX();
                        break;
                    }

                case InternetServerType.None:
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Method to configure the Satellite Based Augmentation System (SBAS) settings.
        /// </summary>
        /// <param name="transaction">The transaction object.</param>
        /// <param name="settings">The realtime settings to validate and send to the receiver.</param>
        private void ConfigureSBAS(Transaction transaction, IRealtimeSettings settings)
        {
            if (transaction == null)
            {
                return;
            }

            // Mode bit 1 is always set, and test mode adds 2, giving 3.
            byte modes = 1;
            if (settings.SBASSettings != null && settings.SBASSettings.AllowTestMode)
            {
                modes |= 2;
            }

            byte usage = 2;
            byte maxSVs = SendData_UBX_CFG_SBAS.MaxSVs;
            byte scanModes2 = 0;
            uint scanModes1 = 0;

            // paste in SBAS request information.
            ReceivedData_UBX_CFG_SBAS SBASData = this.SBASData;
            if (SBASData != null && SBASData.Data != null)
            {
                // Usage always has bit value 2 set, plus whatever bits the receiver reported. For
                // example, a reported 1 gives 3. Without a reply, maxSVs is the class constant and
                // both scan modes are 0.
                usage |= (byte)SBASData.Data.Usage;
                maxSVs = SBASData.Data.MaxSVs;
                scanModes2 = SBASData.Data.ScanModes2;
                scanModes2 = (scanModes2 == 0) ? (byte)0 : scanModes2;
                scanModes1 = SBASData.Data.ScanModes1;
                scanModes1 = (scanModes1 == 0) ? 0U : scanModes1;
            }

            transaction.Enqueue(new SendData_UBX_CFG_SBAS(modes, usage, maxSVs, scanModes2, scanModes1));
        }

        /// <summary>
        /// Method to subscribe to the internet correction engine events.
        /// </summary>
        private void SubscribeToInternetEngine()
        {
            InternetCorrectionEngine iceEngine = _internetCorrectionEngine;
            if (iceEngine == null)
            {
                return;
            }

            iceEngine.DataBufferReceived += OnInternetEngineDataBufferReceived;
            iceEngine.StatusReceived += OnInternetEngineStatusReceived;
        }

        /// <summary>
        /// Method to unsubscribe from the internet correction engine events.
        /// </summary>
        private void UnsubscribeFromInternetEngine()
        {
            InternetCorrectionEngine iceEngine = _internetCorrectionEngine;
            if (iceEngine == null)
            {
                return;
            }

            iceEngine.StatusReceived -= OnInternetEngineStatusReceived;
            iceEngine.DataBufferReceived -= OnInternetEngineDataBufferReceived;
        }


        /// <summary>
        /// Method to disable any realtime source.
        /// </summary>
        /// <param name="transaction">The transaction object.</param>
        private void DisableRealtime(Transaction transaction)
        {
            DisableInternet();
            DisableSBAS(transaction);
        }

        /// <summary>
        /// Method to disable the internet correction engine.
        /// </summary>
        private void DisableInternet()
        {
            InternetCorrectionEngine iceEngine = _internetCorrectionEngine;
            if (iceEngine == null)
            {
                return;
            }

            // no internet RTC source type.
            iceEngine.ConfigureNone();
        }

        /// <summary>
        /// Method to disable the SBAS source.
        /// </summary>
        /// <param name="transaction">The transaction object.</param>
        private void DisableSBAS(Transaction transaction)
        {
            if (transaction == null)
            {
                return;
            }

            byte modes = 1;
            byte usage = 0;
            byte maxSVs = SendData_UBX_CFG_SBAS.MaxSVs;
            byte scanModes2 = 0;
            uint scanModes1 = 0;

            // paste in SBAS request information.
            ReceivedData_UBX_CFG_SBAS SBASData = this.SBASData;

            if (SBASData != null && SBASData.Data != null)
            {
                modes = SBASData.Data.Modes;
                // Clears the usage bit with value 2, the one ConfigureSBAS forces on, and keeps
                // the other bits the receiver reported. For example, a reported 3 becomes 1.
                usage = (byte)(SBASData.Data.Usage & 0xFD);

                maxSVs = SBASData.Data.MaxSVs;
                scanModes2 = SBASData.Data.ScanModes2;
                scanModes2 = (scanModes2 == 0) ? (byte)0 : scanModes2;
                scanModes1 = SBASData.Data.ScanModes1;
                scanModes1 = (scanModes1 == 0) ? 0U : scanModes1;
            }

            transaction.Enqueue(new SendData_UBX_CFG_SBAS(modes, usage, maxSVs, scanModes2, scanModes1));
        }

        /// <summary>
        /// Method to configure the internet state inside the receiver communication layer.
        /// </summary>
        /// <param name="internetState">State of the internet.</param>
        private void ConfigureInternetState(IInternetState internetState)
        {
            InternetCorrectionEngine iceEngine = _internetCorrectionEngine;
            if (iceEngine == null)
            {
                return;
            }

            iceEngine.InternetState = internetState;
        }

        #endregion

        #region SendData Helper Functions

        /// <summary>
        /// Method to create a SendData object to send to the receiver.
        /// </summary>
        /// <param name="transaction">The transaction object.</param>
        /// <param name="msgID">Message ID.</param>
        /// <param name="rate">The rate to send.</param>
        private void SetMessageRate(Transaction transaction, ushort msgID, byte rate)
        {
            if (transaction == null)
            {
                return;
            }

            transaction.Enqueue(new SendData_UBX_CFG_MSG(msgID, rate));
        }

        /// <summary>
        /// Method to create a SendData object to send to the receiver.
        /// </summary>
        /// <param name="transaction">The transaction object.</param>
        /// <param name="ubxPortID">UBX port ID.</param>
        /// <param name="msgID">Message ID.</param>
        /// <param name="rate">The rate to send.</param>
        private void SetMessageRate(Transaction transaction, byte ubxPortID, ushort msgID, byte rate)
        {
            if (transaction == null)
            {
                return;
            }

            transaction.Enqueue(new SendData_UBX_CFG_MSG(ubxPortID, msgID, rate));
        }

        #endregion

        #region Internet Correction Engine Handlers

        /// <summary>
        /// Method to handle the internet correction engine data buffer.
        /// </summary>
        /// <param name="data">The data to send over the connection.</param>
        private void OnInternetEngineDataBufferReceived(byte[] data)
        {
            try
            {
                // Correction bytes go straight over the connection and bypass transactions and
                // WorkQueue. Exceptions are logged so a failed write does not propagate back into
                // the engine that raised the event.
                Connection.SendData(data);
            }
            catch (Exception exception)
            {
                Logging.Log.Instance(this).Error(exception.Message, exception);
            }
        }

        /// <summary>
        /// Method to handle the internet correction engine status event.
        /// </summary>
        /// <param name="engineStatus">The internet correction engine status.</param>
        private void OnInternetEngineStatusReceived(InternetCorrectionEngine.Status engineStatus)
        {
            RTCStatusInternet status = new RTCStatusInternet
            {
                IsConnected = engineStatus.IsConnected,
                TimeConnected = engineStatus.TimeConnected,
                BytesReceived = engineStatus.BytesReceived,
                ServerType = engineStatus.Server,
                ConnectionError = engineStatus.ConnectionError
            };

            InternetStatusReceived.Publish(status);
        }

        #endregion

        #region IDisposable Support

        private void Dispose(bool disposing)
        {
            if (disposing == false)
            {
                return;
            }

            // The timer is stopped first so no new GNSS data request is queued during teardown.
            StopGNSSDataTimer();

            // Handlers are detached before the engine is disposed so no more data or status events
            // reach this object.
            UnsubscribeFromInternetEngine();
            InternetCorrectionEngine iceEngine = this._internetCorrectionEngine;
            // The field is cleared so helpers that read it afterwards return early.
            this._internetCorrectionEngine = null;

            if (iceEngine == null)
            {
                return;
            }
            
            iceEngine?.Dispose();
            iceEngine = null;

            BootCompleteEvent = Helpers.Dispose(BootCompleteEvent);
            SBASDataEvent = Helpers.Dispose(SBASDataEvent);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
