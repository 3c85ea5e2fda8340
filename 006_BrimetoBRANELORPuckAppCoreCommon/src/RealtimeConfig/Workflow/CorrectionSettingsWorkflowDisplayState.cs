/*
 * Shows the saved settings. Entering rebuilds the data model from the settings manager, and only
 * Edit or Initial may follow.
 */
using System;
using Brimeto.GNSSDirect;
using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.RealtimeConfig.Workflow
{
    public class CorrectionSettingsWorkflowDisplayState : CorrectionSettingsWorkflowState
    {
        public override CorrectionSettingsWorkflowState Change(CorrectionSettingsWorkflowContext context)
        {
            // This runs on every entry, so after Store or Discard the model is rebuilt from what
            // the manager holds at that time.
            context.SetDataModel(new CorrectionsDataModel(new RealtimeSettings(context.SettingsManager.RealtimeSettings)));
            return null;
        }

        public override void OnChanging(CorrectionSettingsWorkflowState newState)
        {
            if (!(newState is CorrectionSettingsWorkflowEditState) && !(newState is CorrectionSettingsWorkflowInitialState))
            {
                throw new InvalidOperationException();
            }
        }
    }
}
