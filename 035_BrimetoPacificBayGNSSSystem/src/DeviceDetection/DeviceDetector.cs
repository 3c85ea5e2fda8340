using Brimeto.PacificBay.GNSS.System.Core;

namespace Brimeto.PacificBay.GNSS.System.DeviceDetection
{
    /// <summary>
    /// The basic device detector.
    /// </summary>
    public class DeviceDetector : DeviceDetectorBase
    {
        public DeviceDetector()
        {
        }

        /// <summary>
        /// Really start detecting now. We have setup everything and will start the
        /// detector state machine.
        /// </summary>
        /// <remarks>
        /// This is called on the work queue which is relevant since the worker queue will
        /// not be changing state or processing commands while this method is running. We
        /// can configure our detector safely.
        /// </remarks>
        protected override void OnStart()
        {
            // The state machine must exist before base.OnStart resumes the connection, or early
            // data would have nowhere to go.
            StartStateMachine(new StartDetectionState());
            base.OnStart();
        }
    }
}
