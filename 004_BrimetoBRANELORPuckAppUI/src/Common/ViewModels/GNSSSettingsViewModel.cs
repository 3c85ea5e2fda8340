/*
 * Backs the GNSS settings screen, presenting the elevation mask and each constellation switch as
 * option objects bound to a settings model that tracks pending edits. Each setter writes into the
 * model and re-raises ShowSaveCancelButtons, so ValuesHaveChanged drives the Apply/Cancel buttons.
 * Apply saves the model and asks the ReceiverWorkflow from the container to push the configuration
 * to the position source; Cancel reverts the edits and refreshes every option. Receiver events
 * (configuration changed, denied or ignored) compare the receiver's settings with the model into
 * _appMatchesSettings, which gates the mismatch message. ApplyCommand and CancelCommand stay null
 * until Show runs.
 */
using System;
using System.Linq;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity;
using Brimeto.BRANELOR.PuckApp.UI.Common.Abstractions;
using Brimeto.BRANELOR.PuckApp.UI.Common.Models;
using Brimeto.GNSSDirect;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels
{
    public class GNSSSettingsViewModel : ConnectedReceiverViewModel
    {
        /// <summary>
        /// Looked up once, when the type is initialized, and shared by every instance; the
        /// constellation names below are fixed text and do not go through the catalog.
        /// </summary>
        private static readonly String _promptApply = Vernacular.Catalog.GetString("Apply");
        private static readonly String _promptCancel = Vernacular.Catalog.GetString("Cancel");
        private static readonly String _promptElevationMask = Vernacular.Catalog.GetString("Elevation Mask");
        private static readonly String _promptGlonass = "GLONASS";
        private static readonly String _promptGalileo = "Galileo";
        private static readonly String _promptBeiDou = "BeiDou";
        private static readonly String _promptQZSS = "QZSS";

        /// <summary>
        /// Holds the edited values; its ValuesHaveChanged, Save, Cancel and CompareSettings back
        /// the button visibility, Apply, Cancel and the mismatch check.
        /// </summary>
        private GNSSSettingsModel _gnssSettingsModel;

        /// <summary>
        /// Nineteen entries from 0 to 90 in steps of 5. The getter of CurrentElevationMaskOption
        /// uses First, so the model's ElevationMask must equal one of these values: a mask of 12
        /// would make First throw InvalidOperationException.
        /// </summary>
        private readonly ElevationMaskOption[] _elevationMaskOptions =
        {
            new ElevationMaskOption() { Value = 0, Name = "0°" },
            new ElevationMaskOption() { Value = 5, Name = "5°" },
            new ElevationMaskOption() { Value = 10, Name = "10°" },
            new ElevationMaskOption() { Value = 15, Name = "15°" },
            new ElevationMaskOption() { Value = 20, Name = "20°" },
            new ElevationMaskOption() { Value = 25, Name = "25°" },
            new ElevationMaskOption() { Value = 30, Name = "30°" },
            new ElevationMaskOption() { Value = 35, Name = "35°" },
            new ElevationMaskOption() { Value = 40, Name = "40°" },
            new ElevationMaskOption() { Value = 45, Name = "45°" },
            new ElevationMaskOption() { Value = 50, Name = "50°" },
            new ElevationMaskOption() { Value = 55, Name = "55°" },
            new ElevationMaskOption() { Value = 60, Name = "60°" },
            new ElevationMaskOption() { Value = 65, Name = "65°" },
            new ElevationMaskOption() { Value = 70, Name = "70°" },
            new ElevationMaskOption() { Value = 75, Name = "75°" },
            new ElevationMaskOption() { Value = 80, Name = "80°" },
            new ElevationMaskOption() { Value = 85, Name = "85°" },
            new ElevationMaskOption() { Value = 90, Name = "90°" }
        };

        /// <summary>
        /// One entry for each bool value, so the First lookups on this array always find a match.
        /// </summary>
        private readonly OnOffOption[] _onOffOptions = {
                                                           new OnOffOption() { Value = true, Name = Vernacular.Catalog.GetString("On") },
                                                           new OnOffOption() { Value = false, Name = Vernacular.Catalog.GetString("Off") }
                                                       };
        public GNSSSettingsViewModel(IMvxNavigationService navigationService, IUIInvoker invoker) : base(navigationService, invoker)
        {
            Title = Vernacular.Catalog.GetString("GNSS");
            _gnssSettingsModel = new GNSSSettingsModel();
        }

      


        private void GNSSSettingsModel_GNSSSettingsModelChanged()
        {
            RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// Once the workflow reaches WaitingForGNSSEngineConfiguration or Initialized, the model is
        /// saved and applied to the source without the user pressing Apply.
        /// </summary>
        protected override void OnReceiverWorkflowStateChanged(ReceiverWorkflow workflow, Core.Common.Connectivity.Events.BasicWorkflowEventArgs eventArgs)
        {
            base.OnReceiverWorkflowStateChanged(workflow, eventArgs);
            if (workflow.CurrentState == WorkflowStatus.WaitingForGNSSEngineConfiguration ||
                workflow.CurrentState == WorkflowStatus.Initialized)
            {
                Save();
            }
        }

        public string PromptElevationMask => _promptElevationMask;

        public ElevationMaskOption CurrentElevationMaskOption
        {
            get
            {
                // Maps the model's stored byte back to the option instance held in the array.
                return ElevationMaskOptions.First(option => option.Value == _gnssSettingsModel.ElevationMask);
            }
            set
            {
                // The cast to byte cannot overflow for the listed values, which are 0 to 90.
                _gnssSettingsModel.ElevationMask = (byte)value.Value;
                RaisePropertyChanged(() => CurrentElevationMaskOption);
                // Re-raised because the edit may turn ValuesHaveChanged on or off.
                RaisePropertyChanged(() => ShowSaveCancelButtons);
            }
        }

        public ElevationMaskOption[] ElevationMaskOptions => _elevationMaskOptions;

        public String PromptGlonass => _promptGlonass;

        public String PromptGalileo => _promptGalileo;

        public String PromptBeiDou => _promptBeiDou;

        public String PromptQZSS => _promptQZSS;

        public bool ShowEnableSystems
        {
            get
            {
                // The engine is read once into a local, so the null checks and the capability read
                // use the same instance.
                var gnssEngine = GNSSEngine;
                // if capabilities is null or SystemConfigCapable is false we don't want to show this config - otherwise, we do.
                return gnssEngine?.Details?.Capabilities != null && gnssEngine.Details.Capabilities.SystemConfigCapable;
            }
        }

        public OnOffOption CurrentGlonassOption
        {
            get
            {
                return OnOffOptions.First(option => option.Value == _gnssSettingsModel.EnableGLONASS);
            }
            set
            {
                _gnssSettingsModel.EnableGLONASS = value.Value;
                RaisePropertyChanged(() => CurrentGlonassOption);
                RaisePropertyChanged(() => ShowSaveCancelButtons);
            }
        }

        public OnOffOption CurrentGalileoOption
        {
            get
            {
                return OnOffOptions.First(option => option.Value == _gnssSettingsModel.EnableGalileo);
            }
            set
            {
                _gnssSettingsModel.EnableGalileo = value.Value;
                RaisePropertyChanged(() => CurrentGalileoOption);
                RaisePropertyChanged(() => ShowSaveCancelButtons);
            }
        }

        public OnOffOption CurrentBeiDouOption
        {
            get
            {
                return OnOffOptions.First(option => option.Value == _gnssSettingsModel.EnableBeiDou);
            }
            set
            {
                _gnssSettingsModel.EnableBeiDou = value.Value;
                RaisePropertyChanged(() => CurrentBeiDouOption);
                RaisePropertyChanged(() => ShowSaveCancelButtons);
            }
        }

        public OnOffOption CurrentQZSSOption
        {
            get
            {
                return OnOffOptions.First(option => option.Value == _gnssSettingsModel.EnableQZSS);
            }
            set
            {
                _gnssSettingsModel.EnableQZSS = value.Value;
                RaisePropertyChanged(() => CurrentQZSSOption);
                RaisePropertyChanged(() => ShowSaveCancelButtons);
            }
        }
        public OnOffOption[] OnOffOptions => _onOffOptions;

        public String PromptApply => _promptApply;

        public String PromptCancel => _promptCancel;

        public bool ShowSaveCancelButtons => _gnssSettingsModel.ValuesHaveChanged;

        public bool ValuesHaveChanged => _gnssSettingsModel.ValuesHaveChanged;

        /// <summary>
        /// Null until Show creates it.
        /// </summary>
        public IMvxCommand ApplyCommand { get; private set; }

        public IMvxCommand CancelCommand { get; private set; }

        /// <summary>
        /// Order matters: the base is shown first, then the commands are created. The current
        /// configuration, if any, is then compared with the model. Last, every binding is refreshed
        /// so the view picks up the new commands and flags.
        /// </summary>
        protected override void Show()
        {
            base.Show();
            ApplyCommand = new MvxCommand(Save);
            CancelCommand = new MvxCommand(Cancel);

            if (GNSSEngine.Configuration != null)
            {
                OnGNSSEngineConfigurationChanged(GNSSEngine.Configuration);
            }
            RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// Commits the model first, then has the resolved workflow apply the configuration; the
        /// null-conditional call skips that step when no workflow resolves. The buttons re-read
        /// ValuesHaveChanged afterwards.
        /// </summary>
        private void Save()
        {
            _gnssSettingsModel.Save();

            var workflow = MvvmCross.Mvx.Resolve<ReceiverWorkflow>();
            workflow?.ApplyConfigurationToPositionSource();

            RaisePropertyChanged(() => ShowSaveCancelButtons);
        }

        /// <summary>
        /// After the model reverts, every option property is re-raised so each picker shows the
        /// restored value and the buttons hide or show to match.
        /// </summary>
        public void Cancel()
        {
            _gnssSettingsModel.Cancel();
            RaisePropertyChanged(() => CurrentElevationMaskOption);
            RaisePropertyChanged(() => CurrentGlonassOption);
            RaisePropertyChanged(() => CurrentGalileoOption);
            RaisePropertyChanged(() => CurrentBeiDouOption);
            RaisePropertyChanged(() => CurrentQZSSOption);
            RaisePropertyChanged(() => ShowSaveCancelButtons);
        }

        /// <summary>
        /// With pending edits, a confirmation is raised. When its callback reports false, the edits
        /// are reverted and the destination's command runs. The return value tells the caller
        /// whether the dialog was raised.
        /// </summary>
        public override bool ShowNavigationAlert(IPuckMenuItem destination)
        {
            if (_gnssSettingsModel.ValuesHaveChanged)
            {
                AlertService.Confirm(Vernacular.Catalog.GetString("Unsaved Changes"),
                                     Vernacular.Catalog.GetString("Leaving this screen will discard any changes. Do you wish to continue?"),
                                     Vernacular.Catalog.GetString("No"), Vernacular.Catalog.GetString("Yes"),
                                     result =>
                                     {
                                         if (!result)
                                         {
                                             Cancel();
                                             destination?.Command.Execute();
                                         }
                                     });
            }

            return _gnssSettingsModel.ValuesHaveChanged;
        }

        /// <summary>
        /// True when no receiver is connected, or when the connected source does not report
        /// ConfigurationCapable.
        /// </summary>
        public bool ShowSourceNotConfigurableMessage => !IsReceiverConnected || !IsSourceConfigurable;
        public bool HideSourceNotConfigurableMessage => !ShowSourceNotConfigurableMessage;

        /// <summary>
        /// Starts true, so no mismatch message shows before the first comparison.
        /// </summary>
        private bool _appMatchesSettings = true;
        /// <summary>
        /// Compares the settings of the configuration that was ignored, not the engine's current
        /// one.
        /// </summary>
        protected override void OnReceiverWorkflowConfigurationIgnored(ReceiverConfiguration configuration)
        {
            _appMatchesSettings = CompareSettings(configuration.ReceiverSettings);
            RaisePropertyChanged(() => ShowUnmatchingSettingsMessage);
        }

        /// <summary>
        /// Compares against the engine's current configuration. When there is none, null settings
        /// go to the model's comparison.
        /// </summary>
        protected override void OnGNSSEngineConfigurationChangeDenied(ReceiverConfigurationDenied configurationDenied)
        {
            var gnssEngine = GNSSEngine;
            if (gnssEngine != null)
            {
                ReceiverConfiguration configuration = gnssEngine.Configuration;

                ReceiverSettings settings = null;
                if (configuration != null)
                {
                    settings = configuration.ReceiverSettings;
                }

                _appMatchesSettings = CompareSettings(settings);
            }
            RaisePropertyChanged(() => ShowUnmatchingSettingsMessage);
        }

        protected override void OnGNSSEngineConfigurationChanged(ReceiverConfigurationChanged configurationChanged)
        {
            OnGNSSEngineConfigurationChanged(configurationChanged.Current);
        }

        /// <summary>
        /// Shared by Show and the change event. A null configuration gives null settings, and that
        /// null goes to CompareSettings as is.
        /// </summary>
        private void OnGNSSEngineConfigurationChanged(ReceiverConfiguration configuration)
        {
            ReceiverSettings settings = null;
            if (configuration != null)
            {
                settings = configuration.ReceiverSettings;
            }

            _appMatchesSettings = CompareSettings(settings);
            RaisePropertyChanged(() => ShowUnmatchingSettingsMessage);
        }

        private bool CompareSettings(ReceiverSettings fromReceiver)
        {
            return _gnssSettingsModel.CompareSettings(fromReceiver);
        }

        public bool IsSourceConfigurable
        {
            get
            {
                var gnssEngine = GNSSEngine;
                // if capabilities is null or ConfigurationCapable is false we don't want to show this config - otherwise, we do.
                return IsReceiverConnected && gnssEngine?.Details?.Capabilities != null && gnssEngine.Details.Capabilities.ConfigurationCapable;
            }
        }

        /// <summary>
        /// Shown only when every condition holds. For example, a receiver that is connected and
        /// configurable, with the screen not in editing mode and a failed comparison, shows the
        /// message; disconnecting hides it.
        /// </summary>
        public bool ShowUnmatchingSettingsMessage => !_appMatchesSettings && IsReceiverConnected && !IsEditingMode && !ShowSourceNotConfigurableMessage;

        public string UnmatchingSettingsMessage => Vernacular.Catalog.GetString("The source is not currently using this configuration. To use, click Apply.");

        public string PositionSourceNotConfigurableMessage => Vernacular.Catalog.GetString("The connected source is not configurable");

        /// <summary>
        /// Connection state feeds IsSourceConfigurable, ShowEnableSystems and both message flags,
        /// so every binding is refreshed, not just one property.
        /// </summary>
        protected override void OnIsReceiverConnectedChanged(bool isReceiverConnected, AppGNSSEngine gnssEngine)
        {
            base.OnIsReceiverConnectedChanged(isReceiverConnected, gnssEngine);
            RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// Pairs a model value with its display text; Value is compared with the model's
        /// ElevationMask.
        /// </summary>
        public class ElevationMaskOption
        {
            public int Value { get; set; }

            public String Name { get; set; }
        }

        /// <summary>
        /// Pairs a bool model value with its localized On/Off label.
        /// </summary>
        public class OnOffOption
        {
            public bool Value { get; set; }

            public String Name { get; set; }
        }
    }
}
