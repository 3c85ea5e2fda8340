/*
 * Holds the workflow before and after the settings screen. Entering drops the data model, and only
 * Display may follow.
 */
using System;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.RealtimeConfig.Workflow
{
    public class CorrectionSettingsWorkflowInitialState : CorrectionSettingsWorkflowState
    {
        public override CorrectionSettingsWorkflowState Change(CorrectionSettingsWorkflowContext context)
        {
            // This clearing also follows Store or Discard with exiting true.
            context.SetDataModel(null);
            return null;
        }

        public override void OnChanging(CorrectionSettingsWorkflowState newState)
        {
            if (!(newState is CorrectionSettingsWorkflowDisplayState))
            {
                throw new InvalidOperationException();
            }
        }
    }
}
