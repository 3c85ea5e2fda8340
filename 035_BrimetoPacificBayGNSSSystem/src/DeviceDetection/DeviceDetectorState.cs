/*
 * Base for every detection state: Change does the state's work when the state is entered, and
 * Param carries the shared DeviceDetectorStateData that each state hands to the next through
 * context.Change. OnFinished does nothing unless overridden.
 */
using Brimeto.Logging;
using Brimeto.PacificBay.GNSS.System.Core;

namespace Brimeto.PacificBay.GNSS.System.DeviceDetection
{
    /// <summary>
    /// Abstract base class for detector state
    /// </summary>
    public abstract class DeviceDetectorState
    {
        #region Public properties

        public abstract void Change(IDeviceDetectorContext context);

        public DeviceDetectorStateData Param { get; set; }

        #endregion

        #region Constructors

        public DeviceDetectorState()
        {

        }

        public DeviceDetectorState(DeviceDetectorStateData stateData)
        {
            Param = stateData;
        }

        #endregion

        #region Virtual methods

        public virtual void OnFinished()
        {
        }
        #endregion
    }
}
