using System;
using Brimeto.PacificBay.Core;
using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.RealtimeConfig.Workflow
{
    /// <summary>
    /// Stores the current workflow state
    /// </summary>
    public class CorrectionSettingsWorkflowContext
    {
        #region Events

        /// <summary>
        /// Event used to track state changes
        /// </summary>
        public event ProtectedEventHandler<CorrectionSettingsWorkflowState> StateChanged;

        #endregion

        #region Properties

        private IAppSettingsManager settingsManager;
        private CorrectionSettingsWorkflowState state;
        private CorrectionsDataModel dataModel;

        public IAppSettingsManager SettingsManager
        {
            get { return settingsManager; }
            private set { settingsManager = value; }
        }

        public CorrectionSettingsWorkflowState State
        {
            get { return state; }
            private set { state = value; }
        }

        public CorrectionsDataModel DataModel
        {
            get { return dataModel; }
            private set { dataModel = value; }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Intitialized context with null state
        /// </summary>
        public CorrectionSettingsWorkflowContext(IAppSettingsManager settingsManager)
        {
            SettingsManager = settingsManager;
            State = null;
            DataModel = null;
        }

        #endregion

        #region Change State
        public void SetDataModel(CorrectionsDataModel dataModel)
        {
            DataModel = dataModel;
        }

        /// <summary>
        /// A transition is rejected by throwing InvalidOperationException when the new state has
        /// the same type as the current one, or when the old state's OnChanging does not allow it.
        /// </summary>
        public void Change(CorrectionSettingsWorkflowState newState)
        {
            var oldState = State;                           // Store previous state for future comparison
            // State is assigned only after validation, so a rejected transition leaves the
            // current state in place.
            // Passing null leaves the context with no state, and the next change then skips all
            // transition checks.
            if (newState == null) { State = null; return; } // Sanity check


            if (oldState != null)
            {
                if (oldState.GetType() == newState.GetType())
                {
                    throw new InvalidOperationException(); // Can't change to the same state type!
                }

                oldState.OnChanging(newState);             // Notify state it's leaving
            }

            State = newState;                               // Update to new state 

            // The new state's Change runs before listeners are told, so data-model updates made in
            // Change are visible when StateChanged fires.
            var nextState = newState.Change(this);          // Initialize new state

            // Publishing happens before following a chained state, so listeners see each state in
            // the order it was entered.
            StateChanged.Publish(newState);                 // Notify listeners the state has changed    

            if (nextState != null)                          // Initialize the next state?
            {
                // Recursive call; the chained state is validated against newState's OnChanging
                // like any other transition.
                Change(nextState);
            }
        }

        #endregion
    }
}
