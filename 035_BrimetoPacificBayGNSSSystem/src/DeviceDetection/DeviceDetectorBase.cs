using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Brimeto.Logging;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Device.Framework.Basic;
using Brimeto.PacificBay.GNSS.System.Core;

namespace Brimeto.PacificBay.GNSS.System.DeviceDetection
{

    /// <summary>
    /// Runs detection as a one-shot device: open with a connection, let the installed recognisers
    /// race through the state machine, then publish exactly one DetectionCompleted outcome per
    /// open.
    /// </summary>
    public abstract class DeviceDetectorBase : BasicDeviceBase, IDeviceDetector
    {
        #region Private fields

        DeviceDetectorContext _context;
        /// <summary>
        /// Mutated only while closed; Recognisers is rebuilt after each change so callers never see
        /// the list change under an open detection.
        /// </summary>
        List<IDeviceRecogniser> _recognisers;
        bool _publishedCompletion;

        #endregion

        #region Events

        public virtual event ProtectedEventHandler<DeviceDetectionResult, IDeviceInfo> DetectionCompleted;

        #endregion

        #region Interface properties

        protected ReadOnlyCollection<IDeviceRecogniser> Recognisers { get; private set; }

        protected DeviceDetectorContext Context
        {
            get { return _context; }
        }

        #endregion

        #region Constructor

        public DeviceDetectorBase()
        {
            _recognisers = new List<IDeviceRecogniser>();
            Recognisers = new ReadOnlyCollection<IDeviceRecogniser>(_recognisers);
        }

        #endregion

        #region Device base

        /// <summary>
        /// Prepare to detect a connected device
        /// </summary>
        /// <remarks>
        /// This needs to be "async" to verify recogniser connection worked.
        /// Do not assume that we are connected just because of synchronous method return.
        /// </remarks>
        public override void Open(IConnection connection)
        {
            // A null connection or no recognisers leaves the detector closed and nothing is
            // published.
            if (connection == null)
            {
                return;
            }

            ReadOnlyCollection<IDeviceRecogniser> recognisers = Recognisers;
            if (recognisers.Count == 0)
            {
                return;
            }

            // ensure that the connection is NOT active before attempting to
            // open the device. This allows the device detector to perform
            // all of the recogniser configuration without worrying about
            // the connection producing data before we are ready to process it
            connection.Suspend();

            // Each recogniser must be bound and its converters installed while the connection is
            // still suspended, otherwise incoming data could reach a half-configured recogniser.
            foreach (IDeviceRecogniser recogniser in recognisers)
            {
                recogniser.SetConnection(connection);
                InstallInputConverters(recogniser.InputConverters);
            }

            // Reset before opening so a completion from the previous run cannot suppress this
            // run's result.
            _publishedCompletion = false;

            base.Open(connection);

            if (!IsOpen)
            {
                // failed to open base
                return;
            }

            // Starting is deferred to the work queue so the state machine and connection resume
            // run under the same serialisation as all later transitions.
            WorkQueue.Enqueue(OnStart);
        }

        public override void Close()
        {
            CloseInternal();
            base.Close();
        }

        public virtual void InstallRecogniser(IDeviceRecogniser recogniser)
        {
            // Recognisers cannot be added while open because the state machine holds the
            // collection captured at start.
            if (recogniser == null || IsOpen)
            {
                return;
            }

            // Set up the recogniser
            recogniser.OnInstalled();
            _recognisers.Add(recogniser);

            // has changed so update the public interface
            Recognisers = new ReadOnlyCollection<IDeviceRecogniser>(_recognisers);
        }

        public virtual void RemoveAllRecognisers()
        {
            if (IsOpen)
            {
                return;
            }

            _recognisers.Clear();

            // has changed so update the public interface
            Recognisers = new ReadOnlyCollection<IDeviceRecogniser>(_recognisers);
        }

        /// <summary>
        /// Start detecting a device on the specified connection
        /// </summary>
        /// <remarks>
        /// This is essentially open. This method is provided in addition to
        /// open for clarity
        /// </remarks>
        public virtual void Start(IConnection connection)
        {
            Open(connection);
        }

        protected void InstallInputConverters(
            ReadOnlyCollection<IBasicInputConverter> converters)
        {
            foreach (IBasicInputConverter converter in converters)
            {
                InstallInputConverter(converter);
            }
        }

