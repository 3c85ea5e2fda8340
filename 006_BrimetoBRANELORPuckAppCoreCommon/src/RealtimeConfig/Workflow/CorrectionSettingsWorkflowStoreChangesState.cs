/*
 * Commits the edits. Entering writes the data model's settings back to the settings manager, then
 * moves on to Initial or Display according to the exiting flag.
 */
using System;
using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.RealtimeConfig.Workflow
{
    public class CorrectionSettingsWorkflowStoreChangesState : CorrectionSettingsWorkflowState
    {
        bool exiting = false;

        public CorrectionSettingsWorkflowStoreChangesState(bool exiting)
        {
            this.exiting = exiting;
        }

        public override CorrectionSettingsWorkflowState Change(CorrectionSettingsWorkflowContext context)
        {
            // Needs the data model that Display set. Edit is the only state whose check accepts
            // this one, and Edit keeps that model.
            context.SettingsManager.RealtimeSettings = context.DataModel.Settings;
            if (exiting)
            {
                return new CorrectionSettingsWorkflowInitialState();
            }
            else
            {
                return new CorrectionSettingsWorkflowDisplayState();
            }
        }

        /// <summary>
        /// The chained step always passes this check. It matters when a change is asked for while
        /// this state is current, such as from a StateChanged handler, which runs before the
        /// chained step.
        /// </summary>
        public override void OnChanging(CorrectionSettingsWorkflowState newState)
        {
            if (this.exiting)
            {
                if (!(newState is CorrectionSettingsWorkflowInitialState))
                {
                    throw new InvalidOperationException();
                }
            }
            else
            {
                if (!(newState is CorrectionSettingsWorkflowDisplayState))
                {
                    throw new InvalidOperationException();
                }
            }
        }
    }
}
