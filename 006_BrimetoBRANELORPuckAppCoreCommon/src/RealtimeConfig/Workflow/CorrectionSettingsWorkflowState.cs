namespace Brimeto.BRANELOR.PuckApp.Core.Common.RealtimeConfig.Workflow
{    
    /// <summary>
    /// Base class for Corrections Settings States.
    /// </summary>
    public abstract class CorrectionSettingsWorkflowState
    {
        /// <summary>
        /// Leave the corrections settings state.
        /// </summary>
        /// <param name="context">Context associated with the corrections settings workflow.</param>
        /// <returns>The new corrections settings state if a change is needed or null if no state change is needed.</returns>
        public abstract CorrectionSettingsWorkflowState Change(CorrectionSettingsWorkflowContext context);

        /// <summary>
        /// Perform the deactivation.
        /// </summary>
        /// <param name="newState"></param>
        public abstract void OnChanging(CorrectionSettingsWorkflowState newState);
    }
}
