/*
 * Defines the detection result codes and the contract of a detector. A detector takes recognisers
 * through InstallRecogniser, runs against the connection passed to Start, forwards basic data
 * through BasicDataReceived, and reports the outcome as a DeviceDetectionResult with device
 * information through DetectionCompleted.
 */
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Device.Framework.Basic;
using Brimeto.PacificBay.GNSS.System.Core;

namespace Brimeto.PacificBay.GNSS.System.DeviceDetection
{
    public enum DeviceDetectionResult
    {
        Detected,
        NotDetected,
        NotSupported,
        FirmwareCheckFailed,
        Aborted
    }

    public interface IDeviceDetector
    {
        #region Events
        event ProtectedEventHandler<IBasicReceivedData> BasicDataReceived;

        event ProtectedEventHandler<DeviceDetectionResult, IDeviceInfo> DetectionCompleted;
        #endregion

        void InstallRecogniser(IDeviceRecogniser recogniser);
        void RemoveAllRecognisers();

        void Start(IConnection connection);
    }
}
