using System;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.RealtimeConfig.Workflow
{
    /// <summary>
    /// CorrectionsSettingsWorkflowState that represent the NTRIP settings are being retrieved
    /// </summary>
    public class CorrectionSettingsWorkflowGetNTRIPSourceState : CorrectionSettingsWorkflowState
    {
        /// <summary>
        /// OVerride Change for CorrectionsSettingsWorkflowState
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public override CorrectionSettingsWorkflowState Change(CorrectionSettingsWorkflowContext context)
        {
            // Returning null means no state change is requested from this state.
            return null;
        }

        /// <summary>
        /// Override OnChanging for CorrectionsSettingsWorkflowState
        /// </summary>
        /// <param name="newState"></param>
        public override void OnChanging(CorrectionSettingsWorkflowState newState)
        {
            // From this state, the only allowed transition is to the edit state. Any other target
            // throws, which blocks transitions the workflow does not allow.
            if (!(newState is CorrectionSettingsWorkflowEditState))
            {
                throw new InvalidOperationException();
            }
        }
    }
}
