/*
 * Fetches the NTRIP source table from the server named in the corrections data model's internet
 * settings, shows its entries as a bindable list, and writes the user's chosen entry back into the
 * data model's NTRIP settings before navigating to CorrectionsViewModel. Show must run first: it
 * takes DataModel from the resolved CorrectionSettingsWorkflow and then starts RefreshTables. Each
 * refresh creates an NTRIPSourceTableRequest whose three events report the table, the HTTP status
 * and the completion; RequestUnderway tracks the request from start to finish and blocks
 * overlapping refreshes. Received entries are built into rows and added on the UI thread through
 * IUIInvoker. Hide returns the workflow to edit mode and detaches handlers from any request still
 * running.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using TinyIoC;
using Brimeto.Logging;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.GNSS.Corrections;
using SettingsNTRIP = Brimeto.GNSSDirect.SettingsNTRIP;
using System.Net;
using System.Windows.Input;
using MvvmCross;
using Brimeto.BRANELOR.PuckApp.UI.Common.Abstractions;
using Vernacular;
using Brimeto.BRANELOR.PuckApp.Core.Common.RealtimeConfig;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity;
using Brimeto.BRANELOR.PuckApp.Core.Common.RealtimeConfig.Workflow;
using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;
using Brimeto.GNSSDirect;
using Brimeto.PacificBay.Connections.Network;
using Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels.SubViews;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels
{
    /// <summary>
    /// This class is a view model for selecting a source from an NTRIP server table.
    /// </summary>
    public class NTRIPServerTableViewModel : ReceiverWorkflowViewModelBase
    { 
        #region Member Variables

        /// <summary>
        /// Backing list for the rows; created on first read of ServerTableDataInternal, so it is
        /// never null when read through the properties.
        /// </summary>
        private ObservableRangeCollection<NTRIPServerTableDetail> _serverTableData;
        private CorrectionSettingsWorkflow _settingsWorkflow;
        /// <summary>
        /// Current source table request; its handlers are attached in RefreshTables and removed by
        /// UnhookRequestHandlers, which also sets this back to null.
        /// </summary>
        private NTRIPSourceTableRequest request;
        private IAppSettingsManager _settings;
        /// <summary>
        /// Set true when a refresh starts and cleared on success, on any reported error or on
        /// unhook; it also decides which of the two selection paths performs the navigation back.
        /// </summary>
        private bool _requestUnderway = false;
        private INetworkReachability _internetAvailable;
        private string _requestErrorMessage;
        private bool _mustGoBackNow;
        /// <summary>
        /// Copied into each row's IsTabletFormFactor only when a table is received, so rows that
        /// already exist keep the old value.
        /// </summary>
        private bool _isTablet;

        #endregion

        #region externally bindable properties

        public string Heading { get { return Catalog.GetString("Select Source"); } }
        public string PromptNTRIPReturn { get { return Catalog.GetString("Return to Real-time Config"); } }
        public bool CanGoBack { get { return true; } }
        public override bool IsTopLevel => false;
        /// <summary>
        /// Assigned in Show from the settings workflow; it stays null before then, and both
        /// RefreshTables and the SelectedServerTable setter dereference it.
        /// </summary>
        public CorrectionsDataModel DataModel { get; private set; }

        public string RequestErrorMessage
        {
            get { return _requestErrorMessage; }
            // Also raises ShowRequestErrorMessage because that property is computed from this one.
            set { _requestErrorMessage = value; RaisePropertyChanged(() => RequestErrorMessage); RaisePropertyChanged(() => ShowRequestErrorMessage); }
        }

        public bool ShowRequestErrorMessage
        {
            // Hidden for both null and empty text, so an empty message behaves like no message.
            get { return !string.IsNullOrEmpty(RequestErrorMessage); }
        }

        public ObservableCollection<NTRIPServerTableDetail> ServerTableData
        {
            // Returns the same instance as ServerTableDataInternal, typed as ObservableCollection
            // for binding.
            get { return ServerTableDataInternal; }
        }

        internal ObservableRangeCollection<NTRIPServerTableDetail> ServerTableDataInternal
        {
            get
            {
                if (_serverTableData == null) { _serverTableData = new ObservableRangeCollection<NTRIPServerTableDetail>(); }
                return _serverTableData;
            }
            set
            {
                _serverTableData = value;
                RaisePropertyChanged(() => ServerTableData);
            }
        }

        #endregion

        #region CONSTRUCTOR

        public NTRIPServerTableViewModel(IMvxNavigationService navigationService)
            : base(navigationService)
        {
            _settings = Mvx.Resolve<IAppSettingsManager>();
            Title = Catalog.GetString("NTRIP");
        }

        #endregion

        public ICommand SelectNTRIPSourceCommand
        {
            get { return new MvxCommand<NTRIPServerTableDetail>(SelectNTRIPSource); }
        }

        /// <summary>
        /// An index at or past Count is ignored, and so is -1.
        /// </summary>
        private void SetSelectedItem(int selectedIndex)
        {
            if (ServerTableData == null || selectedIndex >= ServerTableData.Count) { return; }
            if (selectedIndex == -1) { return; }
            SelectNTRIPSource(ServerTableData[selectedIndex]);
        }

        /// <summary>
        /// Is refresh command available.
        /// </summary>
        public override bool Refreshable
        {
            get { return true; }
        }

        public bool RequestUnderway
        {
            get { return _requestUnderway; }
            set
            {
                _requestUnderway = value;
                RaisePropertyChanged(() => RequestUnderway);
            }
        }

        private void SelectNTRIPSource(NTRIPServerTableDetail detail)
        {
            if(detail != null)
            {
                detail.IsSelected = true;

                // Deselects at most one other row, the first selected row whose mount point
                // differs; rows are compared by MountPoint only here.
                var other = ServerTableData.FirstOrDefault(std => (std.IsSelected && std.MountPoint != detail.MountPoint));
                if (other != null) { other.IsSelected = false; }
                
                SelectedServerTable = detail;
                // If no request is running, the SelectedServerTable setter has already navigated
                // back; if one is running the setter skipped navigation, so it is done here, and
                // the view leaves exactly once either way.
                if (RequestUnderway) { GoBackToConfig(); }
            }        
        }

        public bool MustReturnToPreviousScreen
        {
            get { return _mustGoBackNow; }
            set
            {
                _mustGoBackNow = value;
                RaisePropertyChanged(() => MustReturnToPreviousScreen);
            }
        }

        /// <summary>
        /// Gets the refresh server table command.
        /// </summary>
        public IMvxCommand RefreshServerTableData
        {
            get { return new MvxCommand(RefreshTables); }
        }

        /// <summary>
        /// Refreshes the server table.
        /// </summary>
        public override void DoRefresh() { RefreshTables(); }

        public void RefreshTables()
        {
            // A second refresh while one is running is dropped rather than queued.
            if (RequestUnderway)
            {
                Log.Instance(this).Debug($"RefreshTables returning");
                return;
            }
            Log.Instance(this).Debug($"Starting request for NTRIP server table");
            // Rows are cleared before the request, so the list stays empty until the table arrives
            // or stays empty on failure.
            ServerTableDataInternal.Clear();

            // Set before the URI is parsed; every error path goes through
            // AdviseUserOfErrorResponse, which resets it so the user can retry.
            RequestUnderway = true;
            request = new NTRIPSourceTableRequest();
            request.SourceTableReceived += OnRequestedSourceTableReceived;
            request.RequestCompleted += OnRequestCompleted;
            request.HTTPStatusReceived += OnHttpResponseReceived;

            // Gives an empty string when the internet settings or their Uri are null; otherwise
            // the Uri is concatenated with an empty string to turn it into text.
            string fullUriString = DataModel.InternetSettings == null ? string.Empty : DataModel.InternetSettings.Uri == null ? string.Empty : DataModel.InternetSettings.Uri + String.Empty;
            Uri clientAddressAndPort;
            try
            {
                // RelativeOrAbsolute accepts more text than an absolute-only parse would, so host
                // and port text that does not form an absolute URI still reaches request.Start.
                clientAddressAndPort = new Uri(fullUriString, UriKind.RelativeOrAbsolute);
            }
            catch (Exception e)
            {
                Log.Instance(this).DebugFormat("URI in error: {0}", fullUriString);
                Log.Instance(this).Debug(e.Message, e);

                AdviseUserOfErrorResponse(Catalog.GetString("Invalid Host or Port. Please correct and try again."));
                return;
            }

            bool retVal = false;
            double latitude;
            double longitude;
            // The overload with coordinates is used only when the receiver has a usable latitude
            // and longitude.
            if (CurrentlyHavePosition(out latitude, out longitude))
            {
                retVal = request.Start(new NetworkConnection(clientAddressAndPort), latitude, longitude);
            }
            else
            {
                retVal = request.Start(new NetworkConnection(clientAddressAndPort));
            }
            // A false result from Start is reported with the same host and port message as a URI
            // parse failure.
            if (!retVal) { AdviseUserOfErrorResponse(Catalog.GetString("Invalid Host or Port. Please correct and try again.")); }
        }

        private bool CurrentlyHavePosition(out double latitude, out double longitude)
        {
            var receiverWorkflow = ReceiverWorkflow;
            // Both outputs stay NaN whenever the method returns false.
            latitude = double.NaN;
            longitude = double.NaN;

            if (receiverWorkflow == null) { return false; }
            if (receiverWorkflow.GNSSEngine == null) { return false; }
            if (receiverWorkflow.GNSSEngine.PositionSolution == null) { return false; }

            // Only LatLon and LatLonAlt solutions count, and then only if neither coordinate is
            // NaN.
            if (receiverWorkflow.GNSSEngine.PositionSolution.SolutionMode == PositionSolutionModeType.LatLon ||
                receiverWorkflow.GNSSEngine.PositionSolution.SolutionMode == PositionSolutionModeType.LatLonAlt)
            {
                if (!double.IsNaN(receiverWorkflow.GNSSEngine.PositionSolution.Position.Latitude) && 
                    !double.IsNaN(receiverWorkflow.GNSSEngine.PositionSolution.Position.Longitude))
                {
                    latitude = receiverWorkflow.GNSSEngine.PositionSolution.Position.Latitude;
                    longitude = receiverWorkflow.GNSSEngine.PositionSolution.Position.Longitude;
                    return true;
                }
            }
            return false;
        }

        private void OnHttpResponseReceived(HttpStatusCode param)
        {
            // OK only clears the flag; the rows themselves arrive through the separate
            // SourceTableReceived event.
            switch (param)
            {
                case HttpStatusCode.OK:
                    RequestUnderway = false;
                    break;
                case HttpStatusCode.NotFound:
                    AdviseUserOfErrorResponse(Catalog.GetString("Server not found"));
                    break;
                default:
                    // The status is formatted by its enum name; for example, a 401 gives
                    // "Unexpected response from server. Response: Unauthorized."
                    AdviseUserOfErrorResponse(Catalog.Format(Catalog.GetString("Unexpected response from server. Response: {0}."), param));
                    break;
            }
        }

        private void OnRequestCompleted(NTRIPRequestResponse param1, string param2)
        {
            Log.Instance(this).DebugFormat("Received NTRIPRequestResponse: {0}, {1}", param1, param2);
            // Success and HTTPResponse clear the flag without a message, because HTTP status
            // problems are reported by OnHttpResponseReceived.
            switch (param1)
            {
                case NTRIPRequestResponse.Success:
                    RequestUnderway = false;
                    break;
                case NTRIPRequestResponse.NoResponse:
                    AdviseUserOfErrorResponse(Catalog.GetString("No response from server"));
                    break;
                case NTRIPRequestResponse.NoConnection:
                    AdviseUserOfErrorResponse(Catalog.GetString("Internet connection unavailable"));
                    break;
                case NTRIPRequestResponse.HTTPResponse:
                    RequestUnderway = false;
                    break;
                default:
                    AdviseUserOfErrorResponse(Catalog.GetString("Unknown response from server"));
                    break;
            }
        }

        private void AdviseUserOfErrorResponse(string message)
        {
            // Clearing the flag first lets the next RefreshTables call pass its guard.
            RequestUnderway = false;
            RequestErrorMessage = message;
        }

        private void OnRequestedSourceTableReceived(NTRIPSourceTable ntripSourceTable)
        {
            Log.Instance(this).Debug("Processing response of NTRIP server table");
            // Rows are built on the thread that raised the event; only adding them to the bound
            // collection is moved to the UI thread.
            List<NTRIPServerTableDetail> entries = new List<NTRIPServerTableDetail>(ntripSourceTable.Entries.Count);

            foreach (NTRIPSourceTableEntry en in ntripSourceTable.Entries)
            {
                // A row starts selected when it matches the stored selection by both SourceID and
                // MountPoint.
                NTRIPServerTableDetail entry = new NTRIPServerTableDetail(NavigationService)
                {
                    ServerTable = en,
                    IsSelected = IsEntrySelected(en),
                    IsTabletFormFactor = IsTablet,
                };
                entries.Add(entry);
            }
            // AddRange adds the whole batch at once, and the handlers are removed in the same UI
            // call, so later events from this request are ignored.
            Mvx.Resolve<IUIInvoker>().Invoke(() =>
            {
                ServerTableDataInternal.AddRange(entries);
                // Unhooking also sets RequestUnderway to false, which makes later selections
                // navigate through the SelectedServerTable setter.
                UnhookRequestHandlers();
                RaisePropertyChanged(() => ServerTableData);
                RaisePropertyChanged(() => SelectedServerTable);
            });
        }

        public bool IsTablet
        {
            get { return _isTablet; }
            set { _isTablet = value; }
        }

        private bool IsEntrySelected(NTRIPSourceTableEntry entry)
        {
            // Returns false when nothing is stored or when the stored entry has no matching row.
            if (SelectedServerTable == null) { return false; }
            return entry.SourceID == SelectedServerTable.ServerTable.SourceID &&
                entry.MountPoint == SelectedServerTable.ServerTable.MountPoint;
        }

        #region All about Internet connectivity

        private void UnhookRequestHandlers()
        {
            // Calling this twice is harmless because the second call finds request null.
            if (request == null) { return; }
            request.SourceTableReceived -= OnRequestedSourceTableReceived;
            request.RequestCompleted -= OnRequestCompleted;
            request.HTTPStatusReceived -= OnHttpResponseReceived;
            request = null;
            RequestUnderway = false;
        }

        public bool IsInternetAvailable
        {
            get { return _internetAvailable.InternetConnectionStatus() == NetworkStatus.NotReachable ? true : false; }
        }

        #endregion

        public NTRIPServerTableDetail SelectedServerTable
        {
            get
            {
                // The selection is not held in a field; it is parsed each time from the NTRIP
                // settings' SourceDetails text, the same text the setter writes.
                var table = (DataModel == null || DataModel.NTRIPSettings == null ? null : NTRIPSourceTableEntry.FromString(DataModel.NTRIPSettings.SourceDetails));
                if (table == null) { return null; }

                // Returns null while the list is empty, so a stored selection only shows once rows
                // exist that match it on SourceID and MountPoint.
                if (ServerTableData.Any())
                {
                    return ServerTableData.FirstOrDefault(st => st.ServerTable.SourceID == table.SourceID &&
                        st.ServerTable.MountPoint == table.MountPoint);
                }
                return null;
            }
            set
            {
                // A null value leaves the stored settings unchanged.
                if (value == null) { return; }
                // Builds the new settings from the current NTRIP settings, so only SourceDetails
                // changes before the data model is updated.
                SettingsNTRIP sn = new SettingsNTRIP(DataModel.NTRIPSettings);
                if (sn != null) { sn.SourceDetails = NTRIPSourceTableEntry.ToString(value.ServerTable); }
                else { sn = new SettingsNTRIP(); }
                    
                DataModel.UpdateNTRIPSettings(sn);

                RaisePropertyChanged(() => SelectedServerTable);
                // Navigates back only when no request is running; SelectNTRIPSource handles the
                // other case.
                if (!RequestUnderway) { GoBackToConfig(); }
            }
        }

        public IMvxCommand GoBackToConfigCmd
        {
            get { return new MvxCommand(GoBackToConfig); }
        }

        public void GoBackToConfig()
        {
            // Clears the rows before navigating so that no stale table is shown if this view model
            // is shown again.
            ServerTableDataInternal.Clear();
            NavigationService.Navigate<CorrectionsViewModel>();
        }

        protected override void Show()
        {
            base.Show();
            // DataModel must be set before RefreshTables, which reads its internet settings to
            // build the URI.
            _settingsWorkflow = Mvx.Resolve<CorrectionSettingsWorkflow>();
            DataModel = _settingsWorkflow.DataModel;
            RefreshTables();
        }

        protected override void Hide()
        {
            // Depends on _settingsWorkflow set in Show. A request still running is detached so its
            // late events cannot update this view model after it is hidden.
            _settingsWorkflow.ChangeToEdit();
            if (RequestUnderway)
            {
                UnhookRequestHandlers();
            }
            base.Hide();
        }
    }
}
