using Brimeto.Logging;

namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX
{
    /// <summary>
    /// This state handles attempt timeouts during the boot sequence.
    /// </summary>
    internal sealed class UBXAttemptTimeoutState : UBXBootManagerState
    {
        #region Method

        /// <summary>
        /// Transits the current state to the appropriate state.
        /// </summary>
        public override void Change()
        {
            Log.Instance<UBXAttemptTimeoutState>(this).Debug("[UBXAttemptTimeoutState] Start");
            // The same Param goes back to the start state, so the next attempt runs with unchanged
            // input.
            Log.Instance<UBXAttemptTimeoutState>(this).Debug("[UBXAttemptTimeoutState] Stop");

            // Go back to the boot start state
            Context.Change(new UBXBootStartState(), Param);
        }
        #endregion
    } // End of class UBXAttemptTimeoutState
} // End of namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX
