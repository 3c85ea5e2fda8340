/*
 * Holds the data shared by all detection states: the detector, its work queue, a snapshot of the
 * recogniser list, the device info being built up and the attempt budget. StartStateMachine builds
 * one instance, and each transition passes that same instance on, so AttemptsRemaining counts down
 * across states.
 */
using System;
using System.Collections.ObjectModel;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.GNSS.System.Core;

namespace Brimeto.PacificBay.GNSS.System.DeviceDetection
{
    /// <summary>
    /// State data passed between states
    /// </summary>
    public class DeviceDetectorStateData
    {
        // maximum number of attempts until the detector stops.
        // Could make this dynamic or configurable, but we don't need that right now
        const int _maxAttempts = 3;

        /// <summary>
        /// Read once at construction; BeginAttemptState checks the live connection's CanSendData
        /// instead of this copy.
        /// </summary>
        public bool ConnectionCanSendData
        {
            get; 
            private set;
        }
        public DeviceDetectorBase Detector
        {
            get;
            private set;
        }
        public IWorkQueue WorkQueue
        {
            get;
            private set;
        }
        public ReadOnlyCollection<IDeviceRecogniser> Recognisers
        {
            get;
            private set;
        }
        public IDeviceRecogniser CurrentRecogniser
        {
            get;
            private set;
        }
        /// <summary>
        /// Starts at _maxAttempts, so three, and AttemptTimeoutState lowers it by one on each
        /// timeout.
        /// </summary>
        public int AttemptsRemaining
        {
            get;
            set;
        }
        public IDeviceInfo DeviceInfo
        {
            get;
            set;
        }
        
        public DeviceDetectorStateData(
            DeviceDetectorBase detector,
            IWorkQueue workQueue,
            ReadOnlyCollection<IDeviceRecogniser> recognisers)
        {
            // A null detector also throws a NullReferenceException on this same line, from the
            // dereference.
            if (detector.Connection == null)
            {
                throw new NullReferenceException();
            }

            ConnectionCanSendData = detector.Connection.CanSendData;
            Detector = detector;
            WorkQueue = workQueue;
            Recognisers = recognisers;
            DeviceInfo = new DeviceInfo();
            AttemptsRemaining = _maxAttempts;
            // Nothing in this class sets it again, because its setter is private.
            CurrentRecogniser = null;
        }
    }
}
