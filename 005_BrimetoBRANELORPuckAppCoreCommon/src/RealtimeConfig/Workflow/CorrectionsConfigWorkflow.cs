/*
 * Drives editing of real-time correction settings as a state machine: load the stored settings,
 * edit them, then store or discard them. CorrectionSettingsWorkflowContext holds the current
 * state, the settings manager and the working CorrectionsDataModel. Its Change method lets the
 * state being left veto the move, runs the new state's entry action, publishes StateChanged and
 * then follows any next state that action returns. CorrectionSettingsWorkflow creates state
 * objects for its ChangeTo calls and maps each published state to CurrentState and a per-state
 * event.
 */
using System;
using Brimeto.GNSSDirect;
using Log = Brimeto.Logging.Log;
using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;
using Brimeto.PacificBay.Core;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.RealtimeConfig.Workflow
{
    public class CorrectionSettingsWorkflowContext
    {
        public event ProtectedEventHandler<CorrectionSettingsWorkflowState> StateChanged;
        public IAppSettingsManager SettingsManager { get; private set; }
        public CorrectionSettingsWorkflowState State { get; private set; }
        public CorrectionsDataModel DataModel { get; private set; }

        public CorrectionSettingsWorkflowContext(IAppSettingsManager settingsManager)
        {
            SettingsManager = settingsManager;
            State = null;
            DataModel = null;
        }

        public void SetDataModel(CorrectionsDataModel dataModel)
        {
            DataModel = dataModel;
        }

        /// <summary>
        /// Example: from Edit, a store without exiting goes like this. Edit approves StoreChanges,
        /// StoreChanges writes the model's settings to the manager and returns Display, and
        /// StoreChanges is published. The recursive call then has StoreChanges approve Display,
        /// Display reloads the model from the manager, and Display is published.
        /// </summary>
        public void Change(CorrectionSettingsWorkflowState newState)
        {
            // Get the current state
            var oldState = State;
            // Replaced before any check, so a null argument clears the state without calling
            // OnChanging or publishing anything.
            State = newState;

            // Must be set, so get out
            if (newState == null)
                return;
            
            // Example: calling ChangeToInitial while already in Initial throws here, before any
            // entry action runs.
            if (oldState != null && oldState.GetType() == newState.GetType())
            {
                // Trying to set the same state
                throw new InvalidOperationException();
            }

            if (oldState != null)
            {
                // Call the override method.  Use the old state, because the state was already set to the
                // new one so the "changing" override will not get properly signaled.
                oldState.OnChanging(newState);
            }

            // Let the state do whatever it wants upon entering, and return it's next state
            CorrectionSettingsWorkflowState nextState = newState.Change(this);

            // Indicate the new state 
            StateChanged.Publish(newState);

            // If need to proceed to another state
            if (nextState != null)
            {
                // Recursion comes after publishing, so subscribers receive chained states in
                // order. The chain ends when an entry action returns null, as Initial, Display,
                // Edit and GetNTRIPSource do.
                Change(nextState);
            }
        }
    }

    /// <summary>
    /// Which moves are legal is decided by the state classes, so an illegal ChangeTo call surfaces
    /// as InvalidOperationException from the context.
    /// </summary>
    public class CorrectionSettingsWorkflow
    {
        public event ProtectedEventHandler InitialStateEntered;
        public event ProtectedEventHandler DisplayStateEntered;
        public event ProtectedEventHandler EditStateEntered;
        public event ProtectedEventHandler GetNTRIPSourceStateEntered;
        public event ProtectedEventHandler StoreChangesStateEntered;
        public event ProtectedEventHandler DiscardChangesStateEntered;

        public enum CurrentState
        {
            Initial,
            Display,
            Edit,
            GetNTRIPSource,
            StoreChanges,
            DiscardChanges
        }

        public CorrectionsDataModel DataModel
        {
            get { return Context.DataModel; }
        }
        public CurrentState State { get; private set; }
        CorrectionSettingsWorkflowContext Context { get; set; }

        /// <summary>
        /// Subscribes before the first transition, so the move into Initial already sets State to
        /// Initial.
        /// </summary>
        public CorrectionSettingsWorkflow(IAppSettingsManager settingsManager)
        {
            var ctx = new CorrectionSettingsWorkflowContext(settingsManager);
            ctx.StateChanged += OnStateChanged;
            Context = ctx;

            ChangeToInitial();
        }

        /// <summary>
        /// Manual state transitions
        /// </summary>
        public void ChangeToInitial()
        {
            Log.Instance<CorrectionSettingsWorkflow>(this).Info("Changing to Initial State");
            if (Context != null)
                Context.Change(new CorrectionSettingsWorkflowInitialState());
        }

        public void ChangeToDisplay()
        {
            Log.Instance<CorrectionSettingsWorkflow>(this).Info("Changing to Display State");
            if (Context != null)
                Context.Change(new CorrectionSettingsWorkflowDisplayState());
        }

        public void ChangeToEdit()
        {
            Log.Instance<CorrectionSettingsWorkflow>(this).Info("Changing to Edit State");
            if (Context != null)
                Context.Change(new CorrectionSettingsWorkflowEditState());
        }

        public void ChangeToGetNTRIPSource()
        {
            Log.Instance<CorrectionSettingsWorkflow>(this).Info("Changing to NTRIP State");
            if (Context != null)
                Context.Change(new CorrectionSettingsWorkflowGetNTRIPSourceState());
        }

        /// <summary>
        /// exiting picks where the flow ends after saving: true clears the model through Initial,
        /// and false reloads it through Display.
        /// </summary>
        public void ChangeToStoreChanges(bool exiting)
        {
            Log.Instance<CorrectionSettingsWorkflow>(this).Info("Changing to Store Changes State");
            if (Context != null)
                Context.Change(new CorrectionSettingsWorkflowStoreChangesState(exiting));
        }

        public void ChangeToDiscardChanges(bool exiting)
        {
            Log.Instance<CorrectionSettingsWorkflow>(this).Info("Changing to Discard Changes State");
            if (Context != null)
                Context.Change(new CorrectionSettingsWorkflowDiscardChangesState(exiting));
        }

        /// <summary>
        /// Runs once for each state the context passes through. A single store or discard call
        /// therefore raises two events: the store or discard event first, then Initial or Display.
        /// </summary>
        void OnStateChanged(CorrectionSettingsWorkflowState state)
        {
            Log.Instance<CorrectionSettingsWorkflow>(this).InfoFormat("OnStateChanged entered. New state: {0}", state.GetType().Name);

            // determine what type of state we are
            if (state is CorrectionSettingsWorkflowInitialState)
            {
                State = CurrentState.Initial;
                InitialStateEntered.Publish();
            }
            else if (state is CorrectionSettingsWorkflowDisplayState)
            {
                State = CurrentState.Display;
                DisplayStateEntered.Publish();
            }
            else if (state is CorrectionSettingsWorkflowEditState)
            {
                State = CurrentState.Edit;
                EditStateEntered.Publish();
            }
            else if (state is CorrectionSettingsWorkflowGetNTRIPSourceState)
            {
                State = CurrentState.GetNTRIPSource;
                GetNTRIPSourceStateEntered.Publish();
            }
            else if (state is CorrectionSettingsWorkflowStoreChangesState)
            {
                State = CurrentState.StoreChanges;
                StoreChangesStateEntered.Publish();
            }
            else if (state is CorrectionSettingsWorkflowDiscardChangesState)
            {
                State = CurrentState.DiscardChanges;
                DiscardChangesStateEntered.Publish();
            }
        }
    }

    /// <summary>
    /// Change is a state's entry action and may return a follow-on state. OnChanging is called on
    /// the state being left, and it vetoes a move by throwing.
    /// </summary>
    public abstract class CorrectionSettingsWorkflowState
    {
        /// <summary>
        /// Gets the new state upon entering
        /// </summary>
        /// <returns>Null value will not cause anymore state changing.</returns>
        public abstract CorrectionSettingsWorkflowState Change(CorrectionSettingsWorkflowContext context);
        public abstract void OnChanging(CorrectionSettingsWorkflowState newState);
    }

    public class CorrectionSettingsWorkflowInitialState : CorrectionSettingsWorkflowState
    {
        /// <summary>
        /// With the model cleared, no edited values survive an exit; the next Display builds a new
        /// one.
        /// </summary>
        public override CorrectionSettingsWorkflowState Change(CorrectionSettingsWorkflowContext context)
        {
            // The data model is reset on entering the initial state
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

    public class CorrectionSettingsWorkflowDisplayState : CorrectionSettingsWorkflowState
    {
        /// <summary>
        /// Gets the new state upon entering
        /// </summary>
        /// <returns>Null value will not cause anymore state changing.</returns>
        public override CorrectionSettingsWorkflowState Change(CorrectionSettingsWorkflowContext context)
        {
            // The data model is loaded from the stored settings
            context.SetDataModel(new CorrectionsDataModel(new RealtimeSettings(context.SettingsManager.RealtimeSettings)));

            // The model works on a new RealtimeSettings object built from the manager's value, not
            // on the manager's own object. StoreChanges later assigns the model's object back to
            // the manager.
            return null;
        }

        /// <summary>
        /// Storing or discarding straight from Display, without entering Edit first, throws.
        /// </summary>
        public override void OnChanging(CorrectionSettingsWorkflowState newState)
        {
            if (!(newState is CorrectionSettingsWorkflowEditState) &&
                !(newState is CorrectionSettingsWorkflowInitialState))
            {
                throw new InvalidOperationException();
            }
        }
    }

    public class CorrectionSettingsWorkflowEditState : CorrectionSettingsWorkflowState
    {
        public override CorrectionSettingsWorkflowState Change(CorrectionSettingsWorkflowContext context)
        {
            return null; // valid state to stay in
        }

        /// <summary>
        /// Edit can end only by storing, discarding or fetching an NTRIP source; going straight
        /// back to Display or Initial throws.
        /// </summary>
        public override void OnChanging(CorrectionSettingsWorkflowState newState)
        {
            if (!(newState is CorrectionSettingsWorkflowStoreChangesState) &&
                !(newState is CorrectionSettingsWorkflowDiscardChangesState) &&
                !(newState is CorrectionSettingsWorkflowGetNTRIPSourceState))
            {
                throw new InvalidOperationException();
            }
        }
    }

    public class CorrectionSettingsWorkflowGetNTRIPSourceState : CorrectionSettingsWorkflowState
    {
        public override CorrectionSettingsWorkflowState Change(CorrectionSettingsWorkflowContext context)
        {
            return null;
        }

        public override void OnChanging(CorrectionSettingsWorkflowState newState)
        {
            if (!(newState is CorrectionSettingsWorkflowEditState))
            {
                throw new InvalidOperationException();
            }
        }
    }

    /// <summary>
    /// exiting is fixed at construction and decides both the state Change returns and the only
    /// successor OnChanging allows, so the two always agree.
    /// </summary>
    public class CorrectionSettingsWorkflowStoreChangesState : CorrectionSettingsWorkflowState
    {
        private bool _exiting;

        public CorrectionSettingsWorkflowStoreChangesState(bool exiting)
        {
            _exiting = exiting;
        }

        public override CorrectionSettingsWorkflowState Change(CorrectionSettingsWorkflowContext context)
        {
            // DataModel is non-null here. StoreChanges is allowed only from Edit, Edit only from
            // Display or GetNTRIPSource, and Display sets the model on entry.
            context.SettingsManager.RealtimeSettings = context.DataModel.Settings;

            if (_exiting)
            {
                return new CorrectionSettingsWorkflowInitialState();
            }

            return new CorrectionSettingsWorkflowDisplayState();
        }

        public override void OnChanging(CorrectionSettingsWorkflowState newState)
        {
            if ((_exiting && !(newState is CorrectionSettingsWorkflowInitialState)) || (!_exiting && !(newState is CorrectionSettingsWorkflowDisplayState)))
            {
                throw new InvalidOperationException();
            }
        }
    }

    public class CorrectionSettingsWorkflowDiscardChangesState : CorrectionSettingsWorkflowState
    {
        private bool _exiting;

        public CorrectionSettingsWorkflowDiscardChangesState(bool exiting)
        {
            _exiting = exiting;
        }

        /// <summary>
        /// Nothing is written, and the edits are dropped because the next Initial or Display
        /// replaces the model.
        /// </summary>
        public override CorrectionSettingsWorkflowState Change(CorrectionSettingsWorkflowContext context)
        {
            if (_exiting)
            {
                return new CorrectionSettingsWorkflowInitialState();
            }

            return new CorrectionSettingsWorkflowDisplayState();
        }

        public override void OnChanging(CorrectionSettingsWorkflowState newState)
        {
            if ((_exiting && !(newState is CorrectionSettingsWorkflowInitialState)) || (!_exiting && !(newState is CorrectionSettingsWorkflowDisplayState)))
            {
                throw new InvalidOperationException();
            }
        }
    }
}
