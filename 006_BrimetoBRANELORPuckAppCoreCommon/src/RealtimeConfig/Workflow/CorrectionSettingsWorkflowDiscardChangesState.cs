/*
 * Ends an edit without saving. It leaves the data model and stored settings alone and hands the
 * workflow straight on to Initial or Display, chosen by the exiting flag.
 */
using System;
using Brimeto.PacificBay.Core;
using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.RealtimeConfig.Workflow
{
    public class CorrectionSettingsWorkflowDiscardChangesState : CorrectionSettingsWorkflowState
    {
        /// <summary>
        /// Set once by the constructor. True leads to Initial and false leads back to Display.
        /// </summary>
        bool exiting = false;

        public CorrectionSettingsWorkflowDiscardChangesState(bool exiting)
        {
            this.exiting = exiting;
        }

        public override CorrectionSettingsWorkflowState Change(CorrectionSettingsWorkflowContext context)
        {
            ///go back to initial if exiting
            if (exiting)
            {
                // The context checks the returned state through OnChanging below, then enters it
                // after publishing this state.
                return new CorrectionSettingsWorkflowInitialState();
            }
            else
            {
                return new CorrectionSettingsWorkflowDisplayState();
            }
        }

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
