using Brimeto.Logging;

namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX
{
    /// <summary>
    /// This state of the boot manager represents when a receiver has failed to successfully boot.
    /// </summary>
    internal sealed class UBXBootFailedState : UBXBootManagerState
    {
        #region Method

        /// <summary>
        /// Transits the current state to the appropriate state.
        /// </summary>
        public override void Change()
        {
            // Publish failed event
            Log.Instance<UBXBootFailedState>(this).Debug("[UBXBootFailedState] Start");
            // Reporting the failure is all this state does. It never changes to another state, so
            // the boot sequence ends here.
            Context.PublishBootFailed();
            Log.Instance<UBXBootFailedState>(this).Debug("[UBXBootFailedState] Stop");
        }
        #endregion
    } // End of class UBXBootFailedState
} // End of namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX
