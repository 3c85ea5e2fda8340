/*
 * Keeps two copies of the receiver's correction settings for the realtime configuration screen: a
 * snapshot of the saved values (the Original* members) and the values being edited (the Selected*
 * and PrimarySource* members). IsChanged reports whether the two differ. Start subscribes to the
 * settings workflow, the receiver workflow and the settings manager, then runs Initialize.
 * Initialize takes the data model, builds the option lists from the receiver's capabilities, fills
 * the snapshot from the data model and user preferences, and copies the snapshot into the editable
 * values. Later workflow events repeat parts of this sequence or clear the snapshot, and Stop
 * removes every subscription. The option lists must be filled before the snapshot is built,
 * because each snapshot choice is looked up in them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Brimeto.Logging;

using MvvmCross;

using Brimeto.GNSSDirect;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.Events;
using Brimeto.BRANELOR.PuckApp.Core.Common.RealtimeConfig;
using Brimeto.BRANELOR.PuckApp.Core.Common.RealtimeConfig.Workflow;
using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.GNSS.Corrections;
using SettingsNTRIP = Brimeto.GNSSDirect.SettingsNTRIP;
using InternetServerType = Brimeto.GNSSDirect.InternetServerType;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.RealtimeConfig
{
    public class CorrectionSettingsModel
    {
        /// <summary>
        /// Supplies UserPreferences for the satellite snapshot and UserSettings when settings are
        /// reloaded. Its UserSettingsLoaded event is subscribed only between Start and Stop.
        /// </summary>
        private IAppSettingsManager _settingsManager;
        /// <summary>
        /// Set in Start only when the container resolves the workflow, and reset to null in Stop.
        /// Most members check it for null before use.
        /// </summary>
        private CorrectionSettingsWorkflow _settingsWorkflow;
        /// <summary>
        /// Source of the RTC and internet settings that make up the snapshot. While it is null,
        /// SetOriginalValues and InitializeConfigurationValues return without doing anything.
        /// </summary>
        private CorrectionsDataModel _dataModel;
        /// <summary>
        /// Its GNSS engine's capabilities decide which options the lists offer. Stop sets it back
        /// to null.
        /// </summary>
        private ReceiverWorkflow _receiverWorkflow;

        /// <summary>
        /// Snapshot of the saved settings. SetOriginalValues fills these fields,
        /// InitializeOriginalValues resets them all to null, and IsChanged compares the edited
        /// values against them.
        /// </summary>
        private CorrectionSettingsUIOptionsMaker.PrimarySourceType _originalPrimarySourceType;
        private CorrectionSettingsUIOptionsMaker.SatelliteSourceType _originalSatelliteSourceType;
        private CorrectionSettingsUIOptionsMaker.InternetSourceType _originalInternetSourceType;
        private CorrectionSettingsUIOptionsMaker.SecondarySourceType _originalSecondarySourceType;
        private CorrectionSettingsUIOptionsMaker.SatelliteSelectionType _originalSatelliteSelectionType;
        private string _originalSatelliteFrequency;
        private CorrectionSettingsUIOptionsMaker.SatelliteDataRateType _originalSatelliteDataRate;
        private string _originalInternetUrl;
        private string _originalInternetPort;
        private NTRIPSourceTableEntry _originalNTRIPTable;
        private string _originalInternetUsername;
        private string _originalInternetPassword;

        /// <summary>
        /// Values currently being edited. InitializeConfigurationValues copies them from the
        /// snapshot, and the UI changes them through the public properties.
        /// </summary>
        private CorrectionSettingsUIOptionsMaker.PrimarySourceType _selectedPrimarySource;
        private CorrectionSettingsUIOptionsMaker.SecondarySourceType _selectedSecondarySource;
        private CorrectionSettingsUIOptionsMaker.InternetSourceType _selectedInternetSource;
        private CorrectionSettingsUIOptionsMaker.SatelliteSourceType _selectedSatelliteSource;
        private CorrectionSettingsUIOptionsMaker.SatelliteSelectionType _selectedSatelliteSelectionType;
        /// <summary>
        /// Starts as an empty string rather than null, so the frequency getter returns a string
        /// before any settings are loaded.
        /// </summary>
        private string _satelliteFrequency = "";
        /// <summary>
        /// Placeholder data rate, used until InitializeConfigurationValues replaces it with the
        /// snapshot rate or the first offered rate.
        /// </summary>
        private CorrectionSettingsUIOptionsMaker.SatelliteDataRateType _satelliteDataRate = new CorrectionSettingsUIOptionsMaker.SatelliteDataRateType()
        {
            Name = "600"
        };
        /// <summary>
        /// Host and port are kept as text. Changing either one after it has a value clears the
        /// selected NTRIP table entry.
        /// </summary>
        private string _uriHost;
        private string _uriPort;
        /// <summary>
        /// Holds the username, password and serialized source details. The username and password
        /// setters create it when it is still null.
        /// </summary>
        private SettingsNTRIP _ntripSettings;
        private NTRIPSourceTableEntry _ntripTable;

        /// <summary>
        /// Option lists start empty. InitializeOptionCollections empties the old list objects and
        /// then assigns new ones, so code still holding an old list sees it empty.
        /// </summary>
        private List<CorrectionSettingsUIOptionsMaker.PrimarySourceType> _validPrimarySources = new List<CorrectionSettingsUIOptionsMaker.PrimarySourceType>();
        private List<CorrectionSettingsUIOptionsMaker.InternetSourceType> _validInternetSourceTypes = new List<CorrectionSettingsUIOptionsMaker.InternetSourceType>();
        private List<CorrectionSettingsUIOptionsMaker.SatelliteSourceType> _validSatelliteSourceTypes = new List<CorrectionSettingsUIOptionsMaker.SatelliteSourceType>();
        private List<CorrectionSettingsUIOptionsMaker.SecondarySourceType> _validSecondarySources = new List<CorrectionSettingsUIOptionsMaker.SecondarySourceType>();

        /// <summary>
        /// Filled in InitializeOptionCollections. SetOriginalValues looks up the saved satellite
        /// selection method and data rate in these lists.
        /// </summary>
        private List<CorrectionSettingsUIOptionsMaker.SatelliteSelectionType> _satelliteSelectionTypes = new List<CorrectionSettingsUIOptionsMaker.SatelliteSelectionType>();
        private List<CorrectionSettingsUIOptionsMaker.SatelliteDataRateType> _satelliteDataRates = new List<CorrectionSettingsUIOptionsMaker.SatelliteDataRateType>();

        /// <summary>
        /// The Original* properties are plain accessors over the snapshot fields. Unlike
        /// InitializeOriginalValues, they can be set one at a time.
        /// </summary>
        public CorrectionSettingsUIOptionsMaker.PrimarySourceType OriginalPrimarySourceType 
        {
            get { return _originalPrimarySourceType; }
            set { _originalPrimarySourceType = value; }
        }
        public CorrectionSettingsUIOptionsMaker.SatelliteSourceType OriginalSatelliteSourceType
        {
            get { return _originalSatelliteSourceType; }
            set { _originalSatelliteSourceType = value; }
        }
        public CorrectionSettingsUIOptionsMaker.InternetSourceType OriginalInternetSourceType
        {
            get { return _originalInternetSourceType; }
            set { _originalInternetSourceType = value; }
        }
        public CorrectionSettingsUIOptionsMaker.SecondarySourceType OriginalSecondarySourceType
        {
            get { return _originalSecondarySourceType; }
            set { _originalSecondarySourceType = value; }
        }
        public CorrectionSettingsUIOptionsMaker.SatelliteSelectionType OriginalSatelliteSelectionType
        {
            get { return _originalSatelliteSelectionType; }
            set { _originalSatelliteSelectionType = value; }
        }
        public string OriginalSatelliteFrequency
        {
            get { return _originalSatelliteFrequency; }
            set { _originalSatelliteFrequency = value; }
        }
        public CorrectionSettingsUIOptionsMaker.SatelliteDataRateType OriginalSatelliteDataRate
        {
            get { return _originalSatelliteDataRate; }
            set { _originalSatelliteDataRate = value; }
        }
        public string OriginalInternetUrl
        {
            get { return _originalInternetUrl; }
            set { _originalInternetUrl = value; }
        }
        public string OriginalInternetPort
        {
            get { return _originalInternetPort; }
            set { _originalInternetPort = value; }
        }
        public NTRIPSourceTableEntry OriginalNTRIPTable
        {
            get { return _originalNTRIPTable; }
            set { _originalNTRIPTable = value; }
        }
        public string OriginalInternetUsername
        {
            get { return _originalInternetUsername; }
            set { _originalInternetUsername = value; }
        }
        public string OriginalInternetPassword
        {
            get { return _originalInternetPassword; }
            set { _originalInternetPassword = value; }
        }

        /// <summary>
        /// Setting the primary source also adjusts the dependent selections. Internet picks an
        /// internet type from the valid list, the three RTX kinds install an RTX internet type, and
        /// SBAS resets the backup source. Uncorrected, unlisted kinds and null change nothing else.
        /// </summary>
        public CorrectionSettingsUIOptionsMaker.PrimarySourceType SelectedPrimarySource
        {
            get { return _selectedPrimarySource; }
            set
            {
                _selectedPrimarySource = value;

                // A null primary source leaves every other selection as it was. That is why
                // ClearSelectedValues clears the other selections itself.
                if(_selectedPrimarySource != null)
                {
                    switch (_selectedPrimarySource.UniqueType)
                    {
                        case (CorrectionSettingsUIOptionsMaker.PrimarySourceType.CorrectionType.Internet):
                            // First choice is the valid entry matching the data model's server.
                            // Example: server Direct with valid list [NTRIP, Direct] selects
                            // Direct. This assignment can set null even when a value was selected
                            // before.
                            if(_dataModel != null && _dataModel.InternetSettings != null)
                            {
                                SelectedInternetSourceType = ValidInternetSourceTypes.FirstOrDefault(ist => ist.SourceType == _dataModel.InternetSettings.Server);
                            }
                            // Fallback to NTRIP when the saved server is not offered. Example:
                            // server Direct with list [NTRIP] selects NTRIP.
                            if(SelectedInternetSourceType == null)
                            {
                                SelectedInternetSourceType = ValidInternetSourceTypes.FirstOrDefault(ist => ist.SourceType == InternetServerType.NTRIP);
                            }
                            // Last fallback is the first offered type. When the list is empty, the
                            // selection stays null.
                            if(SelectedInternetSourceType == null)
                            {
                                SelectedInternetSourceType = ValidInternetSourceTypes.FirstOrDefault();
                            }
                            break;
                        case (CorrectionSettingsUIOptionsMaker.PrimarySourceType.CorrectionType.RTXInternet):
                            // Creates a new RTX internet type on every assignment, not the shared
                            // RTXInternet entry that GetInternetSourceType returns.
                            SelectedInternetSourceType = new CorrectionSettingsUIOptionsMaker.InternetSourceType("RTX", InternetServerType.RTX);
                            // With no snapshot value, the same object is stored as the original.
                            // IsChanged then finds the two equal instead of reporting a change.
                            if(OriginalInternetSourceType == null)
                            {
                                OriginalInternetSourceType = SelectedInternetSourceType;
                            }
                            break;
                        case (CorrectionSettingsUIOptionsMaker.PrimarySourceType.CorrectionType.RTXSatellite):
                            SelectedInternetSourceType = new CorrectionSettingsUIOptionsMaker.InternetSourceType("RTX", InternetServerType.RTX);
                            if (OriginalInternetSourceType == null)
                            {
                                OriginalInternetSourceType = SelectedInternetSourceType;
                            }
                            break;
                        case (CorrectionSettingsUIOptionsMaker.PrimarySourceType.CorrectionType.RTXAny):
                            SelectedInternetSourceType = new CorrectionSettingsUIOptionsMaker.InternetSourceType("RTX", InternetServerType.RTX);
                            if (OriginalInternetSourceType == null)
                            {
                                OriginalInternetSourceType = SelectedInternetSourceType;
                            }
                            break;
                        case (CorrectionSettingsUIOptionsMaker.PrimarySourceType.CorrectionType.SBAS):
                            // SBAS sets the backup source to the None entry, or to null if the
                            // list does not offer None.
                            SelectedSecondarySourceType = ValidSecondarySources.FirstOrDefault(ss => ss.SourceType == RTCBackupSourceType.None);
                            break;
                        // Any unlisted correction type is handled like Uncorrected and changes
                        // nothing else.
                        default:
                        case (CorrectionSettingsUIOptionsMaker.PrimarySourceType.CorrectionType.Uncorrected):
                            break;
                    }
                }
            }
        }

        public CorrectionSettingsUIOptionsMaker.SecondarySourceType SelectedSecondarySourceType
        {
            get { return _selectedSecondarySource; }
            set { _selectedSecondarySource = value; }
        }

        public CorrectionSettingsUIOptionsMaker.InternetSourceType SelectedInternetSourceType
        {
            get { return _selectedInternetSource; }
            set { _selectedInternetSource = value; }
        }

        public CorrectionSettingsUIOptionsMaker.SatelliteSourceType SelectedSatelliteSourceType
        {
            get { return _selectedSatelliteSource; }
            set { _selectedSatelliteSource = value; }
        }

        public CorrectionSettingsUIOptionsMaker.SatelliteSelectionType SelectedSatelliteSelectionType
        {
            get { return _selectedSatelliteSelectionType; }
            set { _selectedSatelliteSelectionType = value; }
        }

        /// <summary>
        /// Logs the value before and after assignment. The setter does not validate the frequency
        /// text.
        /// </summary>
        public string SatelliteFrequency
        {
            get { return _satelliteFrequency; }
            set
            {
                Log.Instance(this).DebugFormat("PROP: Setting settings model satellite frequency value to: {0}", value);
                _satelliteFrequency = value;
                Log.Instance(this).DebugFormat("PROP: Settings model satellite frequency value is now: {0}", _satelliteFrequency);
            }
        }

        public CorrectionSettingsUIOptionsMaker.SatelliteDataRateType SatelliteDataRate
        {
            get { return _satelliteDataRate; }
            set { _satelliteDataRate = value; }
        }

        /// <summary>
        /// Host of the internet correction source. A changed host makes the stored NTRIP table
        /// entry invalid, so the setter clears it.
        /// </summary>
        public string PrimarySourceUrl
        {
            get { return _uriHost; }
            set 
            { 
                // The first assignment from null keeps the table. Example: null → "a" keeps it,
                // while "a" → "b" or "a" → null clears it. The comparison is ordinal and
                // case-sensitive.
                if(_uriHost != null 
                    && !_uriHost.Equals(value))
                {
                    NTRIPTable = null;
                }

                _uriHost = value; 
            }
        }

        /// <summary>
        /// Port follows the same rule as the host: any change after the first value clears the
        /// NTRIP table entry.
        /// </summary>
        public string PrimarySourcePort
        {
            get { return _uriPort; }
            set 
            { 
                if(_uriPort != null 
                    && !_uriPort.Equals(value))
                {
                    NTRIPTable = null;
                }

                _uriPort = value; 
            }
        }

        /// <summary>
        /// Null and empty are treated as the same value. The getter turns null into "", and the
        /// setter stores null for "". The password property below does the same.
        /// </summary>
        public string PrimarySourceUsername
        {
            get 
            {
                if (_ntripSettings == null)
                {
                    return string.Empty;
                }

                return _ntripSettings.Username ?? string.Empty; 
            }
            set 
            {
                if(_ntripSettings == null)
                {
                    _ntripSettings = new SettingsNTRIP();
                }

                _ntripSettings.Username = string.IsNullOrEmpty(value) ? null : value;
            }
        }

        public string PrimarySourcePassword
        {
            get 
            {
                if (_ntripSettings == null)
                {
                    return string.Empty;
                }

                return _ntripSettings.Password ?? string.Empty; 
            }
            set 
            {
                if (_ntripSettings == null)
                {
                    _ntripSettings = new SettingsNTRIP();
                }

                _ntripSettings.Password = string.IsNullOrEmpty(value) ? null : value;
            }
        }

        /// <summary>
        /// Keeps the NTRIP settings' SourceDetails string in step with the selected entry: the
        /// serialized entry, or "" when no entry is selected. The NTRIP settings object must exist
        /// before this setter runs.
        /// </summary>
        public NTRIPSourceTableEntry NTRIPTable
        {
            get { return _ntripTable; }
            set 
            {
                _ntripTable = value;

                if (_ntripTable == null)
                {
                    _ntripSettings.SourceDetails = string.Empty;
                    return;
                }

                // SetOriginalValues parses this string back with NTRIPSourceTableEntry.FromString,
                // so this format is what the snapshot reads.
                _ntripSettings.SourceDetails = NTRIPSourceTableEntry.ToString(_ntripTable);
            }
        }

        /// <summary>
        /// Read-only ID for display. It returns "" when no table entry is selected.
        /// </summary>
        public string NTRIPTableSourceID
        {
            get 
            {
                if (NTRIPTable == null)
                {
                    return string.Empty;
                }

                return NTRIPTable.SourceID;
            }
        }

        /// <summary>
        /// The option lists can be replaced only inside this class, by InitializeOptionCollections.
        /// </summary>
        public List<CorrectionSettingsUIOptionsMaker.PrimarySourceType> ValidPrimarySources
        {
            get { return _validPrimarySources; }
            private set { _validPrimarySources = value; }
        }

        public List<CorrectionSettingsUIOptionsMaker.SecondarySourceType> ValidSecondarySources
        {
            get { return _validSecondarySources; }
            private set { _validSecondarySources = value; }
        }

        public List<CorrectionSettingsUIOptionsMaker.InternetSourceType> ValidInternetSourceTypes
        {
            get { return _validInternetSourceTypes; }
            private set { _validInternetSourceTypes = value; }
        }

        public List<CorrectionSettingsUIOptionsMaker.SatelliteSourceType> ValidSatelliteSourceTypes
        {
            get { return _validSatelliteSourceTypes; }
            private set { _validSatelliteSourceTypes = value; }
        }

        public List<CorrectionSettingsUIOptionsMaker.SatelliteSelectionType> SatelliteSelectionTypes 
        {
            get { return _satelliteSelectionTypes; }
            private set { _satelliteSelectionTypes = value; }
        }

        public List<CorrectionSettingsUIOptionsMaker.SatelliteDataRateType> SatelliteDataRates
        {
            get { return _satelliteDataRates; }
            private set { _satelliteDataRates = value; }
        }

        /// <summary>
        /// Only stores the manager. Nothing is subscribed or loaded until Start.
        /// </summary>
        public CorrectionSettingsModel(IAppSettingsManager settingsManager)
        {
            _settingsManager = settingsManager;
        }

        #region Life Cycle

        /// <summary>
        /// Attaches one handler to all five workflow state events and one handler to the receiver's
        /// initialize and disconnect events. It subscribes before calling Initialize, so a state
        /// change made during or after initialization is not missed.
        /// </summary>
        public void Start()
        {
            var workflow = Mvx.Resolve<CorrectionSettingsWorkflow>();
            if(workflow != null)
            {
                workflow.InitialStateEntered += OnCorrectionsSettingsWorkflowStateChanged;
                workflow.DisplayStateEntered += OnCorrectionsSettingsWorkflowStateChanged;
                workflow.EditStateEntered += OnCorrectionsSettingsWorkflowStateChanged;
                workflow.StoreChangesStateEntered += OnCorrectionsSettingsWorkflowStateChanged;
                workflow.DiscardChangesStateEntered += OnCorrectionsSettingsWorkflowStateChanged;

                _settingsWorkflow = workflow;
            }

            var receiverWorkflow = Mvx.Resolve<ReceiverWorkflow>();
            if (receiverWorkflow != null)
            {
                receiverWorkflow.ReceiverInitialized += OnWorkflowChange;
                receiverWorkflow.ReceiverDisconnect += OnWorkflowChange;

                _receiverWorkflow = receiverWorkflow;
            }

            _settingsManager.UserSettingsLoaded += OnSettingsManagerUserSettingsLoaded;
            
            // Initialize can build the option lists only when the receiver workflow and its engine
            // details are available. Otherwise the lists stay as they were.
            Initialize();
        }

        /// <summary>
        /// Each field is copied to a local and set to null before its events are removed. Handlers
        /// that still run then see null and skip their work.
        /// </summary>
        public void Stop()
        {
            var receiverWorkflow = _receiverWorkflow;
            _receiverWorkflow = null;
            if (receiverWorkflow != null)
            {
                receiverWorkflow.ReceiverDisconnect -= OnWorkflowChange;
                receiverWorkflow.ReceiverInitialized -= OnWorkflowChange;
            }

            // Unsubscribing assumes the manager passed to the constructor is still present.
            _settingsManager.UserSettingsLoaded -= OnSettingsManagerUserSettingsLoaded;

            var settingsWorkflow = _settingsWorkflow;
            _settingsWorkflow = null;
            if (settingsWorkflow != null)
            {
                settingsWorkflow.DiscardChangesStateEntered -= OnCorrectionsSettingsWorkflowStateChanged;
                settingsWorkflow.StoreChangesStateEntered -= OnCorrectionsSettingsWorkflowStateChanged;
                settingsWorkflow.EditStateEntered -= OnCorrectionsSettingsWorkflowStateChanged;
                settingsWorkflow.DisplayStateEntered -= OnCorrectionsSettingsWorkflowStateChanged;
                settingsWorkflow.InitialStateEntered -= OnCorrectionsSettingsWorkflowStateChanged;
            }
        }

        #endregion

        /// <summary>
        /// Returns false while the workflow is in Display state. Otherwise it compares each edited
        /// value with the snapshot in a fixed order and returns true at the first difference,
        /// logging it. The log line is written only when both values are non-null.
        /// </summary>
        public bool IsChanged
        {
            get
            {
                if (_settingsWorkflow != null && _settingsWorkflow.State == CorrectionSettingsWorkflow.CurrentState.Display)
                {
                    return false;
                }

                // Object.Equals treats two nulls as equal and otherwise uses the Equals of the
                // selected type. A null selected value against a non-null original counts as a
                // change.
                if (!Object.Equals(SelectedPrimarySource, OriginalPrimarySourceType))
                {
                    if(SelectedPrimarySource != null
                        && OriginalPrimarySourceType != null)
                    {
                        Log.Instance(typeof(CorrectionSettingsModel)).DebugFormat("Primary Sources Are Different: Saved: {0}, Selected: {1}", OriginalPrimarySourceType.Name, SelectedPrimarySource.Name);
                    }
                       
                    return true;
                }

                if (!Object.Equals(SelectedInternetSourceType, OriginalInternetSourceType))
                {
                    if(SelectedInternetSourceType != null
                        && OriginalInternetSourceType != null)
                    {
                        Log.Instance(typeof(CorrectionSettingsModel)).DebugFormat("Internet Sources Are Different: Saved: {0}, Selected: {1}", OriginalInternetSourceType.Name, SelectedInternetSourceType.Name);
                    }

                    return true;
                }

                if (!Object.Equals(SelectedSatelliteSelectionType, OriginalSatelliteSelectionType))
                {
                    if(SelectedSatelliteSelectionType != null
                        && OriginalSatelliteSelectionType != null)
                    {
                        Log.Instance(typeof(CorrectionSettingsModel)).DebugFormat("Satellite Selection Types Are Different: Saved: {0}, Selected: {1}", OriginalSatelliteSelectionType.Name, SelectedSatelliteSelectionType.Name);
                    }

                    return true;
                }

                if (!Object.Equals(SelectedSatelliteSourceType, OriginalSatelliteSourceType))
                {
                    if(SelectedSatelliteSourceType != null
                        && OriginalSatelliteSourceType != null)
                    {
                        Log.Instance(typeof(CorrectionSettingsModel)).DebugFormat("Satellite Source Types Are Different: Saved: {0}, Selected: {1}", OriginalSatelliteSourceType.Name, SelectedSatelliteSourceType.Name);
                    }

                    return true;
                }

                if (!Object.Equals(SelectedSecondarySourceType, OriginalSecondarySourceType))
                {
                    if(SelectedSecondarySourceType != null
                        && OriginalSecondarySourceType != null)
                    {
                        Log.Instance(typeof(CorrectionSettingsModel)).DebugFormat("Secondary Sources Are Different: Saved: {0}, Selected: {1}", OriginalSecondarySourceType.Name, SelectedSecondarySourceType.Name);
                    }

                    return true;
                }

                if (!Object.Equals(NTRIPTable, OriginalNTRIPTable))
                {
                    if(NTRIPTable != null
                        && OriginalNTRIPTable != null)
                    {
                        Log.Instance(typeof(CorrectionSettingsModel)).DebugFormat("NTRIP Tables Are Different: Saved: {0}, Selected: {1}", OriginalNTRIPTable.SourceID, NTRIPTable.SourceID);
                    }

                    return true;
                }

                if (!Object.Equals(SatelliteDataRate, OriginalSatelliteDataRate))
                {
                    if(SatelliteDataRate != null
                        && OriginalSatelliteDataRate != null)
                    {
                        Log.Instance(typeof(CorrectionSettingsModel)).DebugFormat("Satellite Data Rates Are Different: Saved: {0}, Selected: {1}", OriginalSatelliteDataRate.Name, SatelliteDataRate.Name);
                    }

                    return true;
                }

                // Text fields treat null and empty as the same. Example: URL "" with saved null is
                // not a change. URL "host" with saved null is a change, because Equals(null)
                // returns false.
                if (string.IsNullOrEmpty(PrimarySourceUrl))
                {
                    if (!string.IsNullOrEmpty(OriginalInternetUrl))
                    {
                        Log.Instance(typeof(CorrectionSettingsModel)).DebugFormat("Internet Urls Are Different: Saved: {0}, Selected: EMPTY", OriginalInternetUrl);
                        return true;
                    }
                }
                else
                {
                    if (!PrimarySourceUrl.Equals(OriginalInternetUrl))
                    {
                        Log.Instance(typeof(CorrectionSettingsModel)).DebugFormat("Internet Urls Are Different: Saved: {0}, Selected: {1}", OriginalInternetUrl, PrimarySourceUrl);
                        return true;
                    }
                }

                // The saved port is produced by Uri.Port.ToString() in SetOriginalValues. Example:
                // saved port 2101 and typed "2101" are equal. "02101" is not equal, because this
                // is a text comparison.
                if (string.IsNullOrEmpty(PrimarySourcePort))
                {
                    if (!string.IsNullOrEmpty(OriginalInternetPort))
                    {
                        Log.Instance(typeof(CorrectionSettingsModel)).DebugFormat("Internet Ports Are Different: Saved: {0}, Selected: EMPTY", OriginalInternetPort);
                        return true;
                    }
                }
                else
                {
                    if (!PrimarySourcePort.Equals(OriginalInternetPort))
                    {
                        Log.Instance(typeof(CorrectionSettingsModel)).DebugFormat("Internet Ports Are Different: Saved: {0}, Selected: {1}", OriginalInternetPort, PrimarySourcePort);
                        return true;
                    }
                }

                if (string.IsNullOrEmpty(PrimarySourceUsername))
                {
                    if (!string.IsNullOrEmpty(OriginalInternetUsername))
                    {
                        Log.Instance(typeof(CorrectionSettingsModel)).DebugFormat("Internet Usernames Are Different: Saved: {0}, Selected: EMPTY", OriginalInternetUsername);
                        return true;
                    }
                }
                else
                {
                    if (!PrimarySourceUsername.Equals(OriginalInternetUsername))
                    {
                        Log.Instance(typeof(CorrectionSettingsModel)).DebugFormat("Internet Usernames Are Different: Saved: {0}, Selected: {1}", OriginalInternetUsername, PrimarySourceUsername);
                        return true;
                    }
                }

                // The password comparison follows the same rule, but its log messages never
                // include either password.
                if (string.IsNullOrEmpty(PrimarySourcePassword))
                {
                    if (!string.IsNullOrEmpty(OriginalInternetPassword))
                    {
                        Log.Instance(typeof(CorrectionSettingsModel)).Debug("Internet Passwords Are Different: Saved: ***, Selected: EMPTY");
                        return true;
                    }
                }
                else
                {
                    if (!PrimarySourcePassword.Equals(OriginalInternetPassword))
                    {
                        Log.Instance(typeof(CorrectionSettingsModel)).Debug("Internet Passwords Are Different");
                        return true;
                    }
                }

                // The frequency is compared as raw text, so "1545.0" and "1545" count as
                // different.
                if (string.IsNullOrEmpty(SatelliteFrequency))
                {
                    if (!string.IsNullOrEmpty(OriginalSatelliteFrequency))
                    {
                        Log.Instance(typeof(CorrectionSettingsModel)).DebugFormat("Satellite Frequencies Are Different: Saved: {0}, Selected: EMPTY", OriginalSatelliteFrequency);
                        return true;
                    }
                }
                else
                {
                    if (!SatelliteFrequency.Equals(OriginalSatelliteFrequency))
                    {
                        Log.Instance(typeof(CorrectionSettingsModel)).DebugFormat("Satellite Frequencies Are Different: Saved: {0}, Selected: {1}", OriginalSatelliteFrequency, SatelliteFrequency);
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Full reload: refresh the data model, rebuild the option lists, reset the snapshot,
        /// rebuild the snapshot, then copy it into the edited values. This order is needed because
        /// the snapshot lookups search the option lists, and the copy reads the snapshot.
        /// </summary>
        void Initialize()
        {
            var settings = _settingsWorkflow;
            if (settings != null)
            {
                _dataModel = settings.DataModel;
            }

            var workflow = _receiverWorkflow;
            // Engine details are read through a cast to AppGNSSEngineBase. When no receiver
            // details are available, the option lists keep their previous contents.
            if (workflow != null
                && workflow.GNSSEngine != null
                && ((AppGNSSEngineBase)workflow.GNSSEngine).Details != null)
            {
                InitializeOptionCollections(((AppGNSSEngineBase)workflow.GNSSEngine).Details.Capabilities);
            }
            
            InitializeOriginalValues();
            SetOriginalValues();
            InitializeConfigurationValues();
        }

        /// <summary>
        /// Lighter refresh than Initialize: the option lists and data model are kept as they are,
        /// and only the snapshot and edited values are rebuilt.
        /// </summary>
        void Sync()
        {
            SetOriginalValues();
            InitializeConfigurationValues();
        }

        /// <summary>
        /// Copies the snapshot into the editable properties. It does nothing while the data model
        /// is null, so the edited values then keep their previous contents.
        /// </summary>
        void InitializeConfigurationValues()
        {
            Log.Instance(this).Info("InitializeConfigurationValues: Setting configuration values");
            
            if (_dataModel != null)
            {
                Log.Instance(this).DebugFormat("InitializeConfigurationValues: Setting Satellite Frequency to: {0}", OriginalSatelliteFrequency);
                SatelliteFrequency = OriginalSatelliteFrequency;

                SatelliteDataRate = OriginalSatelliteDataRate;
            
                // A snapshot with no data rate falls back to the first offered rate. When no rates
                // are offered, the rate stays null.
                if(SatelliteDataRate == null)
                {
                    SatelliteDataRate = SatelliteDataRates.ElementAtOrDefault(0);
                }

                PrimarySourceUrl = OriginalInternetUrl;
                PrimarySourcePort = OriginalInternetPort;
                // The username and password setters create the NTRIP settings object, so they run
                // before the NTRIPTable setter that writes into it.
                PrimarySourceUsername = OriginalInternetUsername;
                PrimarySourcePassword = OriginalInternetPassword;
                // The table is assigned after the host and port, because those setters may clear
                // it. Assigning it last restores the saved entry.
                NTRIPTable = OriginalNTRIPTable;

                SelectedSatelliteSelectionType = OriginalSatelliteSelectionType;
                SelectedSatelliteSourceType = OriginalSatelliteSourceType;
                SelectedInternetSourceType = OriginalInternetSourceType;
                // The primary source is assigned after the internet type so its setter's side
                // effects win. For RTX primaries the internet type becomes a fresh "RTX"/Brimeto3
                // entry. For Internet it is re-matched against the data model's server.
                SelectedPrimarySource = OriginalPrimarySourceType;
                // The secondary source is assigned last, so the saved backup source replaces the
                // None value that the SBAS branch of the primary setter may have set.
                SelectedSecondarySourceType = OriginalSecondarySourceType;
            }
        }

        /// <summary>
        /// When the receiver is disconnecting or disconnected while the user is editing with
        /// unsaved changes, the settings workflow is moved to DiscardChanges. When the receiver is
        /// initialized, everything is rebuilt. Other receiver states are ignored.
        /// </summary>
        private void OnWorkflowChange(ReceiverWorkflow workflow, BasicWorkflowEventArgs args)
        {
            if (workflow.CurrentState == WorkflowStatus.Disconnecting
                || workflow.CurrentState == WorkflowStatus.Disconnected)
            {
                if (IsChanged && _settingsWorkflow.State == CorrectionSettingsWorkflow.CurrentState.Edit)
                {
                    _settingsWorkflow.ChangeToDiscardChanges(true);
                }
            }
            else if (workflow.CurrentState == WorkflowStatus.Initialized)
            {                    
                // Errors during re-initialization are logged and not rethrown, so the receiver
                // workflow event is not interrupted.
                try
                {
                    Initialize();
                }
                catch(Exception e)
                {
                    Log.Instance(typeof(CorrectionSettingsModel)).Error(e.Message, e);
                }
            }
        }

        /// <summary>
        /// After new user settings load, the configuration is first applied to the position source,
        /// then the data model takes the new realtime settings. The snapshot and edited values are
        /// then rebuilt. The option lists are left as they are.
        /// </summary>
        private void OnSettingsManagerUserSettingsLoaded(string userSettingsName)
        {
            _receiverWorkflow.ApplyConfigurationToPositionSource();

            if (_dataModel != null)
            {
                _dataModel.UpdateRealtimeSettings(_settingsManager.UserSettings.ReceiverConfiguration.RealtimeSettings);
            }

            SetOriginalValues();
            InitializeConfigurationValues();
        }

        /// <summary>
        /// Builds every option list for the receiver's capabilities. Primary, internet,
        /// satellite-source and secondary lists come from CorrectionSettingsUIOptionsMaker; the
        /// selection methods and data rates are built here.
        /// </summary>
        private void InitializeOptionCollections(ReceiverCapabilities capabilities)
        {
            ValidPrimarySources.Clear();
            ValidInternetSourceTypes.Clear();
            ValidInternetSourceTypes.Clear();
            ValidSatelliteSourceTypes.Clear();
            ValidSecondarySources.Clear();

            ValidPrimarySources = CorrectionSettingsUIOptionsMaker.GetPrimarySourceTypes(capabilities);
            ValidInternetSourceTypes = CorrectionSettingsUIOptionsMaker.GetInternetServerTypes(capabilities);
            ValidSatelliteSourceTypes = CorrectionSettingsUIOptionsMaker.GetSatelliteSourceTypes(capabilities);

            // Offers three selection methods with localized names. SetOriginalValues matches them
            // by Type, not by Name.
            SatelliteSelectionTypes = new List<CorrectionSettingsUIOptionsMaker.SatelliteSelectionType>()
            {
                new CorrectionSettingsUIOptionsMaker.SatelliteSelectionType()
                {
                    Type = UserSettingsValues.SatelliteSelectionMethodType.Auto,
                    Name = Vernacular.Catalog.GetString("Auto")
                },
                new CorrectionSettingsUIOptionsMaker.SatelliteSelectionType()
                {
                    Type = UserSettingsValues.SatelliteSelectionMethodType.ID,
                    Name = Vernacular.Catalog.GetString("ID")
                },
                new CorrectionSettingsUIOptionsMaker.SatelliteSelectionType()
                {
                    Type = UserSettingsValues.SatelliteSelectionMethodType.Custom,
                    Name = Vernacular.Catalog.GetString("Custom")
                }
            };

            // Each rate is named with its plain integer text, for example 600 becomes "600".
            // SetOriginalValues compares these names with the saved CustomDataRate string.
            SatelliteDataRates = new List<CorrectionSettingsUIOptionsMaker.SatelliteDataRateType>();
            foreach(int dataRate in DataValidator.ValidSatelliteDataRates)
            {
                SatelliteDataRates.Add(new CorrectionSettingsUIOptionsMaker.SatelliteDataRateType() { Name = string.Format("{0}", dataRate) });
            }

            ValidSecondarySources = CorrectionSettingsUIOptionsMaker.GetSecondarySourceTypes(capabilities);
        }

        /// <summary>
        /// Writes the fields directly rather than through the properties, so nothing else is
        /// affected. Until the next rebuild, IsChanged compares the edited values against nulls.
        /// </summary>
        private void InitializeOriginalValues()
        {
            _originalPrimarySourceType = null;
            _originalSatelliteSourceType = null;
            _originalInternetSourceType = null;
            _originalSecondarySourceType = null;
            _originalSatelliteSelectionType = null;
            _originalSatelliteFrequency = null;
            _originalSatelliteDataRate = null;
            _originalInternetUrl = null;
            _originalInternetPort = null;
            _originalNTRIPTable = null;
            _originalInternetUsername = null;
            _originalInternetPassword = null;
        }
        
        /// <summary>
        /// Clears the selections only. The text fields, the data rate and the NTRIP table are left
        /// unchanged. Clearing the primary source triggers no side effects because the setter
        /// ignores null.
        /// </summary>
        private void ClearSelectedValues()
        {
            SelectedPrimarySource = null;
            SelectedSecondarySourceType = null;
            SelectedInternetSourceType = null;
            SelectedSatelliteSourceType = null;
            SelectedSatelliteSelectionType = null;
        }
        
        /// <summary>
        /// Builds the snapshot. The correction source and internet settings come from the data
        /// model, and the RTX satellite settings come from the user preferences. Without a data
        /// model the snapshot is left as it is.
        /// </summary>
        private void SetOriginalValues()
        {
            Log.Instance(this).Info("SetOriginalValues: Setting original configuration values");
        
            if (_dataModel == null)
            {
                return;
            }

            OriginalPrimarySourceType = GetPrimarySourceType();
            OriginalInternetSourceType = GetInternetSourceType();

            IAppSettingsManager settingsMgr = _settingsManager;
            UserPreferences preferences = settingsMgr.UserPreferences;

            // Like the other lookups, this yields null when no entry matches the saved selection
            // method, for example before SatelliteSelectionTypes is filled.
            OriginalSatelliteSelectionType = SatelliteSelectionTypes.FirstOrDefault(sst => sst.Type == preferences.RTXSatelliteSettings.SelectionMethod);
            OriginalSatelliteSourceType = ValidSatelliteSourceTypes.FirstOrDefault(vsst => vsst.Source.Satellite == preferences.RTXSatelliteSettings.SVID);
            OriginalSatelliteFrequency = preferences.RTXSatelliteSettings.CustomFrequency;
            OriginalSatelliteDataRate = SatelliteDataRates.FirstOrDefault(sdr => sdr.Name == preferences.RTXSatelliteSettings.CustomDataRate);

            Log.Instance(this).DebugFormat("SetOriginalValues: Setting original satellite frequency value to: {0}", preferences.RTXSatelliteSettings.CustomFrequency);
            // When the saved rate is not offered, the first offered rate is used. On an empty
            // list it stays null.
            if (OriginalSatelliteDataRate == null)
            {
                OriginalSatelliteDataRate = SatelliteDataRates.ElementAtOrDefault(0);
            }
            // Host and port come from the saved internet URI, or "" when there are no internet
            // settings or no URI.
            OriginalInternetUrl = _dataModel.InternetSettings != null && _dataModel.InternetSettings.Uri != null ? _dataModel.InternetSettings.Uri.Host : string.Empty;
            OriginalInternetPort = _dataModel.InternetSettings != null && _dataModel.InternetSettings.Uri != null ? _dataModel.InternetSettings.Uri.Port.ToString() : string.Empty;
            // The saved username and password may be null. IsChanged treats null the same as an
            // empty edited value.
            OriginalInternetUsername = _dataModel.InternetSettings != null && _dataModel.InternetSettings.NTRIPSettings != null ? _dataModel.InternetSettings.NTRIPSettings.Username : string.Empty;
            OriginalInternetPassword = _dataModel.InternetSettings != null && _dataModel.InternetSettings.NTRIPSettings != null ? _dataModel.InternetSettings.NTRIPSettings.Password : string.Empty;
            // Without NTRIP settings the saved table entry is null. Otherwise it is parsed from
            // the stored SourceDetails string.
            OriginalNTRIPTable = _dataModel.InternetSettings != null && _dataModel.InternetSettings.NTRIPSettings != null ? NTRIPSourceTableEntry.FromString(_dataModel.InternetSettings.NTRIPSettings.SourceDetails) : null;
            // The saved backup source is matched in the secondary list. The result is null when
            // that source is not offered.
            OriginalSecondarySourceType = ValidSecondarySources.FirstOrDefault(vss=> vss.SourceType == _dataModel.RTCSettings.BackupSource);

            Log.Instance(this).DebugFormat("SetOriginalValues: Complete: OriginalSatelliteFrequency: {0}", OriginalSatelliteFrequency);
        }

        /// <summary>
        /// The workflow raises events with and without a flag, so there are two overloads. Both
        /// ignore their arguments and use the workflow's current State.
        /// </summary>
        void OnCorrectionsSettingsWorkflowStateChanged()
        {
            HandleSettingsWorkflowStateChange();
        }

        void OnCorrectionsSettingsWorkflowStateChanged(bool exiting)
        {
            HandleSettingsWorkflowStateChange();
        }

        /// <summary>
        /// Display rebuilds everything, including the option lists. Entering edit mode adopts the
        /// workflow's data model if it changed and then syncs. StoreChanges only drops the
        /// snapshot. DiscardChanges drops the snapshot and clears the selections. Edit, exiting
        /// edit, and unlisted states do nothing.
        /// </summary>
        void HandleSettingsWorkflowStateChange()
        {
            if (_settingsWorkflow != null)
            {
                switch(_settingsWorkflow.State)
                {
                    case(CorrectionSettingsWorkflow.CurrentState.Edit):
                    case(CorrectionSettingsWorkflow.CurrentState.EXIT_EDIT_SETTINGS):
                        break;
                    case(CorrectionSettingsWorkflow.CurrentState.Display):
                        Initialize();
                        break;
                    case(CorrectionSettingsWorkflow.CurrentState.ENTER_EDIT_SETTINGS):
                        // Equals is called on the current model, so the null check has to come
                        // first. A different or newly available model replaces the current one
                        // before Sync rebuilds from it.
                        if (_dataModel == null 
                            || !_dataModel.Equals(_settingsWorkflow.DataModel))
                        {
                            _dataModel = _settingsWorkflow.DataModel;
                            
                        }
                        Sync();
                        break;
                    case (CorrectionSettingsWorkflow.CurrentState.StoreChanges):
                        InitializeOriginalValues();
                        break;
                    case(CorrectionSettingsWorkflow.CurrentState.DiscardChanges):
                        InitializeOriginalValues();
                        ClearSelectedValues();
                        break;
                }
            }
        }

        /// <summary>
        /// Maps the saved RTC source to a primary option. The result is null when the receiver's
        /// capabilities do not offer that option.
        /// </summary>
        private CorrectionSettingsUIOptionsMaker.PrimarySourceType GetPrimarySourceType()
        {
            // Example: source Internet with server RTX gives RTXInternet, OmniSTAR gives
            // RTXSatellite, and OmniSTAR_and_Internet gives RTXAny. Any unlisted source gives
            // Uncorrected.
            switch (_dataModel.RTCSettings.Source)
            {
                case (RTCSourceType.Internet):
                    {
                        var primarySource = ValidPrimarySources.FirstOrDefault(ps => ps.UniqueType == CorrectionSettingsUIOptionsMaker.PrimarySourceType.CorrectionType.Internet);
                        if (_dataModel.InternetSettings != null)
                        {
                            // An internet source using the Brimeto3 server is shown as the RTX
                            // internet option, not the generic Internet one.
                            if (_dataModel.InternetSettings.Server == InternetServerType.RTX)
                            {
                                primarySource = ValidPrimarySources.FirstOrDefault(ps => ps.UniqueType == CorrectionSettingsUIOptionsMaker.PrimarySourceType.CorrectionType.RTXInternet);
                            }
                        }

                        return primarySource;
                    }
                case (RTCSourceType.OmniSTAR):
                    return ValidPrimarySources.FirstOrDefault(ps => ps.UniqueType == CorrectionSettingsUIOptionsMaker.PrimarySourceType.CorrectionType.RTXSatellite);
                case (RTCSourceType.OmniSTAR_and_Internet):
                    return ValidPrimarySources.FirstOrDefault(ps => ps.UniqueType == CorrectionSettingsUIOptionsMaker.PrimarySourceType.CorrectionType.RTXAny);
                case (RTCSourceType.SBAS):
                    return ValidPrimarySources.FirstOrDefault(ps => ps.UniqueType == CorrectionSettingsUIOptionsMaker.PrimarySourceType.CorrectionType.SBAS);
                default:
                case (RTCSourceType.None):
                    return ValidPrimarySources.FirstOrDefault(ps => ps.UniqueType == CorrectionSettingsUIOptionsMaker.PrimarySourceType.CorrectionType.Uncorrected);
            }
        }

        /// <summary>
        /// Checks are made in this order: no internet settings gives NTRIP, then the combined
        /// satellite-and-internet source gives the shared RTXInternet entry, then the server type
        /// decides. Example: OmniSTAR_and_Internet with server NTRIP gives RTXInternet.
        /// </summary>
        private CorrectionSettingsUIOptionsMaker.InternetSourceType GetInternetSourceType()
        {
            if (_dataModel.InternetSettings == null)
            {
                return ValidInternetSourceTypes.FirstOrDefault(vis => vis.SourceType == InternetServerType.NTRIP);
            }

            if (_dataModel.RTCSettings.Source == RTCSourceType.OmniSTAR_and_Internet)
            {
                return CorrectionSettingsUIOptionsMaker.RTXInternet;
            }

            // An unlisted server type falls back to NTRIP. A Direct or NTRIP server gives null
            // when that type is not offered.
            switch (_dataModel.InternetSettings.Server)
            {
                case InternetServerType.Direct:
                    return ValidInternetSourceTypes.FirstOrDefault(vis => vis.SourceType == InternetServerType.Direct);
                case InternetServerType.RTX:
                    return CorrectionSettingsUIOptionsMaker.RTXInternet;
                case InternetServerType.NTRIP:
                default:
                    return ValidInternetSourceTypes.FirstOrDefault(vis => vis.SourceType == InternetServerType.NTRIP);
            }
        }
    }
}