        protected void StartStateMachine(DeviceDetectorState initialState)
        {
            ReadOnlyCollection<IDeviceRecogniser> recognisers = Recognisers;
            if (recognisers.Count == 0)
            {
                throw new InvalidOperationException("No recognisers installed.");
            }

            // The state data snapshots the current recogniser collection; installing or clearing
            // later does not affect a running machine.
            initialState.Param = new DeviceDetectorStateData(this, WorkQueue, recognisers);

            _context = new DeviceDetectorContext(initialState);
            _context.Detected += OnDetected;
            _context.NotDetected += OnNotDetected;
            _context.NotSupported += OnNotSupported;
            _context.FailedFirmwareCheck += OnFailedFirmwareCheck;
            _context.Aborted += OnAborted;

            // The initial state is entered directly here rather than through a transition, so
            // Change is called once by hand.
            _context.State = initialState;
            _context.State.Change(_context);
        }

        protected override void OnEndOfConnection(bool unexpected)
        {
            // Reported as NotDetected with no device info; if a result was already published this
            // call does nothing.
            base.OnEndOfConnection(unexpected);

            // publish not detected which will also tidy up internal references.
            OnNotDetected(null);
        }

        #endregion

        #region Event handlers

        protected virtual void OnStart()
        {
            IConnection connection = Connection;
            // Resume is the last step of starting, so no data flows until the state machine
            // exists.
            if (connection != null)
            {
                // sitting on the worker queue we have the same threading guarantees
                // as the state machine so we can start it up from here and be
                // sure that no other thread is interfering
                connection.Resume();
            }
        }

        /// <summary>
        /// All completion handlers share one guard flag, so whichever outcome arrives first wins
        /// and any later outcome, including a late timer or end of connection, is dropped.
        /// </summary>
        protected virtual void OnDetected(IDeviceInfo deviceInfo)
        {
            if (_publishedCompletion)
            {
                return;
            }

            _publishedCompletion = true;

            // stop processing as quick as possible to prevent other threads involvement
            IConnection connection = Connection;
            // Suspending before publishing stops further input from driving the recognisers while
            // subscribers handle the result.
            if (connection != null)
            {
                connection.Suspend();
            }

            DetectionCompleted.Publish(DeviceDetectionResult.Detected, deviceInfo);
        }

        protected virtual void OnNotDetected(IDeviceInfo deviceInfo)
        {
            if (_publishedCompletion)
            {
                return;
            }

            _publishedCompletion = true;

            // stop processing as quick as possible to prevent other threads involvement
            IConnection connection = Connection;
            if (connection != null)
            {
                connection.Suspend();
            }

            DetectionCompleted.Publish(DeviceDetectionResult.NotDetected, deviceInfo);
        }

        protected virtual void OnNotSupported(IDeviceInfo deviceInfo)
        {
            if (_publishedCompletion)
            {
                return;
            }

            _publishedCompletion = true;

            // stop processing as quick as possible to prevent other threads involvement
            IConnection connection = Connection;
            if (connection != null)
            {
                connection.Suspend();
            }

            DetectionCompleted.Publish(DeviceDetectionResult.NotSupported, deviceInfo);
        }

        protected virtual void OnFailedFirmwareCheck(IDeviceInfo deviceInfo)
        {
            if (_publishedCompletion)
            {
                return;
            }

            _publishedCompletion = true;

            // stop processing as quick as possible to prevent other threads involvement
            IConnection connection = Connection;
            if (connection != null)
            {
                connection.Suspend();
            }

            DetectionCompleted.Publish(DeviceDetectionResult.FirmwareCheckFailed, deviceInfo);
        }

        protected virtual void OnAborted(IDeviceInfo deviceInfo)
        {
            if (_publishedCompletion)
            {
                return;
            }

            _publishedCompletion = true;

            // stop processing as quick as possible to prevent other threads involvement
            IConnection connection = Connection;
            if (connection != null)
            {
                connection.Suspend();
            }

            // abort.
            DetectionCompleted.Publish(DeviceDetectionResult.Aborted, deviceInfo);
        }

        #endregion

        #region IDispose
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Local cleanup runs first because it still uses the connection-backed context
                // that base disposal may release.
                CloseInternal();
            }

            // invoke the base *after* local cleanup
            base.Dispose(disposing);
        }

        /// <summary>
        /// Shared by Close and Dispose; clearing _context first makes a second call a no-op for the
        /// context part.
        /// </summary>
        void CloseInternal()
        {
            DeviceDetectorContext context = _context;
            _context = null;

            if (context != null)
            {
                // stop the timer first in case it has fired but is waiting to publish
                context.StopAttemptTimer();

                // detach the context from the recogniser and connection events
                context.UnsubscribeFromEvents();

                // prevent left over state publishing any transitions
                context.Change(null, null);
                context.Dispose();
                context = null;
            }

            // Recognisers are dropped on close, so each open needs them installed again.
            _recognisers.Clear();

            // has changed so update the public interface
            Recognisers = new ReadOnlyCollection<IDeviceRecogniser>(_recognisers);
        }
        #endregion

    }
}
