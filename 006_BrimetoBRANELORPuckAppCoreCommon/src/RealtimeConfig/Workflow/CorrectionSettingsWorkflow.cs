using Brimeto.PacificBay.Core;
using Brimeto.Logging;
using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.RealtimeConfig.Workflow
{
    /// <summary>
    /// Facade over a CorrectionSettingsWorkflowContext: each ChangeTo method hands a fresh state
    /// object to the context, and ContextChanged mirrors every state actually entered into State
    /// and raises the matching event.
    /// </summary>
    public class CorrectionSettingsWorkflow
    {
        #region Properties

        CorrectionSettingsWorkflowContext context = null;

        public CorrectionsDataModel DataModel
        {
            get
            {
                // Null outside Display and Edit paths: the Initial state clears the model, and
                // only the Display state loads one from the stored settings.
                return this.context.DataModel;
            }
        }

        public enum CurrentState
        {
            Initial,
            Display,
            Edit,
            GetNTRIPSource,
            StoreChanges,
            DiscardChanges,
            /// <summary>
            /// The workflow enters none of these; the corrections screen's model names them.
            /// </summary>
            ENTER_EDIT_SETTINGS,
            EXIT_EDIT_SETTINGS
        };

        public CurrentState State { get; private set; }

        ///Internal
        private CorrectionSettingsWorkflowContext Context
        {
            get { return context; }
            set { context = value; }
        }

        #endregion

        #region Constructor
        /// <summary>
        /// The handler is attached before the first Change, so the initial state entered by the
        /// constructor already updates State and raises InitialStateEntered.
        /// </summary>
        public CorrectionSettingsWorkflow(IAppSettingsManager settingsManager)
        {
            CorrectionSettingsWorkflowContext ctx = new CorrectionSettingsWorkflowContext(settingsManager);
            ctx.StateChanged += this.ContextChanged;
            Context = ctx;
            // The context starts with no state, so this first change skips the leaving-state
            // checks.
            ChangeToInitial();
        }

        #endregion

        #region Methods
        /// <summary>
        /// change state to initial, causes workflow to initiate the correct state first
        /// </summary>
        public void ChangeToInitial()
        {
            ILogger logger = Log.Instance<CorrectionSettingsWorkflow>(this);
            logger.Info("ChangeToInitial");

            if (Context != null)
            {
                this.Context.Change(new CorrectionSettingsWorkflowInitialState());
            }
        }

        /// <summary>
        /// change state to display correction settings info, causes workflow to initiate the correct state first
        /// </summary>
        public void ChangeToDisplay()
        {
            ILogger logger = Log.Instance<CorrectionSettingsWorkflow>(this);
            logger.Info("ChangeToDisplay");

            if (Context != null)
            {
                this.Context.Change(new CorrectionSettingsWorkflowDisplayState());
            }
        }

        /// <summary>
        /// change state to edit a settings, causes workflow to initiate the correct state first
        /// </summary>
        public void ChangeToEdit()
        {
            ILogger logger = Log.Instance<CorrectionSettingsWorkflow>(this);
            logger.Info("ChangeToEdit");

            if (Context != null)
            {
                this.Context.Change(new CorrectionSettingsWorkflowEditState());
            }
        }

        /// <summary>
        /// change state to get ntrip information, causes workflow to initiate the correct state first
        /// </summary>
        public void ChangeToGetNTRIPSource()
        {
            ILogger logger = Log.Instance<CorrectionSettingsWorkflow>(this);
            logger.Info("ChangeToGetNTRIPSource");

            if (Context != null)
            {
                this.Context.Change(new CorrectionSettingsWorkflowGetNTRIPSourceState());
            }
        }

        /// <summary>
        /// change state to storechanges, causes workflow to initiate the correct state first
        /// </summary>
        public void ChangeToStoreChanges(bool exiting)
        {
            ILogger logger = Log.Instance<CorrectionSettingsWorkflow>(this);
            logger.Info("ChangeToStoreChanges");

            if (Context != null)
            {
                this.Context.Change(new CorrectionSettingsWorkflowStoreChangesState(exiting));
            }
        }

        /// <summary>
        /// change state to discardchanges, causes workflow to initiate the correct state first
        /// </summary>
        public void ChangeToDiscardChanges(bool exiting)
        {
            ILogger logger = Log.Instance<CorrectionSettingsWorkflow>(this);
            logger.Info("ChangeToDiscardChanges");

            if (Context != null)
            {
                this.Context.Change(new CorrectionSettingsWorkflowDiscardChangesState(exiting));
            }
        }

        #endregion


        #region Change Event

        /// <summary>
        /// Runs once per state entered, including chained ones: storing without exiting reports
        /// StoreChanges and then Display, so listeners see the transient state before the settled
        /// one.
        /// </summary>
        void ContextChanged(CorrectionSettingsWorkflowState obj)
        {
            ILogger logger;
            logger = Log.Instance<CorrectionSettingsWorkflow>(this);
            // Throws if obj is null; the context never publishes a null state, because Change
            // returns early on null.
            logger.InfoFormat("State changed to {0}", obj.GetType().Name);

            // A state type not listed here leaves State unchanged and raises no event.
            var newState = obj as CorrectionSettingsWorkflowInitialState;
            if (newState != null)
            {
                this.State = CurrentState.Initial;
                InitialStateEntered.Publish();
                return;
            }
            var newDisplayState = (obj as CorrectionSettingsWorkflowDisplayState);
            if (newDisplayState != null)
            {
                this.State = CurrentState.Display;
                DisplayStateEntered.Publish();
                return;
            }
            var newEditState = (obj as CorrectionSettingsWorkflowEditState);
            if (newEditState != null)
            {
                this.State = CurrentState.Edit;
                EditStateEntered.Publish();
                return;
            }
            var newGetNTRIPSourceState = (obj as CorrectionSettingsWorkflowGetNTRIPSourceState);
            if (newGetNTRIPSourceState != null)
            {
                State = CurrentState.GetNTRIPSource;
                GetNTRIPSourceStateEntered.Publish();
                return;
            }
            var newStoreChangesState = (obj as CorrectionSettingsWorkflowStoreChangesState);
            if (newStoreChangesState != null)
            {
                State = CurrentState.StoreChanges;
                StoreChangesStateEntered.Publish();
                return;
            }
            var newDiscardChangesState = (obj as CorrectionSettingsWorkflowDiscardChangesState);
            if (newDiscardChangesState != null)
            {
                State = CurrentState.DiscardChanges;
                DiscardChangesStateEntered.Publish();
                return;
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Event used when the 'Initial' state is entered
        /// </summary>
        public event ProtectedEventHandler InitialStateEntered;

        /// <summary>
        /// Event used when the 'Display' state is entered
        /// </summary>
        public event ProtectedEventHandler DisplayStateEntered;

        /// <summary>
        /// Event used when the 'Edit' state is entered
        /// </summary>
        public event ProtectedEventHandler EditStateEntered;

        /// <summary>
        /// Event used when the 'GetNTRIPSource' state is entered
        /// </summary>
        public event ProtectedEventHandler GetNTRIPSourceStateEntered;

        /// <summary>
        /// Event used when the 'StoreChanges' state is entered
        /// </summary>
        public event ProtectedEventHandler StoreChangesStateEntered;

        /// <summary>
        /// Event used when the 'DiscardChanges' state is entered
        /// </summary>
        public event ProtectedEventHandler DiscardChangesStateEntered;

        #endregion
    }
}
