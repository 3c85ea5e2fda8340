/*
 * Backs a screen where the user moves NMEA sentence types between an available list and a selected
 * list, both kept in the order set by a CanonicalNMEATypeComparer, and passes save, discard and
 * apply-to-receiver requests to an NMEAConfigurator. Show subscribes to the configurator's events
 * and adopts its current collection as the selected list. The SelectedNMEASentences setter then
 * sorts that collection and removes its types from the available list. Single moves use a sorted
 * insert, and select-all or deselect-all merge one whole list into the other. Receiver connection
 * changes decide whether NMEA configuration is offered, and Hide unsubscribes and swaps in an
 * empty selected list.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Brimeto.GNSSDirect;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity;
using Brimeto.BRANELOR.PuckApp.Core.Common.Devices;
using Brimeto.BRANELOR.PuckApp.Core.Common.NMEA;
using Brimeto.BRANELOR.PuckApp.UI.Common.Abstractions;
using Brimeto.PacificBay.Core;
using Vernacular;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels
{
    public class NMEASettingsViewModel : ConnectedReceiverViewModel
    {
        
        /// <summary>
        /// Types not currently selected. Built once in the constructor from every enum member
        /// except None, and kept in comparer order by the sorted inserts below.
        /// </summary>
        private readonly ObservableCollection<NMEAOutputSettingsItem.NMEAOutputType> _availableSentences;
        private readonly CanonicalNMEATypeComparer _comparer;
        private readonly NMEAConfigurator _configurator;
        private readonly IAlertService _alertService;

        /// <summary>
        /// Once Show runs, this is the collection object handed over by the configurator. Moves
        /// made here change that same object rather than a copy.
        /// </summary>
        private ObservableCollection<NMEAOutputSettingsItem.NMEAOutputType> _selectedSentences;
        private bool _saveEnabled;
        private bool _cancelEnabled;
        private bool _selectAllEnabled;
        private bool _deselectAllEnabled;
        private bool _navigateToPortSelection;
        private bool _isNMEACapable;
        private bool _nmeaOutputSupported;

        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels.LocalizableStrings.get_ApplyButtonTitle returns String.", Justification = "Root text translated in resx")]
        public string TitleApplyButton { get { return Catalog.GetString("Apply"); } }

        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels.LocalizableStrings.get_SaveButtonTitle returns String.", Justification = "Root text translated in resx")]
        public string TitleSaveButton { get { return Catalog.GetString("Save"); } }

        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels.LocalizableStrings.get_CancelButtonTitle returns String.", Justification = "Root text translated in resx")]
        public string TitleCancelButton { get { return Catalog.GetString("Cancel"); } }

        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels.LocalizableStrings.get_AvailableSentencesListTitle returns String.", Justification = "Root text translated in resx")]
        public string HeadingAvailableSentencesList { get { return Catalog.GetString("Available"); } }

        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels.LocalizableStrings.get_AvailableSentencesListTitle returns String.", Justification = "Root text translated in resx")]
        public string HeadingUpperCaseAvailableSentencesList { get { return Catalog.GetString("Available").ToUpperInvariant(); } }

        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels.LocalizableStrings.get_SelectedSentencesListTitle returns String.", Justification = "Root text translated in resx")]
        public string HeadingSelectedSentencesList { get { return Catalog.GetString("Selected"); } }

        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels.LocalizableStrings.get_SelectedSentencesListTitle returns String.", Justification = "Root text translated in resx")]
        public string HeadingUpperCaseSelectedSentencesList { get { return Catalog.GetString("Selected").ToUpperInvariant(); } }

        public string NMEAOutputNotSupportedMessage
        {
            get 
            {
                // The second argument is a note for translators, not text that is displayed.
                return Catalog.GetString(@"Current source does not support NMEA configuration", @"Don't translate ""NMEA""");
            }
        }

        /// <summary>
        /// Gates ApplyNMEASettingsToReceiver. OnIsReceiverConnectedChanged always sets it together
        /// with NMEAOutputSupported.
        /// </summary>
        public bool IsNMEACapable
        {
            get { return _isNMEACapable; }
            set
            {
                if (_isNMEACapable == value) { return; }
                _isNMEACapable = value;
                RaisePropertyChanged(() => IsNMEACapable);
            }
        }

        public bool NMEAOutputSupported
        {
            get { return _nmeaOutputSupported; }
            set
            {
                if (_nmeaOutputSupported == value) { return; }
                _nmeaOutputSupported = value;
                RaisePropertyChanged(() => NMEAOutputSupported);
            }
        }

        public ObservableCollection<NMEAOutputSettingsItem.NMEAOutputType> AvailableNMEASentences { get { return _availableSentences; } }

        public ObservableCollection<NMEAOutputSettingsItem.NMEAOutputType> SelectedNMEASentences
        {
            get { return _selectedSentences; }
            private set
            {
                // The same reference returns early, so a repeated notification with the same
                // collection does not move items back and forth.
                if (ReferenceEquals(_selectedSentences, value)) { return; }
                // Detaches from the outgoing collection so its later changes no longer drive
                // DeselectAllEnabled.
                _selectedSentences.CollectionChanged -= UpdateDeselectAllEnabled;

                CopyAll(_selectedSentences, AvailableNMEASentences); // if we are replacing with a new collection, move the previously selected sentences back into available

                // Sorts through an array copy and writes back index by index, so the incoming
                // collection object itself is reordered rather than replaced. Its owner therefore
                // sees the sorted order too.
                NMEAOutputSettingsItem.NMEAOutputType[] temp = value.ToArray();
                Array.Sort(temp, _comparer); // sort the selected sentences
                for (int i = 0; i < temp.Length; ++i) { value[i] = temp[i]; }
                _selectedSentences = value;

                // Keeps each type in exactly one of the two lists by taking the newly selected
                // types out of available.
                foreach (NMEAOutputSettingsItem.NMEAOutputType type in _selectedSentences) { AvailableNMEASentences.Remove(type); }
                _selectedSentences.CollectionChanged += UpdateDeselectAllEnabled;
                // The new collection may already hold items without having raised any change
                // event, so the flag is recomputed directly.
                UpdateDeselectAllEnabled(null, null);
                RaisePropertyChanged(() => SelectedNMEASentences);
            }
        }

        public bool SaveEnabled
        {
            get { return _saveEnabled; }
            private set
            {
                if (_saveEnabled == value) { return; }
                _saveEnabled = value;
                RaisePropertyChanged(() => SaveEnabled);
            }
        }

        public bool CancelEnabled
        {
            get { return _cancelEnabled; }
            private set
            {
                if (_cancelEnabled == value) { return; }
                _cancelEnabled = value;
                RaisePropertyChanged(() => CancelEnabled);
            }
        }

        public NMEASettingsViewModel(IMvxNavigationService navigationService, NMEAConfigurator configurator, IUIInvoker invoker, IAlertService alert)
            : base(navigationService, invoker)
        {
            _comparer = new CanonicalNMEATypeComparer();
            _configurator = configurator;
            _alertService = alert;

            // Enum.GetValues includes None, which is removed just after the sort.
            NMEAOutputSettingsItem.NMEAOutputType[] temp = (NMEAOutputSettingsItem.NMEAOutputType[])Enum.GetValues(typeof(NMEAOutputSettingsItem.NMEAOutputType));
            Array.Sort(temp, _comparer); // sort the available sentences
            _availableSentences = new ObservableCollection<NMEAOutputSettingsItem.NMEAOutputType>(temp);
            // None is what the two getters above return when nothing is selected, so it must
            // never appear as a movable item.
            _availableSentences.Remove(NMEAOutputSettingsItem.NMEAOutputType.None);

            _selectedSentences = new ObservableCollection<NMEAOutputSettingsItem.NMEAOutputType>();

            // Both commands call the configurator directly. Their enabled state is exposed only
            // through SaveEnabled and CancelEnabled, not through CanExecute.
            Save   = new MvxCommand(_configurator.Save);
            Cancel = new MvxCommand(_configurator.Discard);

            Title = @"NMEA";

            SelectCommand = new MvxCommand<NMEAOutputSettingsItem.NMEAOutputType>(SelectNMEASentence);

            // CopyAll merges every available type into the selected list in comparer order.
            // Available is cleared afterwards because CopyAll does not remove from its source.
            SelectAllCommand = new MvxCommand(() =>
            {
                CopyAll(AvailableNMEASentences, SelectedNMEASentences);
                AvailableNMEASentences.Clear();
            });

            DeselectCommand = new MvxCommand<NMEAOutputSettingsItem.NMEAOutputType>(DeselectNMEASentence);

            // The mirror of select-all: merge into available, then empty the selected list.
            DeselectAllCommand = new MvxCommand(() =>
            {
                CopyAll(SelectedNMEASentences, AvailableNMEASentences);
                SelectedNMEASentences.Clear();
            });

            // Only the available list is subscribed here. The selected list's subscription is
            // moved by the SelectedNMEASentences setter whenever that collection is replaced.
            _availableSentences.CollectionChanged += UpdateSelectAllEnabled;
            // No collection event has fired yet, so the initial value is computed by hand.
            UpdateSelectAllEnabled(null, null);
        }

        /// <summary>
        /// Ignores both arguments, which is why it can be called with nulls.
        /// </summary>
        private void UpdateSelectAllEnabled(object sender, NotifyCollectionChangedEventArgs e) 
        { 
            SelectAllEnabled = _availableSentences.Any();
        }

        private void UpdateDeselectAllEnabled(object sender, NotifyCollectionChangedEventArgs e) 
        {
            DeselectAllEnabled = _selectedSentences.Any();
        }

        /// <summary>
        /// True while leaving this screen for port selection. It suppresses the unsaved-changes
        /// alert, and Show clears it again.
        /// </summary>
        public bool NavigateToPortSelection
        {
            get { return _navigateToPortSelection; }
            set
            {
                if(_navigateToPortSelection == value) { return; }
                _navigateToPortSelection = value;
                RaisePropertyChanged(() => NavigateToPortSelection);
            }
        }

        public IMvxCommand Save { get; private set; }

        public IMvxCommand Cancel { get; private set; }

        /// <summary>
        /// Each read builds a new command instance.
        /// </summary>
        public IMvxCommand ApplyToReceiverCommand { get { return new MvxCommand(ApplyNMEASettingsToReceiver); } }
        
        public MvxCommand<NMEAOutputSettingsItem.NMEAOutputType> SelectCommand { get; private set; }
        
        public MvxCommand SelectAllCommand { get; private set; }
        
        public MvxCommand<NMEAOutputSettingsItem.NMEAOutputType> DeselectCommand { get; private set; }

        public MvxCommand DeselectAllCommand { get; private set; }

        public bool SelectAllEnabled
        {
            get { return _selectAllEnabled; }
            private set
            {
                if (_selectAllEnabled == value) { return; }
                _selectAllEnabled = value;
                RaisePropertyChanged(() => SelectAllEnabled);
            }
        }

        public bool DeselectAllEnabled
        {
            get { return _deselectAllEnabled; }
            private set
            {
                if (_deselectAllEnabled == value) { return; }
                _deselectAllEnabled = value;
                RaisePropertyChanged(() => DeselectAllEnabled);
            }
        }

        protected override void OnIsReceiverConnectedChanged(bool isReceiverConnected, AppGNSSEngine gnssEngine)
        {
            base.OnIsReceiverConnectedChanged(isReceiverConnected, gnssEngine);

            // Both flags start false, so any check that fails below leaves NMEA configuration
            // switched off.
            IsNMEACapable = NMEAOutputSupported = false;

            if (isReceiverConnected && null != gnssEngine && null != gnssEngine.Details)
            {
                ReceiverCapabilities capabilities = gnssEngine.Details.Capabilities;
                if (capabilities != null)
                {
                    bool enabled = true;
                    // Android + Internal will not preview or config sentences
                    if (string.Compare(gnssEngine.ConnectionUri.Scheme, "internal", true) == 0)
                    {
                        IPlatformInfo platform = Mvx.Resolve<IPlatformInfo>();
                        if (platform.OSPlatform == OSPlatformType.Android)
                        {
                            enabled = false;
                        }
                    }

                    if (enabled)
                    {
                        // Both flags take the receiver's reported NMEAPortConfigCapable value.
                        IsNMEACapable = NMEAOutputSupported = capabilities.NMEAPortConfigCapable;
                    }
                }
            }
        }

        public void ApplyNMEASettingsToReceiver()
        {
            if (!IsNMEACapable){return;}

            // Set before navigating so that ShowNavigationAlert returns false for this navigation
            // and no discard prompt appears.
            NavigateToPortSelection = true;
            NavigationService.Navigate<NMEAPortSelectionViewModel>();
        }

        /// <summary>
        /// The getter always returns None, so the bound list never holds a selection. Each set
        /// moves the chosen type instead, which makes these properties act as triggers.
        /// </summary>
        public NMEAOutputSettingsItem.NMEAOutputType SelectedAvailableSentence { get { return NMEAOutputSettingsItem.NMEAOutputType.None; } set { SelectNMEASentence(value); } }

        public NMEAOutputSettingsItem.NMEAOutputType SelectedSelectedSentence { get { return NMEAOutputSettingsItem.NMEAOutputType.None; } set { DeselectNMEASentence(value); } }

        /// <summary>
        /// Takes the type out of available and inserts it before the first selected item the
        /// comparer ranks after it. With selected [a, c], b goes in at index 1.
        /// </summary>
        public void SelectNMEASentence(NMEAOutputSettingsItem.NMEAOutputType sentence)
        {
            AvailableNMEASentences.Remove(sentence);
            int insertPoint = FindInsertIndex(sentence, SelectedNMEASentences,0);
            SelectedNMEASentences.Insert(insertPoint, sentence);
        }

        /// <summary>
        /// Merges a sorted source into a sorted destination in one pass, because each search starts
        /// just after the previous insert. Example: source [b, d] and destination [a, c, e] put b
        /// at 1, giving [a, b, c, e], then search from 2 and put d at 3, giving [a, b, c, d, e].
        /// The source is left unchanged.
        /// </summary>
        public void CopyAll(ObservableCollection<NMEAOutputSettingsItem.NMEAOutputType> source, ObservableCollection<NMEAOutputSettingsItem.NMEAOutputType> destination)
        {
            int index = 0;
            foreach (NMEAOutputSettingsItem.NMEAOutputType sentence in source)
            {
                index = FindInsertIndex(sentence, destination, index);
                destination.Insert(index, sentence);
                ++index;
            }
        }

        /// <summary>
        /// Scans from the given start and returns the first index whose item ranks after the
        /// sentence, or Count if none does. An equal item therefore stays in front of the new one.
        /// </summary>
        private int FindInsertIndex(NMEAOutputSettingsItem.NMEAOutputType sentence, ObservableCollection<NMEAOutputSettingsItem.NMEAOutputType> collection, int index)
        {
            for (; index < collection.Count; ++index)
            {
                if (_comparer.Compare(sentence, collection[index]) < 0) { break; }
            }
            return index;
        }

        /// <summary>
        /// The reverse of SelectNMEASentence: remove from selected, then sorted insert into
        /// available.
        /// </summary>
        public void DeselectNMEASentence(NMEAOutputSettingsItem.NMEAOutputType sentence)
        {
            SelectedNMEASentences.Remove(sentence);
            int insertPoint = FindInsertIndex(sentence, AvailableNMEASentences,0);
            AvailableNMEASentences.Insert(insertPoint, sentence);
        }

        public void CancelChanges()
        {
            // Discard is skipped when no configurator was supplied.
            _configurator?.Discard();
        }

        protected override void Show()
        {
            base.Show();
            // Subscribes first, then pushes the configurator's current values by hand, so the
            // screen starts from its state without waiting for an event.
            _configurator.CurrentNMEAChanged += OnConfiguratorNMEAChanged;
            _configurator.CurrentAndSavedDifferChanged += OnCurrentAndSavedDiffer;
            
            OnConfiguratorNMEAChanged(_configurator.Current);
            OnCurrentAndSavedDiffer(_configurator.CurrentAndSavedDiffer);

            // Cleared on every entry, which re-enables the unsaved-changes alert after a return
            // from port selection.
            NavigateToPortSelection = false;

            _configurator.ResetApplyState();

            // Ensure NMEA capability is visibile to user on entry to screen
            ReceiverWorkflow workflow = ReceiverWorkflow;
            // Show cannot continue without a workflow, because the capability check below needs
            // its state and engine.
            if (null == workflow) { throw new InvalidOperationException(); }
            // The receiver counts as connected only when the workflow state is Initialized.
            OnIsReceiverConnectedChanged(workflow.CurrentState == WorkflowStatus.Initialized, workflow.GNSSEngine);
        }

        /// <summary>
        /// Performs appropriate actions when the ViewModel loses focus, at present, 
        /// this method unregisters the event handlers related to the NMEA manager.
        /// </summary>
        protected override void Hide()
        {
            _configurator.CurrentAndSavedDifferChanged -= OnCurrentAndSavedDiffer;
            _configurator.CurrentNMEAChanged -= OnConfiguratorNMEAChanged;
            // Running the setter with an empty list detaches the handler from the configurator's
            // collection and copies its types back into available. The configurator's collection
            // itself is not emptied.
            SelectedNMEASentences = new ObservableCollection<NMEAOutputSettingsItem.NMEAOutputType>(); // unregister trigger
            base.Hide();
        }

        /// <summary>
        /// Returns true only when it raised the confirmation, which tells the caller to hold its
        /// own navigation.
        /// </summary>
        public override bool ShowNavigationAlert(IPuckMenuItem destination)
        {
            // No navigation alert necessary on selecting NMEA port to apply configuration
            if (SaveEnabled && CancelEnabled && !NavigateToPortSelection)
            {
                // The confirmation replaces the pending navigation. A false result discards the
                // changes and then runs the destination's command to carry the navigation on.
                AlertService.Confirm(
                      Catalog.GetString("Unsaved Changes"),
                      Catalog.GetString("Leaving this screen will discard any changes. Do you wish to continue?"),
                      Catalog.GetString("No"),
                      Catalog.GetString("Yes"),
                      (bool result) =>
                      {
                          if (!result)
                          {
                              CancelChanges();
                              
                              if (destination != null)
                              {
                                  destination.Command.Execute();
                              }
                          }
                      });
            }

            // Uses the same condition as the alert above, so the result matches whether the prompt
            // was shown.
            return SaveEnabled && CancelEnabled && !NavigateToPortSelection;
        }

        private void OnConfiguratorNMEAChanged(ObservableCollection<NMEAOutputSettingsItem.NMEAOutputType> sentences)
        {
            // Each configurator change replaces the selected list through the setter, which sorts
            // it and rebalances the available list.
            SelectedNMEASentences = sentences;
        }

        private void OnCurrentAndSavedDiffer(bool currentAndSavedDiffer)
        {
            // Save and Cancel are enabled together, only while current and saved settings differ.
            SaveEnabled = currentAndSavedDiffer;
            CancelEnabled = currentAndSavedDiffer;
        }
    }
}
