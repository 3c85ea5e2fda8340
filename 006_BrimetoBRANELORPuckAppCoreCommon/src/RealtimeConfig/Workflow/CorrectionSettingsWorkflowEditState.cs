/*
 * Marks an edit in progress. Entering changes nothing, so the data model built by Display stays in
 * place, and only Store, Discard or GetNTRIPSource may follow.
 */
using System;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.RealtimeConfig.Workflow {
    public class CorrectionSettingsWorkflowEditState : CorrectionSettingsWorkflowState {
        public override CorrectionSettingsWorkflowState Change(CorrectionSettingsWorkflowContext context)
        {
            // Null keeps the workflow here.
            return null;
        }

        public override void OnChanging(CorrectionSettingsWorkflowState newState)
        {
            if (!(newState is CorrectionSettingsWorkflowStoreChangesState) && (!(newState is CorrectionSettingsWorkflowDiscardChangesState)) && (!(newState is CorrectionSettingsWorkflowGetNTRIPSourceState)))
            {
                throw new InvalidOperationException();
            }
        }
    }
}
