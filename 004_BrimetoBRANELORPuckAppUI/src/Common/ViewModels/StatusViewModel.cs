/*
 * Drives the receiver status screen: it owns six detail sub-view-models and fills them from
 * receiver events that the base class routes to the OnGNSSEngine... overrides. Most handlers wrap
 * their writes in the UI invoker, so bound properties change on the thread that owns the view. The
 * source-selection properties (IsPrimarySource..., ...SourceDetails, ShouldShow...) hold no state
 * and are recomputed on every read from the engine's current configuration and capabilities. The
 * view only sees new values for them when the connection or configuration handlers raise change
 * notifications. Show replays the engine's cached last values through the same handlers, so the
 * screen fills without waiting for fresh events.
 */
using MvvmCross.Navigation;
using System;
using System.Linq;
using Brimeto.GNSSDirect;
using Brimeto.Logging;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity;
using Brimeto.BRANELOR.PuckApp.UI.Common.Abstractions;
using Brimeto.BRANELOR.PuckApp.UI.Common.RealtimeConfig;
using Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels.SubViews;
using Brimeto.BRANELOR.PuckApp.UI.Common.Utilities;
using static Brimeto.PacificBay.GNSS.Core.Constants.GNSSConstants;
using Brimeto.PacificBay.GNSS.Core.Constants;
using Brimeto.PacificBay.GNSS.Core.Data;
using Augmentation = Brimeto.GNSSDirect.Augmentation;
using GNSSType = Brimeto.GNSSDirect.GNSSType;
using OmniSTARSatelliteType = Brimeto.PacificBay.GNSS.Core.Constants.OmniSTARSatelliteType;
using SVBandDetails = Brimeto.GNSSDirect.SVBandDetails;
using SVBandType = Brimeto.GNSSDirect.SVBandType;
using SVID = Brimeto.GNSSDirect.SVID;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels
{
    /// <summary>
    /// Extends the connected-receiver base, which supplies GNSSEngine, IsReceiverConnected,
    /// IsLocationServices and _invoker and calls the overrides below as receiver data arrives.
    /// </summary>
    public class StatusViewModel : ConnectedReceiverViewModel
    {
        public StatusViewModel(IMvxNavigationService navigationService, IUIInvoker invoker)
            : base(navigationService, invoker)
        {
            Title = Vernacular.Catalog.GetString("Status");

            // The sub-view-models are created once and never replaced. Later handlers only mutate
            // their properties, so bindings to these instances stay valid for the life of this
            // view-model.
            GNSSDetails = new GNSSDetailsViewModel(this.NavigationService);
            ReceiverDetails = new ReceiverDetailsViewModel(this.NavigationService);
            RTXSatelliteDetails = new RTXSatelliteDetailsViewModel(this.NavigationService);
            InternetDetails = new InternetDetailsViewModel(this.NavigationService);
            SBASDetails = new SBASDetailsViewModel(this.NavigationService);
            UncorrectedDetails = new UncorrectedDetailsViewModel(this.NavigationService);
        }

        public string GNSSStatusLabel => Vernacular.Catalog.GetString("Location");
        public string ReceiverDetailsLabel => Vernacular.Catalog.GetString("Position Source");

        public string PrimarySourceLabel => Vernacular.Catalog.GetString("Primary Source");

        public string SecondarySourceLabel => Vernacular.Catalog.GetString("Secondary Source");

        public string TypeLabel => Vernacular.Catalog.GetString("Type");

        public GNSSDetailsViewModel GNSSDetails { get; private set; }
        public ReceiverDetailsViewModel ReceiverDetails { get; private set; }
        public RTXSatelliteDetailsViewModel RTXSatelliteDetails { get; private set; }
        public InternetDetailsViewModel InternetDetails { get; private set; }
        public SBASDetailsViewModel SBASDetails { get; private set; }
        public UncorrectedDetailsViewModel UncorrectedDetails { get; private set; }

        /// <summary>
        /// Picks the panel for the primary correction source with fixed precedence Internet, then
        /// RTX satellite, then SBAS, then the uncorrected fallback. With source
        /// OmniSTAR_and_Internet and both RTX capabilities, IsPrimarySourceInternet and
        /// IsPrimarySourceRTX are both true, so this returns the Internet panel and
        /// PrimaryPartTwoSourceDetails supplies the RTX satellite panel.
        /// </summary>
        public IPrimarySourceStatus PrimarySourceDetails
        {
            get
            {
                if (IsPrimarySourceInternet)
                    return InternetDetails;

                if (IsPrimarySourceRTX)
                    return RTXSatelliteDetails;
                if (IsPrimarySourceSBAS)
                    return SBASDetails;

                return UncorrectedDetails;
            }
        }

        /// <summary>
        /// Second half of a combined primary source: it yields the RTX satellite panel only when
        /// both the RTX and Internet checks pass, which the flags allow only for source
        /// OmniSTAR_and_Internet. Any other case falls back to the uncorrected panel.
        /// </summary>
        public IPrimarySourceStatus PrimaryPartTwoSourceDetails
        {
            get
            {
                if (IsPrimarySourceRTX && IsPrimarySourceInternet)
                    return RTXSatelliteDetails;

                return UncorrectedDetails;
            }
        }

        /// <summary>
        /// Returns the SBAS panel only when IsSecondarySourceSBAS holds. That check excludes an
        /// SBAS primary, so the SBAS panel is never chosen as both primary and secondary.
        /// </summary>
        public ISecondarySourceStatus SecondarySourceDetails
        {
            get
            {
                if (IsSecondarySourceSBAS)
                    return SBASDetails;

                return UncorrectedDetails;
            }
        }

        /// <summary>
        /// Requires a connection, non-null realtime settings and a primary source other than None.
        /// The null-conditional chain keeps a missing engine or configuration from throwing; it
        /// yields false instead.
        /// </summary>
        public bool ShouldShowPrimarySource
        {
            get
            {
                return IsReceiverConnected && GNSSEngine?.Configuration?.RealtimeSettings != null && (GNSSEngine.Configuration.RealtimeSettings.RTCSettings.Source != RTCSourceType.None);
            }
        }

        /// <summary>
        /// Same guard as ShouldShowPrimarySource, but tested against the backup source from the
        /// realtime settings.
        /// </summary>
        public bool ShouldShowSecondarySource
        {
            get
            {
                return IsReceiverConnected && GNSSEngine?.Configuration?.RealtimeSettings != null && (GNSSEngine.Configuration.RealtimeSettings.RTCSettings.BackupSource != RTCBackupSourceType.None);
            }
        }

        // show position type
        public bool IsGNSSReceiverConnected
        {
            // True only for a real GNSS receiver. A connection backed by the platform location
            // services returns false even while connected.
            get
            {
                return (IsReceiverConnected && !IsLocationServices);
            }
        }

        /// <summary>
        /// Each IsPrimarySource... and IsSecondarySource... check copies GNSSEngine into a local
        /// first, so all its null tests and later reads use the same instance. Any missing link
        /// (engine, connection, configuration, realtime settings, capabilities) yields false rather
        /// than throwing.
        /// </summary>
        public bool IsPrimarySourceRTX
        {
            get
            {
                var tempGNSSEngine = GNSSEngine;
                if ((tempGNSSEngine == null) || (!tempGNSSEngine.IsConnected))
                    return false;

                var receiverConfiguration = tempGNSSEngine.Configuration;
                if (receiverConfiguration == null)
                    return false;

                var realtimeSettings = receiverConfiguration.RealtimeSettings;
                if (realtimeSettings == null)
                    return false;

                var capabilities = tempGNSSEngine.Details.Capabilities;
                if (capabilities == null)
                    return false;

                // Both OmniSTAR-only and OmniSTAR_and_Internet count as RTX, but only if the
                // receiver reports RTX satellite capability. For example, OmniSTAR on a receiver
                // without that capability returns false, and the status falls back to other
                // panels.
                return realtimeSettings.RTCSettings.Source == RTCSourceType.OmniSTAR && capabilities.RTXSatelliteCapable ||
                       realtimeSettings.RTCSettings.Source == RTCSourceType.OmniSTAR_and_Internet && capabilities.RTXSatelliteCapable;
            }
        }

        public bool IsPrimarySourceInternet
        {
            get
            {
                var tempGNSSEngine = GNSSEngine;
                if ((tempGNSSEngine == null) || (!tempGNSSEngine.IsConnected))
                    return false;

                var receiverConfiguration = tempGNSSEngine.Configuration;
                if (receiverConfiguration == null)
                    return false;

                var realtimeSettings = receiverConfiguration.RealtimeSettings;
                if (realtimeSettings == null)
                    return false;

                var capabilities = tempGNSSEngine.Details.Capabilities;
                if (capabilities == null)
                    return false;

                // Plain Internet requires the general Internet realtime capability. The combined
                // OmniSTAR_and_Internet source requires RTX-over-Internet capability instead, so
                // the same configuration can pass here but fail IsPrimarySourceRTX, or the
                // reverse.
                return realtimeSettings.RTCSettings.Source == RTCSourceType.Internet && capabilities.InternetRealtimeCapable ||
                       realtimeSettings.RTCSettings.Source == RTCSourceType.OmniSTAR_and_Internet && capabilities.RTXInternetCapable;
            }
        }

        public bool IsPrimarySourceSBAS
        {
            get
            {
                var tempGNSSEngine = GNSSEngine;
                if ((tempGNSSEngine == null) || (!tempGNSSEngine.IsConnected))
                    return false;

                var receiverConfiguration = tempGNSSEngine.Configuration;
                if (receiverConfiguration == null)
                    return false;

                var realtimeSettings = receiverConfiguration.RealtimeSettings;
                if (realtimeSettings == null)
                    return false;

                var capabilities = tempGNSSEngine.Details.Capabilities;
                if (capabilities == null)
                    return false;

                // Capabilities are checked for null but not otherwise used. SBAS as primary is
                // reported only when the position does not come from location services.
                return realtimeSettings.RTCSettings.Source == RTCSourceType.SBAS && !IsLocationServices;
            }
        }

        public bool IsSecondarySourceSBAS
        {
            get
            {
                var tempGNSSEngine = GNSSEngine;
                if ((tempGNSSEngine == null) || (!tempGNSSEngine.IsConnected))
                    return false;

                var receiverConfiguration = tempGNSSEngine.Configuration;
                if (receiverConfiguration == null)
                    return false;

                var realtimeSettings = receiverConfiguration.RealtimeSettings;
                if (realtimeSettings == null)
                    return false;

                var capabilities = tempGNSSEngine.Details.Capabilities;
                if (capabilities == null)
                    return false;

                // The final !IsPrimarySourceSBAS re-runs the whole primary check. With SBAS as
                // both primary and backup, this returns false and SBAS is shown once, as primary.
                return realtimeSettings.RTCSettings.BackupSource == RTCBackupSourceType.SBAS && !IsLocationServices && !IsPrimarySourceSBAS;
            }
        }

        /// <summary>
        /// The source section appears for Internet, RTX or either SBAS role, and never for location
        /// services. An uncorrected-only configuration therefore hides it.
        /// </summary>
        public bool IsSourceSectionVisible => !IsLocationServices && (IsPrimarySourceInternet || IsPrimarySourceRTX || IsSBASSourceShown);

        public bool IsSBASSourceShown => IsPrimarySourceSBAS || IsSecondarySourceSBAS;



        /// <summary>
        /// Runs on connect and on disconnect, and Show also calls it directly. GNSS readings are
        /// cleared first so values from a previous receiver or session are not shown beside the new
        /// one.
        /// </summary>
        protected override void OnIsReceiverConnectedChanged(bool isReceiverConnected, AppGNSSEngine gnssEngine)
        {
            base.OnIsReceiverConnectedChanged(isReceiverConnected, gnssEngine);

            //Not particularly clear what this means if its false, but ClearGNSSDetails() appears to be reset of everything
            ClearGNSSDetails();

            // The source properties are computed rather than stored, so these notifications are
            // the only way bound views re-read them after the connection state flips.
            this.RaisePropertyChanged(() => PrimarySourceDetails);
            this.RaisePropertyChanged(() => PrimaryPartTwoSourceDetails);
            this.RaisePropertyChanged(() => SecondarySourceDetails);
            this.RaisePropertyChanged(() => IsSourceSectionVisible);
            this.RaisePropertyChanged(() => ShouldShowPrimarySource);
            this.RaisePropertyChanged(() => ShouldShowSecondarySource);
            this.RaisePropertyChanged(() => IsGNSSReceiverConnected);
            this.RaisePropertyChanged(() => IsPrimarySourceInternet);
            this.RaisePropertyChanged(() => IsPrimarySourceRTX);
            this.RaisePropertyChanged(() => IsPrimarySourceSBAS);
            this.RaisePropertyChanged(() => IsSecondarySourceSBAS);

            // Receiver identity is filled only while connected. On disconnect the fields become
            // empty strings, so the panel shows blanks rather than the last receiver's data.
            if (isReceiverConnected)
            {
                //Get the deviceID
                var deviceid = PositionSourceNameConverter.Convert(gnssEngine.Details.Info.DeviceID);
                ReceiverDetails.DeviceID = deviceid;

                // Get the firmware, x.yz (a) if the product is not beta. Otherwise, x.yz (a) (b)
                if (!gnssEngine.Details.Info.AlphaBetaFirmware)
                {
                    // Release firmware shows only the product version with two decimals in
                    // invariant culture, e.g. 5.1 becomes "5.10", regardless of device locale.
                    const string format = @"{0:F02}";
                    ReceiverDetails.FirmwareVersion = String.Format(System.Globalization.CultureInfo.InvariantCulture, format,
                        gnssEngine.Details.Info.ProductVersion.Value);
                }
                else
                {
                    // For alpha/beta firmware the argument indexes are swapped. The alpha/beta
                    // version comes first and the product version sits in parentheses, e.g.
                    // product 5.1 and alpha/beta 5.2 give "5.20 (5.10)".
                    const string format = @"{1:F02} ({0:F02})";
                    ReceiverDetails.FirmwareVersion = String.Format(System.Globalization.CultureInfo.InvariantCulture, format,
                        gnssEngine.Details.Info.ProductVersion.Value,
                        gnssEngine.Details.Info.AlphaBetaVersion.Value);
                }

                //Get the serial number
                ReceiverDetails.SerialNumber = gnssEngine.Details.Info.SerialID;
            }
            else
            {
                ReceiverDetails.DeviceID = String.Empty;
                ReceiverDetails.FirmwareVersion = String.Empty;
                ReceiverDetails.SerialNumber = String.Empty;
            }
        }

        /// <summary>
        /// Replays the engine's last known state through the same handlers used for live events, so
        /// the screen shows current data as soon as it opens. The connection handler runs first, so
        /// its clearing of GNSS details happens before the cached values are written back.
        /// </summary>
        protected override void Show()
        {
            base.Show();

            this.OnIsReceiverConnectedChanged(GNSSEngine.IsConnected, GNSSEngine);

            //Just in case we open the connected receiver view already receiving these events, or so we dont wait
            if (GNSSEngine.WeekTime != null && !GNSSEngine.PositionHasExpired)
            {
                OnGNSSEngineWeekTimeReceived(GNSSEngine.WeekTime);
            }

            // Tracking state is always replayed. TrackingState.Empty stands in for a missing
            // state, so the satellite breakdown is rebuilt with zero counts rather than left
            // stale.
            OnGNSSEngineTrackingStateReceived(GNSSEngine.TrackingState ?? TrackingState.Empty);

            if (GNSSEngine.RTCStatus != null)
            {
                OnGNSSEngineRTCStatusReceived(GNSSEngine.RTCStatus);
            }

            if (GNSSEngine.InternetStatus != null)
            {
                OnGNSSEngineInternetStatusReceived(GNSSEngine.InternetStatus);
            }

            if (GNSSEngine.OmniSTARStatus != null)
            {
                OnGNSSEngineOmniSTARStatusReceived(GNSSEngine.OmniSTARStatus);
            }

            if (GNSSEngine.SBASStatus != null)
            {
                OnGNSSEngineSBASStatusReceived(GNSSEngine.SBASStatus);
            }

            if (GNSSEngine.ITRFEpochStatus != null)
            {
                OnGNSSEngineITRFEpochStatusReceived(GNSSEngine.ITRFEpochStatus);
            }

            if (GNSSEngine.HardwareStatus != null)
            {
                OnGNSSEngineHardwareStatusReceived(GNSSEngine.HardwareStatus);
            }

            // Configuration is replayed only when connected, which refreshes the source-selection
            // bindings that depend on it.
            if (GNSSEngine.IsConnected && GNSSEngine.Configuration != null)
            {
                OnGNSSEngineConfigurationChanged(GNSSEngine.Configuration);
            }
        }

        /// <summary>
        /// Unwraps the change event and forwards only the new configuration to the private
        /// overload, which Show also calls with the engine's current configuration.
        /// </summary>
        protected override void OnGNSSEngineConfigurationChanged(ReceiverConfigurationChanged configurationChanged)
        {
            OnGNSSEngineConfigurationChanged(configurationChanged.Current);
        }

        private void OnGNSSEngineConfigurationChanged(ReceiverConfiguration configuration)
        {
            // Without realtime settings every source property would evaluate to false, so the
            // event is logged and no notifications are raised. The view keeps its previous source
            // layout.
            if (configuration.RealtimeSettings == null)
            {
                Log.Instance(this).Error("Received Configuration changed event with null realtime settings");
                return;
            }
            // The configuration is not read here. The notifications make the view re-evaluate the
            // computed source properties against the engine's configuration.
            _invoker.Invoke(() =>
            {
                this.RaisePropertyChanged(() => IsPrimarySourceRTX);
                this.RaisePropertyChanged(() => IsSourceSectionVisible);
                this.RaisePropertyChanged(() => IsPrimarySourceInternet);
                this.RaisePropertyChanged(() => PrimarySourceDetails);
                this.RaisePropertyChanged(() => PrimaryPartTwoSourceDetails);
                this.RaisePropertyChanged(() => SecondarySourceDetails);
                this.RaisePropertyChanged(() => ShouldShowPrimarySource);
                this.RaisePropertyChanged(() => IsPrimarySourceSBAS);
                this.RaisePropertyChanged(() => IsSBASSourceShown);
                this.RaisePropertyChanged(() => ShouldShowPrimarySource);
                this.RaisePropertyChanged(() => ShouldShowSecondarySource);
                this.RaisePropertyChanged(() => IsSecondarySourceSBAS);
            });
        }

        /// <summary>
        /// Converts the receiver's GPS week, milliseconds into the week and UTC offset in seconds
        /// into a DateTime for display. The casts narrow to the ushort/uint widths the GPSDateTime
        /// constructor takes.
        /// </summary>
        protected override void OnGNSSEngineWeekTimeReceived(WeekTime weekTime)
        {
            _invoker.Invoke(() =>
            {
                var receiverTime = new GPSDateTime((ushort)weekTime.Week,
                    (uint)weekTime.TimeOfWeekMS,
                    (ushort)weekTime.UTCOffsetSecs);

                GNSSDetails.ReceiverTime = receiverTime.ToDateTime();
            });
        }

        /// <summary>
        /// Only the first SBAS satellite in the list is reported. Its L1 band SNR, when present,
        /// becomes the signal strength, and the satellite's ID gives both the SBAS system and PRN.
        /// </summary>
        protected override void OnGNSSEngineSBASStatusReceived(RTCStatusSBAS sbas)
        {
            _invoker.Invoke(() =>
            {
                if (sbas.Satellites != null && sbas.Satellites.Count > 0)
                {
                    try
                    {
                        var firstSatellite = sbas.Satellites.First();
                        SVBandDetails l1band;
                        if (firstSatellite.Bands.TryGetValue(SVBandType.L1, out l1band))
                        {
                            SBASDetails.SignalStrength = l1band.SNR;
                        }
                        SBASDetails.SBASSVType = SVID.GetSBASSystem(firstSatellite.ID);
                        SBASDetails.SatelliteId = firstSatellite.ID.PRN;
                        // Returning here skips the reset below. The reset runs only when there are
                        // no satellites or when reading the first one threw.
                        return;
                    }
                    catch (Exception ex)
                    {
                        Log.Instance(this).Error(ex.Message, ex);
                    }
                }

                // Clears the SBAS panel to null IDs and zero strength when no usable satellite is
                // available.
                SBASDetails.SatelliteId = null;
                SBASDetails.SBASSVType = null;
                SBASDetails.SignalStrength = 0;
            });
        }

        protected override void OnGNSSEngineTrackingStateReceived(TrackingState trackingState)
        {

            _invoker.Invoke(() =>
            {
                // Builds one zeroed breakdown per GNSSType value in enum order. Each incoming
                // satellite is then counted into the entry whose list position equals the numeric
                // value of its system, which lines up when the enum's values run 0, 1, 2 and so
                // on.
                var systems = Enum.GetValues(typeof(GNSSType)).Cast<GNSSType>().Select(system =>
                {
                    return new SatelliteBreakdown
                    {
                        System = system,
                        InUse = 0,
                        Tracked = 0
                    };
                }).ToList();

                // If the tracked state is null we may need to operate on all of the breakdowns
                if (trackingState != null)
                {
                    // currentBreakdown is declared outside the loop. When an index is not below
                    // the list size, it is not reassigned and keeps whatever the previous
                    // iteration set.
                    int index = -1;
                    SatelliteBreakdown currentBreakdown = null;
                    foreach (var satDetails in trackingState)
                    {
                        // Update the index if possible
                        index = (int)satDetails.ID.System;
                        if (systems != null && index < systems.Count)
                        {
                            currentBreakdown = systems[index];
                        }

                        // Used and tracked are counted independently, so one satellite can raise
                        // both counts. For example, two tracked GPS satellites, one of them used,
                        // give GPS Tracked 2 and InUse 1.
                        if (satDetails.IsUsed)
                        {
                            currentBreakdown.InUse++;
                        }
                        if (satDetails.IsTracked)
                        {
                            currentBreakdown.Tracked++;
                        }
                    }
                }

                // #3181: filter out Unknown and Other system types
                systems.RemoveAll(st => st.System == GNSSType.Invalid || st.System == GNSSType.Other);
                // Update the breakdown
                GNSSDetails.Satellites = systems;

                // The trace check avoids walking the tracking state twice when trace logging is
                // off.
                if (Log.Instance(this).IsTraceEnabled)
                {
                    Log.Instance(this).TraceFormat("{0} satellites are tracked, {1} satellites are in use", trackingState.Count(sd => sd.IsTracked), trackingState.Count(sd => sd.IsUsed));
                }
            });
        }

        /// <summary>
        /// The GNSSEngine reference is copied once inside the invoked action, so the expiry check
        /// reads the engine current at dispatch time.
        /// </summary>
        protected override void OnGNSSEngineRTCStatusReceived(RTCStatus param)
        {
            _invoker.Invoke(() =>
            {
                var _dataPositionSource = GNSSEngine;
                // An RTCAge of -1 marks no age. Any other value is shown only while the engine
                // exists and its position is unexpired; otherwise the age becomes null so the view
                // shows nothing.
                GNSSDetails.CorrectionAge = ((param.RTCAge != -1) && (_dataPositionSource != null) && (!_dataPositionSource.PositionHasExpired)) ? param.RTCAge : (int?)null;

                // RTX errors are not copied when the position comes from location services.
                // GNSSDetails keeps whatever value it already had.
                if (!IsLocationServices)
                {
                    GNSSDetails.RTXError = param.RTXError;
                }
            });
        }

        protected override void OnGNSSEngineOmniSTARStatusReceived(RTCStatusOmniSTAR param)
        {
            _invoker.Invoke(() =>
            {
                this.RTXSatelliteDetails.SignalStrength = param.SNR;

                // Maps the OmniSTAR tracking status to a localized label. Any value outside the
                // four listed cases, including ones added to the enum later, shows as "Unknown".
                switch (param.Status)
                {
                    case OmniSTARStatusType.None:
                        this.RTXSatelliteDetails.TrackingStatus = Vernacular.Catalog.GetString("None");
                        break;
                    case OmniSTARStatusType.Off:
                        this.RTXSatelliteDetails.TrackingStatus = Vernacular.Catalog.GetString("Off");
                        break;
                    case OmniSTARStatusType.Searching:
                        this.RTXSatelliteDetails.TrackingStatus = Vernacular.Catalog.GetString("Searching");
                        break;
                    case OmniSTARStatusType.Acquired:
                        this.RTXSatelliteDetails.TrackingStatus = Vernacular.Catalog.GetString("Acquired");
                        break;
                    default:
                        this.RTXSatelliteDetails.TrackingStatus = Vernacular.Catalog.GetString("Unknown");
                        break;
                }

                // Packs the reported SVID, frequency and data rate into a frequency entry so the
                // same name lookup serves both the direct path and the table search below.
                var entry = new OmniSTAR.SVFrequencyEntry
                {
                    Satellite = (OmniSTARSatelliteType)param.SVID,
                    FrequencyHz = (uint)param.FrequencyHz,
                    DataRate = (ushort)param.DataRate
                };
                // A defined OmniSTARSatelliteType value means the SVID names a specific satellite,
                // so its name is used directly.
                if (Enum.IsDefined(typeof(OmniSTARSatelliteType), entry.Satellite))
                {
                    this.RTXSatelliteDetails.SatelliteName = GetSatelliteSourceName(entry);
                }
                else
                {
                    /* RTX can come down from any of the RTX satellites, and have the same settings (data-rate and frequency).
                     * To show something in the UI, we need to make a guess at which one it came down on. We will show a
                     * list, which will include at least one of the satellites, but could include several. We should only
                     * get into this case, when we have valid data rate and frequency. The outer enclosing if statement
                     * checks that param.SVID is not an OmniSTAR Satellite. And if it is not a valid effectively random
                     * number (non-OmniSTAR satellite).
                     */

                    var footprints = OmniSTAR.RTXFrequencies.Where(rf => (rf.DataRate == param.DataRate) && (rf.FrequencyHz == param.FrequencyHz));
                    // Every RTXFrequencies entry whose data rate and frequency both match is
                    // turned into a satellite name. Two matches A and B, for example, show as "A /
                    // B", and no match shows the localized "Unknown".
                    var footprintSatellites = footprints.Select(GetSatelliteSourceName).ToArray();

                    this.RTXSatelliteDetails.SatelliteName = footprintSatellites.Any() ? string.Join(" / ", footprintSatellites) : Vernacular.Catalog.GetString("Unknown", "Unknown RTX Satellite");
                }
                // The frequency is written on both branches, after the name.
                this.RTXSatelliteDetails.Frequency = (uint)param.FrequencyHz;
            });
        }

        /// <summary>
        /// Shares the satellite naming used by the correction settings UI, so the status screen and
        /// the settings screen label a satellite the same way.
        /// </summary>
        private string GetSatelliteSourceName(OmniSTAR.SVFrequencyEntry entry)
        {
            return CorrectionSettingsUIOptionsMaker.GetSatelliteSourceName(entry.Satellite);
        }

        /// <summary>
        /// Each Internet status event overwrites bytes received, connection time, server type and
        /// last error, so the panel always reflects the latest report rather than accumulating.
        /// </summary>
        protected override void OnGNSSEngineInternetStatusReceived(RTCStatusInternet param)
        {
            Log.Instance(this).TraceFormat("OnGNSSEngineInternetStatusReceived entered with param: {0}", param);
            _invoker.Invoke(() =>
            {
                this.InternetDetails.BytesReceived = param.BytesReceived;
                // TimeConnected is taken as whole seconds, e.g. 90 becomes a TimeSpan of 1 minute
                // 30 seconds.
                this.InternetDetails.TimeConnected = TimeSpan.FromSeconds(param.TimeConnected);

                switch (param.ServerType)
                {
                    case InternetServerType.None:
                        this.InternetDetails.ServerType = Vernacular.Catalog.GetString("None");
                        break;
                    case InternetServerType.NTRIP:
                        this.InternetDetails.ServerType = Vernacular.Catalog.GetString("NTRIP");
                        break;
                    case InternetServerType.RTX:
                        this.InternetDetails.ServerType = Vernacular.Catalog.GetString("RTX");
                        break;
                    case InternetServerType.Direct:
                        this.InternetDetails.ServerType = Vernacular.Catalog.GetString("Direct");
                        break;
                    default:
                        this.InternetDetails.ServerType = Vernacular.Catalog.GetString("Unknown");
                        break;
                }

                //Reset error, when receiving RTC_Internet_Status
                switch (param.ConnectionError)
                {
                    case InternetConnectionError.CannotOpenConnection:
                        this.InternetDetails.LastError = Vernacular.Catalog.GetString("Failed to connect to Internet correction source");
                        break;
                    case InternetConnectionError.ConnectionDropped:
                        this.InternetDetails.LastError = Vernacular.Catalog.GetString("Lost connection to Internet correction source");
                        break;
                    case InternetConnectionError.NoNetworkAvailable:
                        this.InternetDetails.LastError = Vernacular.Catalog.GetString("Network connection not available");
                        break;
                    case InternetConnectionError.NotAuthorised:
                        this.InternetDetails.LastError = Vernacular.Catalog.GetString("Invalid NTRIP username/password");
                        break;
                    case InternetConnectionError.ServerNotResponding:
                        this.InternetDetails.LastError = Vernacular.Catalog.GetString("Internet correction source not responding");
                        break;
                    case InternetConnectionError.InvalidSettings:
                        this.InternetDetails.LastError = Vernacular.Catalog.GetString("Bad configuration");
                        break;
                    case InternetConnectionError.WaitingForPosition:
                        this.InternetDetails.LastError = Vernacular.Catalog.GetString("Waiting for positions");
                        break;
                    case InternetConnectionError.None:
                        this.InternetDetails.LastError = Vernacular.Catalog.GetString("None");
                        break;
                    default:
                        this.InternetDetails.LastError = Vernacular.Catalog.GetString("Unknown");
                        break;
                }
            });
        }

        /// <summary>
        /// Calls the base handler first, then updates antenna and battery on the UI thread.
        /// </summary>
        protected override void OnGNSSEngineHardwareStatusReceived(HardwareStatus param)
        {
            base.OnGNSSEngineHardwareStatusReceived(param);

            _invoker.Invoke(() =>
            {
                this.GNSSDetails.Antenna = param.ExternalAntenna ?
                    Vernacular.Catalog.GetString("External") : Vernacular.Catalog.GetString("Internal");

                // Both formats pass through the localization catalog with a context note, so
                // translators can reword the charging suffix but keep the {0:P0} placeholder.
                var chargingFormat = Vernacular.Catalog.GetString("{0:P0} (charging)", "Battery charge percent");
                var notChargingFormat = Vernacular.Catalog.GetString("{0:P0}", "Battery charge percent");


                var chosenFormat = param.IsCharging ?
                    chargingFormat : notChargingFormat;

                // P0 multiplies by 100 and rounds to a whole percent, so a PowerPercent of 0.85
                // shows as 85 % (symbol placement depends on culture).
                this.ReceiverDetails.Battery = Vernacular.Catalog.Format(chosenFormat, param.PowerPercent);
            });
        }

        /// <summary>
        /// A null position leaves the GNSS panel as it is; only the base handler sees it. Expiry is
        /// handled separately by OnGNSSEnginePositionExpired.
        /// </summary>
        protected override void OnGNSSEnginePositionSolutionReceived(PositionSolution position)
        {
            base.OnGNSSEnginePositionSolutionReceived(position);

            if (position == null)
                return;

            _invoker.Invoke(() =>
            {
                // Old and None both show "None". ClockOnly shows "Time", since the receiver has a
                // time fix but no position.
                switch (position.SolutionMode)
                {
                    case PositionSolutionModeType.ClockOnly:
                        GNSSDetails.PositionType = Vernacular.Catalog.GetString("Time");
                        break;
                    case PositionSolutionModeType.LatLon:
                        GNSSDetails.PositionType = Vernacular.Catalog.GetString("2D", "2-dimensional");
                        break;
                    case PositionSolutionModeType.LatLonAlt:
                        GNSSDetails.PositionType = Vernacular.Catalog.GetString("3D", "3-dimensional");
                        break;
                    case PositionSolutionModeType.Old:
                    case PositionSolutionModeType.None:
                        GNSSDetails.PositionType = Vernacular.Catalog.GetString("None");
                        break;
                }

                // Horizontal accuracy exists for both 2D and 3D fixes and vertical accuracy only
                // for 3D. Each also needs CEA to be present; otherwise the value is NaN, which the
                // view treats as no value.
                var isTwoDimension = (new[] {PositionSolutionModeType.LatLon,
                    PositionSolutionModeType.LatLonAlt}.Contains(position.SolutionMode)) &&
                                     position.CEA != null;

                var isThreeD = PositionSolutionModeType.LatLonAlt == position.SolutionMode &&
                               position.CEA != null;

                GNSSDetails.HorizontalAccuracyInMetres = isTwoDimension ?
                    position.CEA.Horizontal :
                    Double.NaN;

                GNSSDetails.VerticalAccuracyInMetres = isThreeD ?
                    position.CEA.Vertical :
                    Double.NaN;

                if (position.SolutionMode == PositionSolutionModeType.LatLon ||
                    position.SolutionMode == PositionSolutionModeType.LatLonAlt)
                {
                    // Converts the solution's latitude and longitude from radians to degrees, e.g.
                    // 0.5 rad becomes about 28.65°.
                    GNSSDetails.Latitude = position.Position.Latitude * (180 / Math.PI);
                    GNSSDetails.Longitude = position.Position.Longitude * (180 / Math.PI);
                    this.GNSSDetails.AltitudeIsHAE = position.Position.AltitudeIsHAE;
                }
                else
                {
                    GNSSDetails.Latitude = null;
                    GNSSDetails.Longitude = null;
                    // Without a horizontal fix, coordinates are nulled and AltitudeIsHAE is reset
                    // so a stale datum flag is not shown.
                    this.GNSSDetails.AltitudeIsHAE = false;
                }

                if (position.SolutionMode == PositionSolutionModeType.LatLonAlt)
                {
                    // Altitude is set only for a 3D fix. 2D and no-fix modes use NaN, matching the
                    // cleared state.
                    GNSSDetails.Altitude = position.Position.Altitude;
                }
                else
                {
                    GNSSDetails.Altitude = double.NaN;
                }

                if (position.Augmentation != null)
                {
                    // An RTX augmentation engine takes precedence over the reported source, so the
                    // label is "RTX" whatever Source says.
                    if (position.Augmentation.Engine == Augmentation.EngineType.RTX)
                    {
                        GNSSDetails.CorrectionType = Vernacular.Catalog.GetString("RTX");
                    }
                    else
                    {
                        string correctionType = Vernacular.Catalog.GetString("None");
                        if (position.Augmentation != null)
                        {
                            switch (position.Augmentation.Source)
                            {
                                case Augmentation.SourceType.Internet:
                                    correctionType = Vernacular.Catalog.GetString("Internet");
                                    break;
                                case Augmentation.SourceType.SBAS:
                                    correctionType = Vernacular.Catalog.GetString("SBAS");
                                    break;
                                // A source of None also clears the correction age, so an age from
                                // an earlier corrected fix does not remain beside a "None"
                                // correction type.
                                case Augmentation.SourceType.None:
                                    correctionType = Vernacular.Catalog.GetString("None");
                                    GNSSDetails.CorrectionAge = null;
                                    break;
                                default:
                                    correctionType = Vernacular.Catalog.GetString("Unknown");
                                    break;
                            }
                            GNSSDetails.CorrectionType = correctionType;
                        }
                    }
                }
                else
                {
                    // A missing augmentation block means no correction is applied, so the type is
                    // set to "None".
                    GNSSDetails.CorrectionType = "None";
                }

                if (Log.Instance(this).IsTraceEnabled)
                {
                    Log.Instance(this).TraceFormat("{0} Satellites in use by position solution", position.Satellites == null ? 0 : position.Satellites.Count);
                }
            });
        }

        /// <summary>
        /// When the receiver reports the position as expired, every GNSS reading is cleared on the
        /// UI thread, including the receiver time.
        /// </summary>
        protected override void OnGNSSEnginePositionExpired()
        {
            _invoker.Invoke(() =>
            {
                ClearGNSSDetails();
            });
        }

        /// <summary>
        /// DateTime.MinValue stands for no time. The rest of the fields are reset by
        /// ClearGNSSDetailsExceptTime.
        /// </summary>
        private void ClearGNSSDetails()
        {
            GNSSDetails.ReceiverTime = DateTime.MinValue;
            ClearGNSSDetailsExceptTime();
        }

        /// <summary>
        /// Resets each position-derived field to its empty marker: NaN for numeric measurements,
        /// null for coordinates and correction age, and empty strings or RTXErrorType.None for
        /// labels and errors.
        /// </summary>
        private void ClearGNSSDetailsExceptTime()
        {
            GNSSDetails.HorizontalAccuracyInMetres = double.NaN;
            GNSSDetails.VerticalAccuracyInMetres = double.NaN;
            GNSSDetails.Latitude = null;
            GNSSDetails.Longitude = null;
            GNSSDetails.Altitude = double.NaN;
            GNSSDetails.PositionType = "";
            GNSSDetails.CorrectionType = "";
            GNSSDetails.CorrectionAge = null;
            GNSSDetails.RTXError = RTXErrorType.None;
            GNSSDetails.RTXErrorString = "";
        }
    }
}
