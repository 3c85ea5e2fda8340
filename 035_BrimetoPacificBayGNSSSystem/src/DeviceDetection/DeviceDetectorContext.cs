/*
 * Runs a device-detection state machine whose current state is swapped under a lock, finishing the
 * old state before the new one starts with its parameter data. Recogniser events, an unexpected
 * end of connection and a one-shot attempt timer each drive a transition to a new state object.
 * States report an outcome through the Publish methods, which detach this context from recogniser
 * and connection events before raising the matching public event. Subscription happens only in the
 * constructor, from the initial state's parameter data.
 */
using System;
using System.Threading;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Device.Framework.Frame;
using Brimeto.PacificBay.GNSS.System.Core;
using Brimeto.Logging;

namespace Brimeto.PacificBay.GNSS.System.DeviceDetection
{
    public class DeviceDetectorContext : IDeviceDetectorContext, IDisposable
    {
        /// <summary>
        /// One-shot timer created by StartAttemptTimer and set back to null when stopped or
        /// disposed; its callback runs on a thread-pool thread, not the caller's.
        /// </summary>
        private Timer _attemptTimer;
        /// <summary>
        /// Serialises transitions started from recogniser events, the connection and the timer
        /// thread; Monitor locks are reentrant, so handlers can call Change while already holding
        /// it.
        /// </summary>
        private readonly Object _syncRoot = new Object();

        public event ProtectedEventHandler<IDeviceInfo> Detected;
        public event ProtectedEventHandler<IDeviceInfo> NotDetected;
        public event ProtectedEventHandler<IDeviceInfo> NotSupported;
        public event ProtectedEventHandler<IDeviceInfo> FailedFirmwareCheck;
        public event ProtectedEventHandler<IDeviceInfo> Aborted;

        public DeviceDetectorState State { get; set; }

        /// <summary>
        /// Subscription reads state.Param, so the initial state needs its data set before
        /// construction, or no recogniser or connection events are observed.
        /// </summary>
        public DeviceDetectorContext(DeviceDetectorState state)
        {
            State = state;
            SubscribeToEvents();
        }

        /// <summary>
        /// The old state is finished first, then Param is set before the new state's Change runs,
        /// so the new state already sees its data when it starts. A null newState leaves the
        /// machine with no state.
        /// </summary>
        public void Change(DeviceDetectorState newState, DeviceDetectorStateData param)
        {
            lock (_syncRoot)
            {
                if (State != null)
                {
                    State.OnFinished();
                }

                State = newState;
                if (State != null)
                {
                    State.Param = param;
                    State.Change(this);
                }
            }
        }

        public void PublishDetected(IDeviceInfo deviceInfo)
        {
            // Detaching first stops any late recogniser or connection event from starting another
            // transition after the outcome has been reported.
            UnsubscribeFromEvents();
            Detected.Publish(deviceInfo);
        }

        public void PublishNotDetected(IDeviceInfo deviceInfo)
        {
            UnsubscribeFromEvents();
            NotDetected.Publish(deviceInfo);
        }

        public void PublishNotSupported(IDeviceInfo deviceInfo)
        {
            UnsubscribeFromEvents();
            NotSupported.Publish(deviceInfo);
        }

        public void PublishFailedFirmwareCheck(IDeviceInfo deviceInfo)
        {
            UnsubscribeFromEvents();
            FailedFirmwareCheck.Publish(deviceInfo);
        }

        public void PublishAborted(IDeviceInfo deviceInfo)
        {
            UnsubscribeFromEvents();
            Aborted.Publish(deviceInfo);
        }

        /// <summary>
        /// Does nothing without a state, without data, or when the connection cannot send data;
        /// otherwise the timer fires once after timeoutPeriod milliseconds, since its period is
        /// Timeout.Infinite.
        /// </summary>
        public void StartAttemptTimer(Int32 timeoutPeriod)
        {
            if (State == null)
            {
                return;
            }

            DeviceDetectorStateData data = State.Param;

            if (data == null)
            {
                return;
            }

            if (!data.ConnectionCanSendData)
            {
                return;
            }

            _attemptTimer = new Timer(AttemptExpired, this, timeoutPeriod, Timeout.Infinite);
        }

        /// <summary>
        /// Uses the same three guards as StartAttemptTimer before releasing the timer.
        /// </summary>
        public void StopAttemptTimer()
        {
            if (State == null)
            {
                return;
            }

            DeviceDetectorStateData data = State.Param;

            if (data == null)
            {
                return;
            }

            if (!data.ConnectionCanSendData)
            {
                return;
            }

            if (_attemptTimer == null)
            {
                return;
            }

            _attemptTimer.Dispose();
            _attemptTimer = null;
        }

        #region IDispose Implentation

