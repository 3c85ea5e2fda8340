/*
 * Defines the shared context of a detection state machine. It holds the current
 * DeviceDetectorState, a Change method that moves to a new state with accompanying
 * DeviceDetectorStateData, and an attempt timer that is started with a timeout period and stopped
 * explicitly. Each Publish method is paired by name with one of the five events, all of which
 * carry an IDeviceInfo. The context is disposable, so its owner ends its lifetime with Dispose.
 */
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.GNSS.System.Core;

namespace Brimeto.PacificBay.GNSS.System.DeviceDetection
{
    /// <summary>
    /// Runtime-only details of the Device Detection operation.
    /// All members must be accessed via the IDetectorContext interface.
    /// </summary>
    public interface IDeviceDetectorContext : global::System.IDisposable
    {
        #region Events
        event ProtectedEventHandler<IDeviceInfo> Detected;

        event ProtectedEventHandler<IDeviceInfo> NotDetected;

        event ProtectedEventHandler<IDeviceInfo> NotSupported;

        event ProtectedEventHandler<IDeviceInfo> FailedFirmwareCheck;

        event ProtectedEventHandler<IDeviceInfo> Aborted;
        #endregion

        DeviceDetectorState State { get; set; }

        void Change(DeviceDetectorState newState,
                    DeviceDetectorStateData param);

        void PublishDetected(IDeviceInfo deviceInfo);

        void PublishNotDetected(IDeviceInfo deviceInfo);

        void PublishNotSupported(IDeviceInfo deviceInfo);

        void PublishFailedFirmwareCheck(IDeviceInfo deviceInfo);

        void PublishAborted(IDeviceInfo deviceInfo);

        void StartAttemptTimer(int timeoutPeriod);

        void StopAttemptTimer();
    }
}
