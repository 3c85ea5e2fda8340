/*
 * Runs a screen for choosing a receiver's correction sources (primary, secondary, internet server
 * and satellite), plus a second page that lists NTRIP source-table entries to pick from. The bound
 * properties read and write a shared CorrectionSettingsModel resolved in Show. Each setter raises
 * the properties that depend on it, then calls OnConfigurationChanged, and editing mode follows
 * the model's IsChanged flag. Show must run before any setter: it resolves the settings workflow,
 * hooks its events and builds the commands. Apply validates the inputs, saves user preferences,
 * copies the selections into the workflow's CorrectionsDataModel and asks the workflow to store
 * them. Receiver configuration events compare sanitized realtime settings to decide whether the
 * mismatch message shows.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.GNSSDirect;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.Events;
using Brimeto.BRANELOR.PuckApp.Core.Common.RealtimeConfig;
using Brimeto.BRANELOR.PuckApp.Core.Common.RealtimeConfig.Data;
using Brimeto.BRANELOR.PuckApp.Core.Common.RealtimeConfig.Workflow;
using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;
using Brimeto.BRANELOR.PuckApp.UI.Common.Abstractions;
using Brimeto.BRANELOR.PuckApp.UI.Common.RealtimeConfig;
using Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels.SubViews;
using Brimeto.PacificBay.Connections.Network;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.GNSS.Corrections;
using InternetServerType = Brimeto.GNSSDirect.InternetServerType;
using SettingsNTRIP = Brimeto.GNSSDirect.SettingsNTRIP;
using Brimeto.Logging;
using Vernacular;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Net;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels
{
    public class CorrectionsViewModel : ConnectedReceiverViewModel
	{
		#region Text

		/// <summary>
		/// The text follows ShowNTRIPTable, but a binding only re-reads it when Heading's change is
		/// raised, which ShowNTRIPServerTables does.
		/// </summary>
		public string Heading => ShowNTRIPTable ? Catalog.GetString("NTRIP") : Catalog.GetString("Corrections");
		public string HeadingAbbrev => Catalog.GetString("Real-time Config");
		public string HeadingInternetDirect => Catalog.GetString("Server Settings");
		public string HeadingNTRIPSource => Catalog.GetString("NTRIP Source");
		public string HeadingPrimarySource => Catalog.GetString("Primary");
		public string HeadingSatelliteSelectionType => Catalog.GetString("Satellite Selection");
		public string HeadingSatelliteSource => Catalog.GetString("Satellite Source");
		public string HeadingSatelliteSettings => Catalog.GetString("Custom Satellite Settings");
		public string HeadingSatelliteFrequency => Catalog.GetString("Frequency (MHz)");
		public string HeadingSatelliteDataRate => Catalog.GetString("Data Rate (bps)");
		public string HeadingSecondarySource => Catalog.GetString("Secondary");
		public string HeadingInternetSourceType => Catalog.GetString("Server");
		public string HeadingLoginDetails => Catalog.GetString("Login Details");
		public string PromptSatelliteFrequency => Catalog.GetString("Frequency (MHz)");
		public string PromptSatelliteDataRate => Catalog.GetString("Data Rate (bps)");
		public string PromptUrl => Catalog.GetString("Server");
		public string PromptPort => Catalog.GetString("Port");
		public string PromptEdit => Catalog.GetString("Edit");
		public string PromptApply => Catalog.GetString("Apply");
		public string PromptCancel => Catalog.GetString("Cancel");
		public string PromptNTRIPButton => Catalog.GetString("Select NTRIP Source");
		public string PromptNTRIPSource => Catalog.GetString("NTRIP Source");
		public string PromptSatelliteSource => Catalog.GetString("Satellite Source");
		public string PromptUsername => Catalog.GetString("Username");
		public string PromptPassword => Catalog.GetString("Password");
		public string UnmatchingConfigurationMessage => Catalog.GetString("The source is not currently using this configuration. To use, click Apply.");
		public string PositionSourceNotConfigurableMessage => Catalog.GetString("The connected source is not configurable");
		#endregion

		#region Exported properties for System.Bindings

		/// <summary>
		/// Null until Show resolves the settings workflow; UpdateDataModel and the
		/// SelectedServerTable getter check for that before use.
		/// </summary>
		public Brimeto.BRANELOR.PuckApp.Core.Common.RealtimeConfig.CorrectionsDataModel DataModel => _settingsWorkflow?.DataModel;
		/// <summary>
		/// Edit model resolved in Show. Getters fall back to null, "" or false while it is null,
		/// but setters use it directly, so no setter may run before Show.
		/// </summary>
		private CorrectionSettingsModel _persistentData;
		/// <summary>
		/// Resolved in Show; supplies UserPreferences for Apply, the sanitized settings used by
		/// CompareConfiguration, and the ReceiverConfigurationChanged event.
		/// </summary>
		private IAppSettingsManager _settingsManager;
		/// <summary>
		/// State machine driven through ChangeToDisplay, ChangeToEdit, ChangeToInitial,
		/// ChangeToDiscardChanges and ChangeToStoreChanges; its InitialStateEntered and
		/// DisplayStateEntered events are hooked in Show and unhooked in Hide.
		/// </summary>
		private CorrectionSettingsWorkflow _settingsWorkflow;
		private bool _showNTRIPTable;
		private bool _showBackButton;

		/// <summary>
		/// Only the inverse of IsDirty, so "equal" means the edit model reports no change, not a
		/// field-by-field comparison.
		/// </summary>
		public bool SettingsAreEqual => !IsDirty;
		/// <summary>
		/// Needs all four conditions: the last comparison found a difference, a receiver is
		/// connected, nothing is unsaved, and the not-configurable message is hidden. The flag
		/// starts true, so nothing shows before a comparison runs.
		/// </summary>
		public bool ShowUnmatchingConfigurationMessage => !_appMatchesReceiverConfiguration && IsReceiverConnected && !IsEditingMode && !ShowSourceNotConfigurableMessage;
		/// <summary>
		/// Shown when no receiver is connected, or when the connected one does not report
		/// ConfigurationCapable.
		/// </summary>
		public bool ShowSourceNotConfigurableMessage => !IsReceiverConnected || !IsSourceConfigurable;
		public bool HideSourceNotConfigurableMessage => !ShowSourceNotConfigurableMessage;
		public bool IsSourceConfigurable
		{
			get
			{
				// Reads GNSSEngine once so the null check and the capability reads below use the
				// same instance.
				AppGNSSEngine appEngine = GNSSEngine;
				return IsReceiverConnected && appEngine != null &&
					   appEngine.Details?.Capabilities != null && appEngine.Details.Capabilities.ConfigurationCapable;
			}
		}

		private bool ShowUtilityButtons => IsSourceConfigurable;
		/// <summary>
		/// Always false, so the Edit button never shows; editing mode comes from IsDirty instead.
		/// </summary>
		public bool ShowEditButton => false;
		/// <summary>
		/// Save and Cancel appear only on the config page, not on the NTRIP table page, for a
		/// configurable source with unsaved changes.
		/// </summary>
		public bool ShowSaveCancelButtons => !ShowNTRIPTable && ShowUtilityButtons && IsEditingMode;
		/// <summary>
		/// Tied to the model's IsChanged flag rather than to the workflow's Edit state, so calling
		/// ChangeToEdit alone does not make this true.
		/// </summary>
		public override bool IsEditingMode => IsDirty;
		private bool IsDirty => _persistentData == null ? false : _persistentData.IsChanged;
		public bool IsViewMode => !IsEditingMode;
		/// <summary>
		/// Server fields show only for the Internet primary type; RTXInternet, for example, leaves
		/// them hidden.
		/// </summary>
		public bool InternetSettingsVisible => (SelectedPrimarySource == null) ? false :
			(SelectedPrimarySource.UniqueType == CorrectionSettingsUIOptionsMaker.PrimarySourceType.CorrectionType.Internet);
		/// <summary>
		/// The satellite selection picker is for RTXSatellite and RTXAny only.
		/// </summary>
		public bool SatelliteSelectionTypeVisible => (SelectedPrimarySource == null) ? false :
			(SelectedPrimarySource.UniqueType == CorrectionSettingsUIOptionsMaker.PrimarySourceType.CorrectionType.RTXSatellite ||
			 SelectedPrimarySource.UniqueType == CorrectionSettingsUIOptionsMaker.PrimarySourceType.CorrectionType.RTXAny);
		/// <summary>
		/// The satellite list needs a satellite primary type and the Auto selection method; a null
		/// selection type hides it.
		/// </summary>
		public bool SatelliteTypeVisible => (SelectedPrimarySource == null) ? false :
			((SelectedPrimarySource.UniqueType == CorrectionSettingsUIOptionsMaker.PrimarySourceType.CorrectionType.RTXSatellite ||
			  SelectedPrimarySource.UniqueType == CorrectionSettingsUIOptionsMaker.PrimarySourceType.CorrectionType.RTXAny) &&
			 (SelectedSatelliteSelectionType != null && SelectedSatelliteSelectionType.Type == UserSettingsValues.SatelliteSelectionMethodType.Auto));
		/// <summary>
		/// The frequency and data-rate fields need a satellite primary type and the Custom
		/// selection method, so they never show together with the Auto satellite list.
		/// </summary>
		public bool SatelliteCustomFieldsVisible => (SelectedPrimarySource == null) ? false :
			((SelectedPrimarySource.UniqueType == CorrectionSettingsUIOptionsMaker.PrimarySourceType.CorrectionType.RTXSatellite ||
			  SelectedPrimarySource.UniqueType == CorrectionSettingsUIOptionsMaker.PrimarySourceType.CorrectionType.RTXAny) &&
			 (SelectedSatelliteSelectionType != null && SelectedSatelliteSelectionType.Type == UserSettingsValues.SatelliteSelectionMethodType.Custom));
		/// <summary>
		/// Both conditions are needed. If NTRIP stays selected as the server type but the primary
		/// changes to SBAS, InternetSettingsVisible turns false and these fields hide.
		/// </summary>
		public bool NTRIPSettingsVisible => (SelectedInternetSourceType == null) ? false :
			(SelectedInternetSourceType.SourceType == InternetServerType.NTRIP &&
			 InternetSettingsVisible);
		/// <summary>
		/// The secondary picker hides for Uncorrected, for SBAS and when no primary is chosen, and
		/// shows for every other primary type.
		/// </summary>
		public bool SecondarySourceVisible => (SelectedPrimarySource == null) ? false :
			(SelectedPrimarySource.UniqueType != CorrectionSettingsUIOptionsMaker.PrimarySourceType.CorrectionType.Uncorrected &&
			 SelectedPrimarySource.UniqueType != CorrectionSettingsUIOptionsMaker.PrimarySourceType.CorrectionType.SBAS);
		/// <summary>
		/// Checks only that the URL and port are non-empty and that there are unsaved changes;
		/// ShowNTRIPServerTables then also checks that both are valid.
		/// </summary>
		public bool NTRIPSelectionEnabled => IsEditingMode && !string.IsNullOrEmpty(PrimarySourceUrl) && !string.IsNullOrEmpty(PrimarySourcePort);

		private bool _viewHasErrors;

		/// <summary>
		/// Set true by ApplyConfiguration when validation fails; cleared by EditConfiguration and
		/// by an Apply that passes validation.
		/// </summary>
		public bool ViewHasErrors { get => _viewHasErrors; set { _viewHasErrors = value; RaisePropertyChanged(() => ViewHasErrors); } }

		private bool _urlFocused;
		/// <summary>
		/// Changing focus re-raises IsUrlValid so the view can re-check the address when the user
		/// enters or leaves the field.
		/// </summary>
		public bool UrlFieldFocused
		{
			get => _urlFocused;
			set
			{
				_urlFocused = value;
				RaisePropertyChanged(() => UrlFieldFocused);
				RaisePropertyChanged(() => IsUrlValid);
			}
		}

		/// <summary>
		/// Test the validity of the URL on the settings model
		/// </summary>
		public bool IsUrlValid => _persistentData == null ? false :
			DataValidator.IsUrlValid(_persistentData.PrimarySourceUrl);

		private bool _portFocused;
		/// <summary>
		/// Same pattern as UrlFieldFocused, re-raising IsPortValid when focus moves.
		/// </summary>
		public bool PortFieldFocused
		{
			get => _portFocused;
			set
			{
				_portFocused = value;
				RaisePropertyChanged(() => PortFieldFocused);
				RaisePropertyChanged(() => IsPortValid);
			}
		}

		/// <summary>
		/// Test the validity of the port on the settings model
		/// </summary>
		public bool IsPortValid => _persistentData == null ? false :
			DataValidator.IsPortValid(_persistentData.PrimarySourcePort);

		/// <summary>
		/// Test the validity of the NTRIP source in the settings model
		/// </summary>
		public bool IsNTRIPTableValid => _persistentData == null ? false :
			(_persistentData.NTRIPTable == null ? false : !string.IsNullOrEmpty(_persistentData.NTRIPTable.SourceID));

		private bool _satelliteFocused;

		/// <summary>
		/// Re-raises IsSatelliteFrequencyValid when focus moves, so frequency validity is
		/// re-checked on entering or leaving the field.
		/// </summary>
		public bool SatelliteFieldFocused
		{
			get => _satelliteFocused;
			set
			{
				_satelliteFocused = value;
				RaisePropertyChanged(() => SatelliteFieldFocused);
				RaisePropertyChanged(() => IsSatelliteFrequencyValid);
			}
		}

		/// <summary>
		/// Test the validity of the Custom Satellite Frequency on the settings model
		/// </summary>
		public bool IsSatelliteFrequencyValid => _persistentData == null ? false :
			DataValidator.IsCustomSatelliteFrequencyValid(_persistentData.SatelliteFrequency);

		private bool _navigateToHome;

		/// <summary>
		/// Set true in the Disconnected branch of OnReceiverWorkflowStateChanged, just before
		/// navigating to the home view model.
		/// </summary>
		public bool NavigateToHome
		{
			get => _navigateToHome;
			set
			{
				_navigateToHome = value;
				RaisePropertyChanged(() => NavigateToHome);
			}
		}

		/// <summary>
		/// The commands are assigned by SetupCommands during each Show and stay null before it.
		/// </summary>
		public IMvxCommand ApplyCommand { get; private set; }

		public IMvxCommand EditCommand { get; private set; }

		public IMvxCommand CancelCommand { get; private set; }

		public IMvxCommand OpenNTRIPTableViewCommand { get; private set; }

		public bool ShowBackButton
		{
			get { return _showBackButton; }
			set
			{
				_showBackButton = value;
				RaisePropertyChanged(() => ShowBackButton);
			}
		}

		/// <summary>
		/// Switches between the config page and the NTRIP table page. ShowSaveCancelButtons is
		/// re-raised because it is false while the table is shown.
		/// </summary>
		public bool ShowNTRIPTable
		{
			get { return _showNTRIPTable; }
			set
			{
				_showNTRIPTable = value;
				RaisePropertyChanged(() => ShowNTRIPTable);
				RaisePropertyChanged(() => ShowSaveCancelButtons);
			}
		}

		/// <summary>
		/// The option lists come straight from the edit model and are null before Show;
		/// RaisePropertiesChanged re-raises them after connection changes.
		/// </summary>
		public List<CorrectionSettingsUIOptionsMaker.PrimarySourceType> ValidPrimarySources => _persistentData == null ? null :
			_persistentData.ValidPrimarySources;

		public List<CorrectionSettingsUIOptionsMaker.SecondarySourceType> ValidSecondarySources => _persistentData == null ? null :
			_persistentData.ValidSecondarySources;

		public List<CorrectionSettingsUIOptionsMaker.InternetSourceType> ValidInternetSourceTypes => _persistentData == null ? null :
			_persistentData.ValidInternetSourceTypes;

		public List<CorrectionSettingsUIOptionsMaker.SatelliteSourceType> ValidSatelliteSourceTypes => _persistentData == null ? null :
			_persistentData.ValidSatelliteSourceTypes;

		public List<CorrectionSettingsUIOptionsMaker.SatelliteSelectionType> SatelliteSelectionTypes => _persistentData == null ? null :
			_persistentData.SatelliteSelectionTypes;

		public List<CorrectionSettingsUIOptionsMaker.SatelliteDataRateType> SatelliteDataRates => _persistentData == null ? null :
			_persistentData.SatelliteDataRates;

		/// <summary>
		/// The primary source controls the internet, satellite, NTRIP and secondary sections, so
		/// every one of their visibility flags and selections is re-raised for the bindings to
		/// re-read.
		/// </summary>
		public CorrectionSettingsUIOptionsMaker.PrimarySourceType SelectedPrimarySource
		{
			get => _persistentData == null ? null : _persistentData.SelectedPrimarySource;
			set
			{
				_persistentData.SelectedPrimarySource = value;
				RaisePropertyChanged(() => SelectedPrimarySource);
				RaisePropertyChanged(() => SelectedInternetSourceType);
				RaisePropertyChanged(() => InternetSettingsVisible);
				RaisePropertyChanged(() => SatelliteSelectionTypeVisible);
				RaisePropertyChanged(() => SatelliteTypeVisible);
				RaisePropertyChanged(() => SatelliteCustomFieldsVisible);
				RaisePropertyChanged(() => NTRIPSettingsVisible);
				RaisePropertyChanged(() => SelectedSecondarySourceType);
				RaisePropertyChanged(() => SecondarySourceVisible);
				RaisePropertyChanged(() => ValidSecondarySources);

				// Re-evaluates the dirty-driven state (editing mode, Save/Cancel, mismatch
				// message) after the write.
				OnConfigurationChanged();
			}
		}

		public CorrectionSettingsUIOptionsMaker.SecondarySourceType SelectedSecondarySourceType
		{
			get => _persistentData == null ? null : _persistentData.SelectedSecondarySourceType;
			set
			{
				_persistentData.SelectedSecondarySourceType = value;
				RaisePropertyChanged(() => SelectedSecondarySourceType);
				OnConfigurationChanged();
			}
		}

		public CorrectionSettingsUIOptionsMaker.InternetSourceType SelectedInternetSourceType
		{
			get => _persistentData == null ? null : _persistentData.SelectedInternetSourceType;
			set
			{
				_persistentData.SelectedInternetSourceType = value;
				RaisePropertyChanged(() => SelectedInternetSourceType);
				RaisePropertyChanged(() => NTRIPSettingsVisible);
				OnConfigurationChanged();
			}
		}

		public CorrectionSettingsUIOptionsMaker.SatelliteSourceType SelectedSatelliteSourceType
		{
			get => _persistentData == null ? null : _persistentData.SelectedSatelliteSourceType;
			set
			{
				_persistentData.SelectedSatelliteSourceType = value;
				RaisePropertyChanged(() => SelectedSatelliteSourceType);
				OnConfigurationChanged();
			}
		}

		public CorrectionSettingsUIOptionsMaker.SatelliteSelectionType SelectedSatelliteSelectionType
		{
			get => _persistentData == null ? null : _persistentData.SelectedSatelliteSelectionType;
			set
			{
				// A null value, such as a cleared picker, is replaced by the first selection type,
				// so later reads of .Type do not meet null; an empty list makes ElementAt throw.
				_persistentData.SelectedSatelliteSelectionType = value == null ? _persistentData.SatelliteSelectionTypes.ElementAt(0) : value;
				RaisePropertyChanged(() => SelectedSatelliteSelectionType);
				RaisePropertyChanged(() => SatelliteTypeVisible);
				RaisePropertyChanged(() => SatelliteCustomFieldsVisible);

				OnConfigurationChanged();
			}
		}

		/// <summary>
		/// Custom maps to OmniSTARSatelliteType.Custom, and Auto maps to the chosen satellite. Any
		/// other selection method, or Auto with no satellite chosen (the saved one is not offered),
		/// yields AutoSelect. This requires a selection type to be set.
		/// </summary>
		private OmniSTARSatelliteType GetSatelliteSourceType()
		{
			OmniSTARSatelliteType sourceType = OmniSTARSatelliteType.AutoSelect;
			if (_persistentData.SelectedSatelliteSelectionType.Type == UserSettingsValues.SatelliteSelectionMethodType.Custom)
				sourceType = OmniSTARSatelliteType.Custom;
			else if (_persistentData.SelectedSatelliteSelectionType.Type == UserSettingsValues.SatelliteSelectionMethodType.Auto && _persistentData.SelectedSatelliteSourceType != null)
				sourceType = _persistentData.SelectedSatelliteSourceType.Source.Satellite;
			return sourceType;
		}

		public string SatelliteFrequency
		{
			get => _persistentData == null ? "" : _persistentData.SatelliteFrequency;
			set
			{
				_persistentData.SatelliteFrequency = value;
				RaisePropertyChanged(() => SatelliteFrequency);
				OnConfigurationChanged();
			}
		}

		private CorrectionSettingsUIOptionsMaker.SatelliteDataRateType _satelliteDataRate = new CorrectionSettingsUIOptionsMaker.SatelliteDataRateType() { Name = "600" };

		public CorrectionSettingsUIOptionsMaker.SatelliteDataRateType SatelliteDataRate
		{
			get => _persistentData == null ? null : _persistentData.SatelliteDataRate;
			set
			{
				// Like the selection type, a null data rate falls back to the first entry of
				// SatelliteDataRates.
				_persistentData.SatelliteDataRate = value == null ? _persistentData.SatelliteDataRates.ElementAt(0) : value;
				RaisePropertyChanged(() => SatelliteDataRate);
				OnConfigurationChanged();
			}
		}

		/// <summary>
		/// The URL is one of the two inputs that enable NTRIP selection and build the server
		/// address, so the NTRIP entry, its validity, its caption and the enable flag are all
		/// re-raised.
		/// </summary>
		public string PrimarySourceUrl
		{
			get => _persistentData == null ? "" : _persistentData.PrimarySourceUrl;
			set
			{
				_persistentData.PrimarySourceUrl = value;
				RaisePropertyChanged(() => PrimarySourceUrl);
				RaisePropertyChanged(() => IsUrlValid);
				RaisePropertyChanged(() => NTRIPTable);
				RaisePropertyChanged(() => IsNTRIPTableValid);
				RaisePropertyChanged(() => NTRIPTableSourceID);
				RaisePropertyChanged(() => NTRIPSelectionEnabled);
				OnConfigurationChanged();
			}
		}


		/// <summary>
		/// Returns whether or not the URL value has changed
		/// </summary>
		/// <param name="newValue">The value to check against</param>
		/// <returns>Whether or not the url has changed</returns>
		public bool UrlHasChanged(string newValue)
		{
			// False when there is no model. Otherwise an ordinal, case-sensitive comparison: a
			// stored "Host" against "host" reports a change. A null stored URL throws.
			return _persistentData != null && !_persistentData.PrimarySourceUrl.Equals(newValue);
		}

		/// <summary>
		/// Kept as text and parsed only in GetInternetServerAddress; it raises the same dependents
		/// as the URL.
		/// </summary>
		public string PrimarySourcePort
		{
			get => _persistentData == null ? "" : _persistentData.PrimarySourcePort;
			set
			{
				_persistentData.PrimarySourcePort = value;
				RaisePropertyChanged(() => PrimarySourcePort);
				RaisePropertyChanged(() => IsPortValid);
				RaisePropertyChanged(() => NTRIPTable);
				RaisePropertyChanged(() => IsNTRIPTableValid);
				RaisePropertyChanged(() => NTRIPTableSourceID);
				RaisePropertyChanged(() => NTRIPSelectionEnabled);
				OnConfigurationChanged();
			}
		}

		/// <summary>
		/// Returns whether or not the Port value has changed
		/// </summary>
		/// <param name="newValue">The value to check against</param>
		/// <returns>Whether or not the port has changed</returns>
		public bool PortHasChanged(string newValue)
		{
			// The port is compared as text, so "080" against a stored "80" counts as changed.
			return _persistentData != null && !_persistentData.PrimarySourcePort.Equals(newValue);
		}

		public string PrimarySourceUsername
		{
			get => _persistentData == null ? "" : _persistentData.PrimarySourceUsername;
			set
			{
				_persistentData.PrimarySourceUsername = value;
				RaisePropertyChanged(() => PrimarySourceUsername);
				OnConfigurationChanged();
			}
		}

		public string PrimarySourcePassword
		{
			get => _persistentData == null ? "" : _persistentData.PrimarySourcePassword;
			set
			{
				_persistentData.PrimarySourcePassword = value;
				RaisePropertyChanged(() => PrimarySourcePassword);
				OnConfigurationChanged();
			}
		}

		/// <summary>
		/// The chosen source-table entry, held in the edit model. IsNTRIPTableValid also requires a
		/// non-empty SourceID.
		/// </summary>
		public NTRIPSourceTableEntry NTRIPTable
		{
			get => _persistentData == null ? null : _persistentData.NTRIPTable;
			set
			{
				_persistentData.NTRIPTable = value;
				RaisePropertyChanged(() => NTRIPTable);
				RaisePropertyChanged(() => NTRIPTableSourceID);
				RaisePropertyChanged(() => IsNTRIPTableValid);
				OnConfigurationChanged();
			}
		}

		/// <summary>
		/// Doubles as the button caption: the "Select NTRIP Source" prompt until an entry is
		/// chosen, then that entry's SourceID.
		/// </summary>
		public string NTRIPTableSourceID => _persistentData == null || _persistentData.NTRIPTable == null ?
			PromptNTRIPButton : _persistentData.NTRIPTable.SourceID;
		#endregion
		#region Constructor
		/// <summary>
		/// Only sets the title; services, events and commands are set up in Show.
		/// </summary>
		public CorrectionsViewModel(IMvxNavigationService navigationService, IUIInvoker invoker) : base(navigationService, invoker)
		{
			Title = Catalog.GetString("Corrections");
		}
		#endregion

		#region UI methods


		/// <summary>
		/// Starts true so the mismatch message stays hidden until a receiver configuration has been
		/// compared.
		/// </summary>
		private bool _appMatchesReceiverConfiguration = true;
		/// <summary>
		/// Does nothing unless both URL and port pass validation. Otherwise it switches to the
		/// table page and starts a fetch through DoRefresh, which calls RefreshTables.
		/// </summary>
		public void ShowNTRIPServerTables()
		{
			Log.Instance(this).Info("ShowNTRIPServerTables entered");
			if (!IsUrlValid || !IsPortValid)
			{
				return;
			}

			RaisePropertyChanged(() => Heading);
			ShowBackButton = true;
			ShowNTRIPTable = true;

			DoRefresh();
		}

		/// <summary>
		/// Returns false, letting navigation go ahead, when nothing is unsaved, when the workflow
		/// is storing changes, when settings are equal, or when the receiver workflow is not
		/// Initialized. Otherwise it opens a confirmation and returns IsEditingMode, which is true
		/// there.
		/// </summary>
		public override bool ShowNavigationAlert(IPuckMenuItem destination)
		{
			if (IsEditingMode)
			{
				if (_settingsWorkflow != null && _settingsWorkflow.State == CorrectionSettingsWorkflow.CurrentState.StoreChanges)
				{
					return false;
				}

				if (SettingsAreEqual)
				{
					//Leaving and settings are identical (maybe user made changes and changed back to original settings)
					//Should not be leaving with Edit state so gotta get out of edit and discard.
					CompleteConfiguration(true);
					return false;
				}

				//something has changed and we are in edit mode
				RaisePropertyChanged(() => ShowEditButton);
				RaisePropertyChanged(() => ShowSaveCancelButtons);

				// A receiver workflow in any state other than Initialized lets navigation go ahead
				// without asking.
				var receiverWorkflow = ReceiverWorkflow;
				if (receiverWorkflow != null && receiverWorkflow.CurrentState != WorkflowStatus.Initialized)
				{
					return false;
				}

				// When the callback reports false, the chosen destination is recorded and changes
				// are discarded with exiting set to true. Any other result leaves navigation to
				// carry on.
				AlertService.Confirm(
					Catalog.GetString("Unsaved Changes"),
					Catalog.GetString("Leaving this screen will discard any changes. Do you wish to continue?"),
					Catalog.GetString("No"),
					Catalog.GetString("Yes"),
					(result) =>
					{
						if (result == false)
						{
							if (destination != null)
							{
								// Stored so that OnSettingsInitialStateEntered can run this menu
								// item's command once the settings workflow enters its Initial
								// state.
								_navigatingAwayTarget = destination;
							}

							CompleteConfiguration(result == false);
						}
						else
						{
							//do nothing as we are already navigating
						}
					});
			}

			return IsEditingMode;
		}

		private IPuckMenuItem _navigatingAwayTarget;

		/// <summary>
		/// Updates the Realtime Data Model that is passed to the receiver
		/// </summary>
		public void UpdateDataModel()
		{
			// Copies every selection from the edit model into the workflow's CorrectionsDataModel.
			// The primary, internet, satellite-selection and secondary selections are read without
			// null checks, so all of them must be set.
			CorrectionsDataModel settings = DataModel;
			if (settings != null)
			{
				settings.UpdatePrimarySource(GetPrimarySourceType(SelectedPrimarySource.UniqueType));
				settings.UpdateInternetSource(SelectedInternetSourceType.SourceType);

				// Frequency and data rate stay empty unless the Custom method is selected; the
				// DataValidator conversions decide what empty text becomes.
				string frequency = string.Empty;
				string dataRate = string.Empty;
				if (SelectedSatelliteSelectionType.Type == UserSettingsValues.SatelliteSelectionMethodType.Custom)
				{
					dataRate = SatelliteDataRate.Name;
					frequency = SatelliteFrequency;
				}

				// Satellite settings are always rebuilt with the RTX service type and the result
				// of GetSatelliteSourceType, whatever primary source is chosen.
				settings.UpdateSatelliteSource(new RTCSettingsOmniSTAR(OmniSTARServiceType.RTX, GetSatelliteSourceType(),
					DataValidator.ConvertSatelliteFrequency(frequency), DataValidator.ConvertDataRate(dataRate)));
				// Receives null when the URL or port is invalid, because GetInternetServerAddress
				// builds no URI then.
				settings.UpdateInternetServerUri(GetInternetServerAddress());

				// NTRIP settings are only written when an entry has been chosen; otherwise the
				// data model's NTRIP settings are left as they were.
				if (NTRIPTable != null)
				{
					settings.UpdateNTRIPSettings(new SettingsNTRIP(NTRIPSourceTableEntry.ToString(NTRIPTable),
						PrimarySourceUsername, PrimarySourcePassword));
				}

				settings.UpdateSecondarySource(SelectedSecondarySourceType.SourceType);
			}
		}

		/// <summary>
		/// Clears earlier error marking, moves the workflow to Edit, and re-raises the
		/// editing-related properties. EditCommand calls this.
		/// </summary>
		public void EditConfiguration()
		{
			ViewHasErrors = false;
			_settingsWorkflow.ChangeToEdit();

			RaisePropertyChanged(() => IsEditingMode);
			RaisePropertyChanged(() => IsViewMode);
			RaisePropertyChanged(() => NTRIPSelectionEnabled);
			RaisePropertyChanged(() => IsNTRIPTableValid);
			RaisePropertyChanged(() => ShowEditButton);
			RaisePropertyChanged(() => ShowSaveCancelButtons);
			RaisePropertyChanged(() => ShowUnmatchingConfigurationMessage);
		}

		/// <summary>
		/// The exiting flag is passed on to the workflow: CancelCommand passes false, while the
		/// navigation alert and the disconnect path pass true.
		/// </summary>
		public void CancelToLastConfiguration(bool exiting)
		{
			_settingsWorkflow.ChangeToDiscardChanges(exiting);
		}

		/// <summary>
		/// Leaves the NTRIP page: clears any request error and hides both the back button and the
		/// table.
		/// </summary>
		public void DismissNTRIPTable()
		{
			RequestErrorMessage = null;
			ShowBackButton = false;
			ShowNTRIPTable = false;
		}

		#endregion

		#region AppMgmt methods
		/// <summary>
		/// Order matters here. The workflow events are hooked before any state change this method
		/// triggers, and the commands and settings manager exist before ChangeToDisplay can fire
		/// its handler. A missing receiver workflow or GNSS engine throws
		/// InvalidOperationException.
		/// </summary>
		protected override void Show()
		{
			_settingsWorkflow = MvvmCross.Mvx.Resolve<CorrectionSettingsWorkflow>();
			_settingsWorkflow.InitialStateEntered += OnSettingsInitialStateEntered;
			_settingsWorkflow.DisplayStateEntered += OnSettingsDisplayStateEntered;

			base.Show();

			// Reset so that a new showing reacts to Initialized again after an earlier disconnect
			// set it.
			_exiting = false;

			ReceiverWorkflow receiverWorkflow = ReceiverWorkflow;
			if (receiverWorkflow == null)
			{
				throw new InvalidOperationException();
			}

			AppGNSSEngine gnssEngine = GNSSEngine;
			if (gnssEngine == null)
			{
				throw new InvalidOperationException();
			}

			SetupCommands();

			_settingsManager = MvvmCross.Mvx.Resolve<IAppSettingsManager>();
			// The handler routes its work through UIInvoker, so the event is allowed to arrive on
			// another thread.
			_settingsManager.ReceiverConfigurationChanged += OnAppliedConfigurationChanged;

			// Only a fresh workflow in Initial moves to Display, and only once the receiver is
			// Initialized; otherwise the current state is kept.
			if (receiverWorkflow.CurrentState == WorkflowStatus.Initialized && _settingsWorkflow.State == CorrectionSettingsWorkflow.CurrentState.Initial)
			{
				_settingsWorkflow.ChangeToDisplay();
			}

			_persistentData = MvvmCross.Mvx.Resolve<CorrectionSettingsModel>();

			// NOTE: Force this initially as we can't make use of the realtime configuration after Pairing screen.
			// Now that we are safely in the Corrections screes we can trigger these to get benefit the first time.
			OnReceiverWorkflowStateChanged(receiverWorkflow, null);
			// Sets the mismatch flag from the engine's current configuration so the message is
			// right on first display.
			if (gnssEngine.Configuration != null)
			{
				OnGNSSEngineConfigurationChanged(gnssEngine.Configuration);
			}

			RaisePropertyChanged(() => IsEditingMode);
			RaisePropertyChanged(() => IsSourceConfigurable);
			RaisePropertyChanged(() => ShowSourceNotConfigurableMessage);
			RaisePropertyChanged(() => HideSourceNotConfigurableMessage);
		}

		/// <summary>
		/// Runs the menu item the user agreed to leave for, whenever the workflow enters Initial
		/// while a target is stored; Hide clears the target.
		/// </summary>
		void OnSettingsInitialStateEntered()
		{
			if (_navigatingAwayTarget != null)
			{
				_navigatingAwayTarget.Command.Execute();
			}
		}

		/// <summary>
		/// Entering Display refreshes every binding and at once moves the workflow to Edit, so the
		/// form can be changed without pressing Edit.
		/// </summary>
		void OnSettingsDisplayStateEntered()
		{
			RaisePropertiesChanged();
			_settingsWorkflow.ChangeToEdit();
			OnConfigurationChanged();
		}

		/// <summary>
		/// Clears the pending destination and unhooks the workflow handlers so a hidden screen no
		/// longer reacts to workflow state changes.
		/// </summary>
		protected override void Hide()
		{
			_navigatingAwayTarget = null;
			_settingsWorkflow.DisplayStateEntered -= OnSettingsDisplayStateEntered;
			_settingsWorkflow.InitialStateEntered -= OnSettingsInitialStateEntered;
			base.Hide();
		}

		/// <summary>
		/// Build a URI containing the protocol, host and port if the Url and Port parameters are valid.
		/// Otherwise return null
		/// </summary>
		private Uri GetInternetServerAddress()
		{
			// Stays null unless both the URL and the port validate.
			Uri uri = null;

			if (IsUrlValid && IsPortValid)
			{
				// For host "caster" and port "2101" the builder yields an http URI with that host
				// and port 2101. int.Parse, the Port setter and builder.Uri can each throw on bad
				// text, and RefreshTables wraps this call in try/catch.
				UriBuilder builder = new UriBuilder();
				builder.Scheme = "http";
				builder.Host = PrimarySourceUrl;
				builder.Port = int.Parse(PrimarySourcePort);

				uri = builder.Uri;
			}

			return uri;
		}

		/// <summary>
		/// Every model setter ends here so the dirty-dependent bindings pick up the new IsChanged
		/// state.
		/// </summary>
		private void OnConfigurationChanged()
		{
			RaisePropertyChanged(() => IsEditingMode);
			RaisePropertyChanged(() => IsViewMode);
			RaisePropertyChanged(() => ShowSaveCancelButtons);
			RaisePropertyChanged(() => ShowUnmatchingConfigurationMessage);
		}

		/// <summary>
		/// Checks run in order and the first failure sets the message. Example: an NTRIP server
		/// with a valid URL and port but no entry fails with "Select NTRIP Source". Primary types
		/// other than Internet and the two satellite ones always pass.
		/// </summary>
		private bool IsConfigurationValid(out string errorMessage)
		{
			bool valid = false;
			errorMessage = "";

			switch (SelectedPrimarySource.UniqueType)
			{
				case CorrectionSettingsUIOptionsMaker.PrimarySourceType.CorrectionType.Internet:
					switch (SelectedInternetSourceType.SourceType)
					{
						case InternetServerType.Direct:
						case InternetServerType.NTRIP:
							if (!IsUrlValid)
							{
								errorMessage = Catalog.GetString("Enter a valid server address");
								// This break leaves only the inner switch; valid is still false,
								// and the outer break then returns it.
								break;
							}
							else if (!IsPortValid)
							{
								errorMessage = Catalog.GetString("Enter a valid server port");
								break;
							}
							else if (SelectedInternetSourceType.SourceType == InternetServerType.NTRIP && !IsNTRIPTableValid)
							{
								errorMessage = Catalog.GetString("Select NTRIP Source");
								break;
							}
							valid = true;
							break;
						// Internet server types other than Direct and NTRIP need no URL or port
						// and pass.
						default:
							valid = true;
							break;
					}
					break;
				case CorrectionSettingsUIOptionsMaker.PrimarySourceType.CorrectionType.RTXAny:
				case CorrectionSettingsUIOptionsMaker.PrimarySourceType.CorrectionType.RTXSatellite:
					// For satellite types only the frequency is validated, and only with the
					// Custom method; the data rate is not checked.
					if (SelectedSatelliteSelectionType.Type == UserSettingsValues.SatelliteSelectionMethodType.Custom)
					{
						if (!IsSatelliteFrequencyValid)
						{
							errorMessage = Catalog.GetString("Enter a valid frequency");
							break;
						}
					}
					valid = true;
					break;
				default:
					valid = true;
					break;
			}

			return valid;
		}

		/// <summary>
		/// Validation failure raises an alert and marks the view. With nothing unsaved, Apply asks
		/// the ReceiverWorkflow to push the current configuration to the position source, which is
		/// how a mismatched receiver is brought back in line. Otherwise it saves preferences,
		/// updates the data model and asks the workflow to store the changes.
		/// </summary>
		private void ApplyConfiguration()
		{
			string errorMessage;

			if (!IsConfigurationValid(out errorMessage))
			{
				ViewHasErrors = true;
				MvvmCross.Mvx.Resolve<IAlertService>().Show(Catalog.GetString(string.Empty), errorMessage);
				return;
			}

			if (!IsEditingMode)
			{
				// If no ReceiverWorkflow resolves, control falls through to the save path even
				// though nothing is unsaved.
				ReceiverWorkflow workflow = MvvmCross.Mvx.Resolve<ReceiverWorkflow>();
				if (workflow != null)
				{
					workflow.ApplyConfigurationToPositionSource();
					return;
				}
			}

			ViewHasErrors = false;

			UserPreferences userPrefs = _settingsManager.UserPreferences;

			// The selection method is always saved; the custom frequency and data rate, or the
			// satellite SVID, are saved only for their own method.
			userPrefs.RTXSatelliteSettings.SelectionMethod = SelectedSatelliteSelectionType.Type;

			if (SelectedSatelliteSelectionType.Type == UserSettingsValues.SatelliteSelectionMethodType.Custom)
			{
				Log.Instance(this).InfoFormat("Setting settingsManager satellite frquency value to: {0}", SatelliteFrequency);

				userPrefs.RTXSatelliteSettings.CustomFrequency = SatelliteFrequency;
				userPrefs.RTXSatelliteSettings.CustomDataRate = SatelliteDataRate.Name;
			}
			else if (SelectedSatelliteSelectionType.Type == UserSettingsValues.SatelliteSelectionMethodType.Auto && SelectedSatelliteSourceType != null)
			{
				userPrefs.RTXSatelliteSettings.SVID = SelectedSatelliteSourceType.Source.Satellite;
			}

			UpdateDataModel();
			// Runs after UpdateDataModel so the workflow sees the updated DataModel when it stores
			// changes.
			_settingsWorkflow.ChangeToStoreChanges(false);
		}

		/// <summary>
		/// Converts the UI primary type to the receiver's source type. Internet and RTXInternet
		/// both give Internet, and Uncorrected or any unlisted type gives None.
		/// </summary>
		private RTCSourceType GetPrimarySourceType(CorrectionSettingsUIOptionsMaker.PrimarySourceType.CorrectionType primaryUIType)
		{
			RTCSourceType sourceType = RTCSourceType.None;
			switch (primaryUIType)
			{
				case CorrectionSettingsUIOptionsMaker.PrimarySourceType.CorrectionType.RTXAny:
					sourceType = RTCSourceType.OmniSTAR_and_Internet;
					break;
				case CorrectionSettingsUIOptionsMaker.PrimarySourceType.CorrectionType.RTXSatellite:
					sourceType = RTCSourceType.OmniSTAR;
					break;
				case CorrectionSettingsUIOptionsMaker.PrimarySourceType.CorrectionType.SBAS:
					sourceType = RTCSourceType.SBAS;
					break;
				case CorrectionSettingsUIOptionsMaker.PrimarySourceType.CorrectionType.Internet:
				case CorrectionSettingsUIOptionsMaker.PrimarySourceType.CorrectionType.RTXInternet:
					sourceType = RTCSourceType.Internet;
					break;
			}
			return sourceType;
		}

		#endregion

		/// <summary>
		/// Capabilities and option lists can differ once connection changes, so every bound
		/// property is re-raised after the base handling.
		/// </summary>
		protected override void OnIsReceiverConnectedChanged(bool isReceiverConnected, AppGNSSEngine gnssEngine)
		{
			base.OnIsReceiverConnectedChanged(isReceiverConnected, gnssEngine);
			RaisePropertiesChanged();
		}

		/// <summary>
		/// Full refresh of the bindings, used on connection changes and when the workflow enters
		/// Display.
		/// </summary>
		void RaisePropertiesChanged()
		{
			RaisePropertyChanged(() => ValidPrimarySources);
			RaisePropertyChanged(() => ValidInternetSourceTypes);
			RaisePropertyChanged(() => ValidSatelliteSourceTypes);
			RaisePropertyChanged(() => SatelliteSelectionTypes);
			RaisePropertyChanged(() => SatelliteDataRates);
			RaisePropertyChanged(() => ValidSecondarySources);
			RaisePropertyChanged(() => IsSourceConfigurable);
			RaisePropertyChanged(() => ShowUnmatchingConfigurationMessage);
			RaisePropertyChanged(() => ShowSourceNotConfigurableMessage);
			RaisePropertyChanged(() => HideSourceNotConfigurableMessage);
			RaisePropertyChanged(() => SelectedPrimarySource);
			RaisePropertyChanged(() => SelectedInternetSourceType);
			RaisePropertyChanged(() => SelectedSatelliteSelectionType);
			RaisePropertyChanged(() => SelectedSatelliteSourceType);
			RaisePropertyChanged(() => SatelliteFrequency);
			RaisePropertyChanged(() => SatelliteDataRate);
			RaisePropertyChanged(() => PrimarySourceUrl);
			RaisePropertyChanged(() => PrimarySourcePort);
			RaisePropertyChanged(() => NTRIPTable);
			RaisePropertyChanged(() => NTRIPTableSourceID);
			RaisePropertyChanged(() => PrimarySourceUsername);
			RaisePropertyChanged(() => PrimarySourcePassword);
			RaisePropertyChanged(() => SelectedSecondarySourceType);
			RaisePropertyChanged(() => NTRIPSettingsVisible);
			RaisePropertyChanged(() => InternetSettingsVisible);
			RaisePropertyChanged(() => SatelliteCustomFieldsVisible);
			RaisePropertyChanged(() => SatelliteSelectionTypeVisible);
			RaisePropertyChanged(() => SatelliteTypeVisible);
			RaisePropertyChanged(() => SecondarySourceVisible);
			RaisePropertyChanged(() => IsSatelliteFrequencyValid);
			RaisePropertyChanged(() => IsUrlValid);
			RaisePropertyChanged(() => IsPortValid);
			RaisePropertyChanged(() => IsNTRIPTableValid);
			RaisePropertyChanged(() => NTRIPSelectionEnabled);
			RaisePropertyChanged(() => ShowEditButton);
			RaisePropertyChanged(() => IsEditingMode);
			RaisePropertyChanged(() => IsViewMode);
			RaisePropertyChanged(() => ShowSaveCancelButtons);
		}

		void CancelEdit(bool exiting)
		{
			CancelToLastConfiguration(exiting);
		}

		/// <summary>
		/// Runs on each Show and replaces the commands. Cancel discards with exiting set to false,
		/// so the screen is not treated as being left.
		/// </summary>
		void SetupCommands()
		{
			ApplyCommand = new MvxCommand(ApplyConfiguration);
			EditCommand = new MvxCommand(EditConfiguration);
			CancelCommand = new MvxCommand(() => { CancelEdit(false); });
			OpenNTRIPTableViewCommand = new MvxCommand(ShowNTRIPServerTables);
		}

		/// <summary>
		/// Acts only when yes is true, discarding changes as an exit; false does nothing.
		/// </summary>
		void CompleteConfiguration(bool yes)
		{
			if (yes)
			{
				CancelEdit(yes);
			}
		}

		#region Helper methods

		/// <summary>
		/// Both sides are sanitized before the static object.Equals call, which is true for the
		/// same reference, for two nulls, or when the first instance's Equals says so.
		/// </summary>
		bool CompareConfiguration(RealtimeSettings fromReceiver)
		{
			return Equals(CorrectionSettingsFilter.SanitizeRealtimeSettings(fromReceiver), _settingsManager.SanitizedRealtimeSettings());
		}

		#endregion
		#region ConnectedReceiverViewModelHooks

        /// <summary>
        /// Set on disconnect so a later Initialized event does not move the workflow back to
        /// Display; Show resets it.
        /// </summary>
        private bool _exiting;
		protected override void OnReceiverWorkflowStateChanged(ReceiverWorkflow workflow, BasicWorkflowEventArgs eventArgs)
		{
			base.OnReceiverWorkflowStateChanged(workflow, eventArgs);

			// On disconnect, a Display workflow goes back to Initial and an Edit workflow discards
			// changes as an exit; any other state is left as it is. Then the view navigates home.
			if (workflow.CurrentState == WorkflowStatus.Disconnected)
			{
                _exiting = true;

                //put the settings workflow in the appropriate state for disconnected wf state.
                if (_settingsWorkflow.State == CorrectionSettingsWorkflow.CurrentState.Display)
                {
                    _settingsWorkflow.ChangeToInitial();
                }
                else if (_settingsWorkflow.State == CorrectionSettingsWorkflow.CurrentState.Edit)
                {
                    _settingsWorkflow.ChangeToDiscardChanges(true);
                }
                
                NavigateToHome = true;
                NavigationService.Navigate<HomeViewModel>();
                return;
			}
			else if (workflow.CurrentState == WorkflowStatus.Initialized && !_exiting)
			{
				if (_settingsWorkflow != null && _settingsWorkflow.State == CorrectionSettingsWorkflow.CurrentState.Initial)
				{
					_settingsWorkflow.ChangeToDisplay();
				}
			}
		}

		/// <summary>
		/// The receiver did not take a configuration, so its realtime settings are compared with
		/// the app's to decide whether to show the mismatch message.
		/// </summary>
		protected override void OnReceiverWorkflowConfigurationIgnored(ReceiverConfiguration configuration)
		{
			_appMatchesReceiverConfiguration = CompareConfiguration(configuration.RealtimeSettings);
			RaisePropertyChanged(() => ShowUnmatchingConfigurationMessage);
		}

		/// <summary>
		/// After a denied change, the engine's current configuration is compared. With no engine
		/// the flag keeps its old value but the message is still re-raised.
		/// </summary>
		protected override void OnGNSSEngineConfigurationChangeDenied(ReceiverConfigurationDenied configurationDenied)
		{
			AppGNSSEngine appGNSSEngine = GNSSEngine;
			if (appGNSSEngine != null)
			{
				_appMatchesReceiverConfiguration = CompareConfiguration(appGNSSEngine.Configuration.RealtimeSettings);
			}
			RaisePropertyChanged(() => ShowUnmatchingConfigurationMessage);
		}

		/// <summary>
		/// Forwards the new current configuration to the private overload, which Show also calls
		/// directly.
		/// </summary>
		protected override void OnGNSSEngineConfigurationChanged(ReceiverConfigurationChanged configurationChanged)
		{
			OnGNSSEngineConfigurationChanged(configurationChanged.Current);
		}

		private void OnGNSSEngineConfigurationChanged(ReceiverConfiguration configuration)
		{
			_appMatchesReceiverConfiguration = CompareConfiguration(configuration.RealtimeSettings);
			RaisePropertyChanged(() => ShowUnmatchingConfigurationMessage);
		}

		/// <summary>
		/// Can only set the flag to true: a match clears the mismatch message, and a difference
		/// leaves the flag as it was. No engine or no configuration means no change.
		/// </summary>
		void OnAppliedConfigurationChanged(ReceiverConfiguration changedReceiverConfiguration)
		{
			UIInvoker.Invoke(() =>
			{
				ReceiverConfiguration configuration = null;
				AppGNSSEngine appGNSSEngine = GNSSEngine;
				if (appGNSSEngine != null)
				{
					configuration = appGNSSEngine.Configuration;
				}

				if (configuration == null)
				{
					return;
				}

				if (CompareConfiguration(configuration.RealtimeSettings))
				{
					_appMatchesReceiverConfiguration = true;
					RaisePropertyChanged(() => ShowUnmatchingConfigurationMessage);
				}
			});
		}
		#endregion

		#region Strings

		#region NTRIP Source Selection Page

		public string NTRIPTableHeading => Catalog.GetString(
			"Select Source");
		public string PromptNTRIPReturn => Catalog.GetString(
			"Return to Real-time Config");

		#endregion
		#endregion
		#region bindingProperties

		public bool CanGoBack => true;

		/// <summary>
		/// Marks this screen as not top level for the base view model.
		/// </summary>
		public override bool IsTopLevel => false;

		private string _requestErrorMessage;
        /// <summary>
        /// Set by AdviseUserOfErrorResponse and cleared by DismissNTRIPTable; any non-empty value
        /// turns on ShowRequestErrorMessage.
        /// </summary>
        public string RequestErrorMessage
		{
			get => _requestErrorMessage;
			set
			{
				_requestErrorMessage = value;
				RaisePropertyChanged(() => RequestErrorMessage);
				RaisePropertyChanged(() => ShowRequestErrorMessage);
			}
		}

		public bool ShowRequestErrorMessage => !string.IsNullOrEmpty(RequestErrorMessage);

		/// <summary>
		/// Exposes the lazily created range collection, so reading it never gives null, even before
		/// a fetch.
		/// </summary>
		public ObservableCollection<NTRIPServerTableDetail> ServerTableData => ServerTableDataInternal;

		private ObservableRangeCollection<NTRIPServerTableDetail> _serverTableData;
		internal ObservableRangeCollection<NTRIPServerTableDetail> ServerTableDataInternal
		{
			get
			{
				if(_serverTableData == null)
				{
					_serverTableData = new ObservableRangeCollection<NTRIPServerTableDetail>();
				}
				return _serverTableData;
			}

			// Replacing the collection raises ServerTableData so the bindings attach to the new
			// instance.
			set
			{
				_serverTableData = value;
				RaisePropertyChanged(() => ServerTableData);
			}
		}

		/// <summary>
		/// A new command object is built on every read of this property.
		/// </summary>
		public ICommand SelectNTRIPSourceCommand => new MvxCommand<NTRIPServerTableDetail>(SelectNTRIPSource);

		#endregion

		/// <summary>
		/// Selects by list position. An index at or past Count is ignored, and -1 means nothing was
		/// picked.
		/// </summary>
		void SetSelectedItem(int selectedIndex)
		{
			if (ServerTableData == null ||
				selectedIndex >= ServerTableData.Count)
			{
				return;
			}

			if (selectedIndex == -1)
			{
				//nothing to do cause there was no selection
				return;
			}

			SelectNTRIPSource(ServerTableData[selectedIndex]);
		}

		public override bool Refreshable => true;

		/// <summary>
		/// Guards RefreshTables against overlapping fetches. It is cleared on an OK status, on
		/// completion, on any reported error and when the handlers are unhooked.
		/// </summary>
		private bool _requestUnderway;
		public bool RequestUnderway
		{
			get => _requestUnderway;
			set
			{
				_requestUnderway = value;
				RaisePropertyChanged(() => RequestUnderway);
			}
		}

		/// <summary>
		/// Marks the tapped row, then writes it through SelectedServerTable into the data model's
		/// NTRIP settings and into the edit model. GoBackToConfig always runs here, whatever
		/// RequestUnderway is.
		/// </summary>
		void SelectNTRIPSource(NTRIPServerTableDetail detail)
		{
			if(detail == null)
			{
				return;
			}

			detail.IsSelected = true;

			// Only the first other selected row is cleared, and rows are told apart by MountPoint
			// alone.
			var selected = ServerTableData.FirstOrDefault(std => (std.IsSelected) && (std.MountPoint != detail.MountPoint));
			if(selected != null)
			{
				selected.IsSelected = false;
			}



			SelectedServerTable = detail;

			// This is for the correction config view where teh selection was made
			NTRIPTable = detail.ServerTable;
			RaisePropertyChanged(() => NTRIPTableSourceID);

			// Go back to the Correction config
			GoBackToConfig();
		}

		/// <summary>
		/// Backed by _mustGoBackNow; setting it raises the change for the view.
		/// </summary>
		public bool MustReturnToPreviousScreen
		{
			get => _mustGoBackNow;
			set
			{
				_mustGoBackNow = value;
				RaisePropertyChanged(() => MustReturnToPreviousScreen);
			}
		}

		/// <summary>
		/// Each read returns a new command that calls RefreshTables.
		/// </summary>
		public IMvxCommand RefreshServerTableData => new MvxCommand(RefreshTables);

		public override void DoRefresh()
		{
			RefreshTables();
		}

        /// <summary>
        /// The fetch in progress. Its handlers are hooked in RefreshTables, and
        /// UnhookRequestHandlers removes them and sets it to null.
        /// </summary>
        private NTRIPSourceTableRequest request;

		#region Fetch server tables

		/// <summary>
		/// Clears the old rows, marks a request as underway, hooks the handlers, builds the server
		/// URI and starts the request. A URI exception, a null URI or a failed start each show the
		/// invalid host or port message.
		/// </summary>
		public void RefreshTables()
		{
			if(RequestUnderway)
			{
				Brimeto.Logging.Log.Instance(this).Debug("RefreshTables returning");
				return;
			}

			Brimeto.Logging.Log.Instance(this).Debug("Starting request for NTRIP server table");

			ServerTableDataInternal.Clear();

			RequestUnderway = true;
			request = new NTRIPSourceTableRequest();
			request.SourceTableReceived += OnRequestedSourceTableReceived;
			request.RequestCompleted += OnRequestCompleted;
			request.HTTPStatusReceived += OnHttpResponseReceived;

			Uri url;
			try
			{
				url = GetInternetServerAddress();
			}
			catch(Exception e)
			{
				Brimeto.Logging.Log.Instance(this).Debug(e.Message, e);
				AdviseUserOfErrorResponse(Catalog.GetString("Invalid Host or Port. Please correct and try again."));
				return;
			}

			bool success = false;
			if (url != null)
			{
				double latitude;
				double longitude;

				// Latitude and longitude are passed only when the receiver has a usable fix;
				// otherwise the request starts with the connection alone.
				if (CurrentlyHavePosition(out latitude, out longitude))
				{
					success = request.Start(new NetworkConnection(url), latitude, longitude);
				}
				else
				{
					success = request.Start(new NetworkConnection(url));
				}
			}

			if (!success)
			{
				AdviseUserOfErrorResponse(Catalog.GetString("Invalid Host or Port. Please correct and try again."));
			}
		}

		/// <summary>
		/// A fix counts only in LatLonAlt or LatLon solution mode with neither coordinate NaN;
		/// otherwise both outputs stay NaN and the result is false.
		/// </summary>
		private bool CurrentlyHavePosition(out double latitude, out double longitude)
		{
			ReceiverWorkflow wf = ReceiverWorkflow;
			latitude = double.NaN;
			longitude = double.NaN;

			if (wf != null && wf.GNSSEngine != null &&
				wf.GNSSEngine.PositionSolution != null)
			{
				if (wf.GNSSEngine.PositionSolution.SolutionMode == PositionSolutionModeType.LatLonAlt ||
					wf.GNSSEngine.PositionSolution.SolutionMode == PositionSolutionModeType.LatLon)
				{
					if (!double.IsNaN(wf.GNSSEngine.PositionSolution.Position.Latitude) &&
						!double.IsNaN(wf.GNSSEngine.PositionSolution.Position.Longitude))
					{
						latitude = wf.GNSSEngine.PositionSolution.Position.Latitude;
						longitude = wf.GNSSEngine.PositionSolution.Position.Longitude;
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// A 404 gives "Server not found", and any other non-OK code shows the generic message with
		/// the status inserted. OK only clears the busy flag, since the table and completion events
		/// can still follow.
		/// </summary>
		private void OnHttpResponseReceived(HttpStatusCode param)
		{
			switch(param)
			{
				case HttpStatusCode.OK:
					// Everything's OK, okay? Might still hear from NTRIPSourceTable / RequestCompleted
					RequestUnderway = false;
					break;
				case HttpStatusCode.NotFound:
					AdviseUserOfErrorResponse(Catalog.GetString("Server not found"));
					break;
				default:
					AdviseUserOfErrorResponse(Catalog.Format(Catalog.GetString("Unexpected response from server. Response: {0}."), param));
					break;
			}
		}

		/// <summary>
		/// Success and HTTPResponse only clear the busy flag, because status-code errors are
		/// already reported by OnHttpResponseReceived. The other outcomes each set their own error
		/// text.
		/// </summary>
		private void OnRequestCompleted(NTRIPRequestResponse param1, string param2)
		{
			Brimeto.Logging.Log.Instance(this).DebugFormat("Received NTRIPRequestResponse: {0}, {1}", param1, param2);

			// This happens after a source table request is received or fails.
			// We want to dismiss the network connection indicator then, right?
			switch(param1)
			{
				case NTRIPRequestResponse.Success:
				case NTRIPRequestResponse.HTTPResponse:
					RequestUnderway = false;
					break;
				case NTRIPRequestResponse.NoResponse:
					AdviseUserOfErrorResponse(Catalog.GetString("No response from server"));
					break;
				case NTRIPRequestResponse.NoConnection:
					AdviseUserOfErrorResponse(Catalog.GetString("Internet connection unavailable"));
					break;
				default:
					AdviseUserOfErrorResponse(Catalog.GetString("Unknown response from server"));
					break;
			}
		}

		/// <summary>
		/// Clears the busy flag so the user can retry, and sets the message that
		/// ShowRequestErrorMessage displays.
		/// </summary>
		private void AdviseUserOfErrorResponse(string message)
		{
			RequestUnderway = false;
			RequestErrorMessage = message;
		}

		/// <summary>
		/// The rows are built first, each marked selected if it matches SelectedServerTable and
		/// given the current IsTablet value. They are then added to the bound list as one range.
		/// </summary>
		private void OnRequestedSourceTableReceived(NTRIPSourceTable ntripSourceTable)
		{
			Brimeto.Logging.Log.Instance(this).Debug("Processing response of NTRIP server table");

			var list = new List<NTRIPServerTableDetail>(ntripSourceTable.Entries.Count);
			foreach (var entry in ntripSourceTable.Entries)
			{
				var item = new NTRIPServerTableDetail(NavigationService)
				{
					ServerTable = entry,
					IsSelected = IsEntrySelected(entry),
					IsTabletFormFactor = IsTablet
				};
				list.Add(item);
			}

			// Adding the rows, unhooking the request and raising the changes run through the UI
			// invoker, which also ends the busy state.
			MvvmCross.Mvx.Resolve<IUIInvoker>().Invoke(() =>
			{
				ServerTableDataInternal.AddRange(list);
				UnhookRequestHandlers();

				RaisePropertyChanged(() => ServerTableData);
				RaisePropertyChanged(() => SelectedServerTable);
			});
		}

		/// <summary>
		/// Copied into each row's IsTabletFormFactor when a table arrives; later changes do not
		/// reach rows already built.
		/// </summary>
		public bool IsTablet
		{
			get { return _isTablet; }
			set { _isTablet = value; }
		}

		/// <summary>
		/// An entry matches only when both SourceID and MountPoint equal those of the currently
		/// selected row.
		/// </summary>
		private bool IsEntrySelected(NTRIPSourceTableEntry entry)
		{
			if(SelectedServerTable == null)
			{
				return false;
			}

			return entry.SourceID == SelectedServerTable.ServerTable.SourceID && entry.MountPoint == SelectedServerTable.ServerTable.MountPoint;
		}

		/// <summary>
		/// Safe to call again: with no request it returns. Otherwise it removes all three handlers
		/// so later callbacks from the finished request are not handled, and clears the busy flag.
		/// </summary>
		private void UnhookRequestHandlers()
		{
			if(request == null)
			{
				return;
			}

			request.SourceTableReceived -= OnRequestedSourceTableReceived;
			request.RequestCompleted -= OnRequestCompleted;
			request.HTTPStatusReceived -= OnHttpResponseReceived;
			request = null;
			RequestUnderway = false;
		}
		#endregion
		private INetworkReachability _internetAvailable;

		public bool IsInternetAvailable => _internetAvailable.InternetConnectionStatus() == NetworkStatus.NotReachable;

		private bool _mustGoBackNow;
		private bool _isTablet;

		/// <summary>
		/// Parses the data model's stored NTRIP source details and looks up the loaded row with the
		/// same SourceID and MountPoint. It returns null when nothing is stored, nothing parses, no
		/// rows are loaded, or no row matches.
		/// </summary>
		public NTRIPServerTableDetail SelectedServerTable
		{
			get
			{
				var table = (DataModel != null &&
					DataModel.NTRIPSettings != null ?
					NTRIPSourceTableEntry.FromString(DataModel.NTRIPSettings.SourceDetails) :
					null);

				if (table == null)
				{
					return null;
				}

				if (ServerTableData.Any())
				{
					return ServerTableData.FirstOrDefault(st => (st.ServerTable.SourceID == table.SourceID) && (st.ServerTable.MountPoint == table.MountPoint));
				}

				return null;
			}

			// Ignores null. It copies the current NTRIP settings, replaces the source details with
			// the serialized entry and writes them back to the data model. It then reads
			// SelectedServerTable back through ServerTableData, so the value is expected to be one
			// of the loaded rows. It returns to the config page only when no fetch is running.
			set
			{
				if(value == null)
				{
					return;
				}

				SettingsNTRIP ntrip = new SettingsNTRIP(DataModel.NTRIPSettings);
				if (ntrip != null)
				{
					ntrip.SourceDetails = NTRIPSourceTableEntry.ToString(value.ServerTable);
				}
				else
				{
					ntrip = new SettingsNTRIP();
				}

				DataModel.UpdateNTRIPSettings(ntrip);
				RaisePropertyChanged(() => SelectedServerTable);
				NTRIPTable = SelectedServerTable.ServerTable;
				RaisePropertyChanged(() => NTRIPTableSourceID);

				if (!RequestUnderway)
				{
					GoBackToConfig();
				}
			}
		}

		public IMvxCommand GoBackToConfigCmd => new MvxCommand(GoBackToConfig);

		/// <summary>
		/// Empties the loaded rows and leaves the NTRIP page; GoBackToConfigCmd and row selection
		/// both end here.
		/// </summary>
		public void GoBackToConfig()
		{
			ServerTableDataInternal.Clear();
			DismissNTRIPTable();
		}
	}
}