        /// <summary>
        /// Implement IDisposable.
        /// Do not make this method virtual.
        /// A derived class should not be able to override this method.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose(bool disposing) executes in two distinct scenarios.
        /// If disposing equals true, the method has been called directly or indirectly by a user's code. 
        /// Managed and unmanaged resources can be disposed.
        /// If disposing equals false, the method has been called by the runtime from inside the finalizer and you should not reference other objects. 
        /// Only unmanaged resources can be disposed.
        /// </summary>
        /// <param name="disposing"></param>
        private void Dispose(Boolean disposing)
        {
            // Only the managed timer is held, so a finalizer-driven call has nothing to release.
            if (!disposing)
            {
                return;
            }

            lock (_syncRoot)
            {
                if (_attemptTimer != null)
                {
                    _attemptTimer.Dispose();
                    _attemptTimer = null;
                }
            }
        }

        #endregion

        /// <summary>
        /// Hooks every recogniser's Recognised and NotSupported events and the detector
        /// connection's EndOfConnection; data.Detector must be a FrameDeviceBase, or the cast
        /// throws InvalidCastException.
        /// </summary>
        private void SubscribeToEvents()
        {
            if (State == null)
            {
                return;
            }

            DeviceDetectorStateData data = State.Param;

            if (data == null)
            {
                return;
            }

            global::System.Collections.ObjectModel.ReadOnlyCollection<IDeviceRecogniser> recognisers = data.Recognisers;

            if (recognisers == null)
            {
                return;
            }

            foreach (IDeviceRecogniser recogniser in recognisers)
            {
                recogniser.Recognised += OnRecognised;
                recogniser.NotSupported += OnNotSupported;
            }

            ((FrameDeviceBase)data.Detector).Connection.EndOfConnection += OnEndOfConnection;
        }

        /// <summary>
        /// Internal so states can call it; it detaches from the recognisers and connection held by
        /// the current state's data, which the handlers below keep passing from state to state.
        /// </summary>
        internal void UnsubscribeFromEvents()
        {
            if (State == null)
            {
                return;
            }

            DeviceDetectorStateData data = State.Param;

            if (data == null)
            {
                return;
            }

            global::System.Collections.ObjectModel.ReadOnlyCollection<IDeviceRecogniser> recognisers = data.Recognisers;

            if (recognisers == null)
            {
                return;
            }

            ((FrameDeviceBase)data.Detector).Connection.EndOfConnection -= OnEndOfConnection;

            foreach (IDeviceRecogniser recogniser in recognisers)
            {
                recogniser.Recognised -= OnRecognised;
                recogniser.NotSupported -= OnNotSupported;
            }
        }

        // ReSharper disable UnusedMember.Local
        private void OnEndOfConnection(Boolean unexpected)
        // ReSharper restore UnusedMember.Local
        {
            // An expected end of connection causes no transition.
            if (!unexpected)
            {
                return;
            }

            lock (_syncRoot)
            {
                DeviceDetectorState state = State;

                // Stays null when there is no current state, so the new state then starts without
                // data.
                DeviceDetectorStateData param = null;

                if (state != null)
                {
                    param = state.Param;
                }

                Change(new UnexpectedEndOfConnectionState(), param);
            }
        }

        // ReSharper disable UnusedMember.Local
        private void OnRecognised(IDeviceInfo deviceInfo)
        // ReSharper restore UnusedMember.Local
        {
            lock (_syncRoot)
            {
                // Assumes a current state with data; the recognised device info is written onto
                // the shared data object, which DetectedState then receives unchanged.
                DeviceDetectorStateData data = State.Param;
                data.DeviceInfo = deviceInfo;
                Change(new DetectedState(), State.Param);
            }
        }

        // ReSharper disable UnusedMember.Local
        private void OnNotSupported(IDeviceInfo deviceInfo)
        // ReSharper restore UnusedMember.Local
        {
            lock (_syncRoot)
            {
                // The deviceInfo argument is not stored; NotSupportedState gets the current data
                // as it is.
                Change(new NotSupportedState(), State.Param);
            }
        }

        // ReSharper disable UnusedMember.Local
        private void OnAttemptTimeout()
        // ReSharper restore UnusedMember.Local
        {
            lock (_syncRoot)
            {
                // A timer already stopped or released, or a machine with no state, has nothing to time out.
                if (State == null || _attemptTimer == null)
                {
                    return;
                }

                // Stopping first disposes the timer and clears the field, so a later callback
                // finds it null and returns before the transition to AttemptTimeoutState.
                StopAttemptTimer();
                Change(new AttemptTimeoutState(), State.Param);
            }
        }

        // ReSharper disable UnusedMember.Local
        private static void AttemptExpired(Object state)
        // ReSharper restore UnusedMember.Local
        {
            // The state object is the context passed to the Timer constructor, which lets this
            // static callback reach the instance.
            if (state == null)
            {
                return;
            }

            DeviceDetectorContext deviceDetectorContext = (DeviceDetectorContext)state;
            deviceDetectorContext.OnAttemptTimeout();
        }

    }
}
