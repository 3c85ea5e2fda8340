/*
 * Lets the user choose which receiver port carries NMEA output and which NMEA version it uses,
 * then applies that choice to the receiver through an NMEAConfigurator. Each time the receiver
 * connects, the port list is rebuilt from the receiver's capabilities and ApplyCommand is bound to
 * that engine. Choosing a port runs the command at once. While the page is shown, the
 * configurator's apply-state events set the in-progress, success and denied flags. Two one-shot
 * timers either return to the NMEA settings page after a success or reset the configurator after a
 * denial, and Hide detaches the handler and disposes both timers.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Brimeto.GNSSDirect;
using Brimeto.BRANELOR.PuckApp.Core.Common;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity;
using Brimeto.BRANELOR.PuckApp.Core.Common.NMEA;
using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;
using Brimeto.BRANELOR.PuckApp.UI.Common.Abstractions;
using Brimeto.PacificBay.Core;
using Vernacular;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels
{
	public class NMEAPortSelectionViewModel : ConnectedReceiverViewModel
	{
		public class SettingViewObject
		{
			public string Prompt { get; set; }
			public string Name { get; set; }
		}

		public class NMEAVersionInfo : SettingViewObject
		{
			public NMEAOutputSettings.NMEAOutputVersion Version { get; set; }
		}

		public class NMEAPort
		{
			public NMEAPort(string name, ReceiverPort receiverPort)
			{
				DisplayName = name;
				ReceiverPort = receiverPort;
			}

			public string DisplayName { get; private set; }

			public ReceiverPort ReceiverPort { get; private set; }

			public override string ToString()
			{
				return DisplayName;
			}
		}

		/// <summary>
		/// These are read from the catalog once, at type initialization, whereas Heading and the
		/// message properties query the catalog on every get.
		/// </summary>
		private readonly static string _promptVersion = Catalog.GetString("Version");
		private readonly static string _legacyVersion = Catalog.GetString("Legacy");
		private readonly static string _v410Version = Catalog.GetString("v4.10");

		private IMvxCommand _apply;
		private NMEAPort _selectedPort;
		private NMEAConfigurator _configurator;
		private readonly IAlertService _alertService;
		private bool _showInProgress;
		private bool _showSuccess;
		private bool _showDenied;
		private IAppSettingsManager _settingsManager;
		private bool _navigate;
		private Timer _successTimer;
		private Timer _deniedTimer;

		public NMEAVersionInfo[] NMEAVersionInfos { get; } = new[]{
			new NMEAVersionInfo { Prompt = _promptVersion, Name = _legacyVersion, Version = NMEAOutputSettings.NMEAOutputVersion.Legacy},
			new NMEAVersionInfo { Prompt = _promptVersion, Name = _v410Version, Version = NMEAOutputSettings.NMEAOutputVersion.V410 }
		};

		public NMEAPortSelectionViewModel(
			IMvxNavigationService navigationService
			, NMEAConfigurator configurator
			, IUIInvoker invoker
			, IAlertService alert
			, IAppSettingsManager settingsManager
			)
			: base(navigationService, invoker)
		{
			Title = "NMEA";
			_alertService = alert;
			_configurator = configurator;
			_settingsManager = settingsManager;
			Ports = new ObservableCollection<NMEAPort>();
			GoBackCommand = new MvxCommand(() => NavigationService.Navigate<NMEASettingsViewModel>());
		}

		public string Heading
		{
			get
			{
				return Catalog.GetString("Select Port");
			}
		}

		public string ApplyString
		{
			get
			{
				return Catalog.GetString("Apply");
			}
		}

		public string PromptVersion
		{
			get 
			{ 
				return _promptVersion; 
			}
		}

		public NMEAVersionInfo CurrentVersion
		{
			get 
			{ 
				UserPreferences userPreferences = _settingsManager.UserPreferences;
				// First throws InvalidOperationException if the stored preference matches neither
				// entry, so any new NMEAOutputVersion value needs an entry in NMEAVersionInfos.
				return NMEAVersionInfos.First((version) => version.Version == userPreferences.NMEAOutputVersion); 
			}
			set
			{
				// This writes straight to the stored preferences, and a null value throws.
				_settingsManager.UserPreferences.NMEAOutputVersion = value.Version;
				RaisePropertyChanged(() => CurrentVersion);
			}
		}

		public override bool IsTopLevel
		{
			get
			{
				return false;
			}
		}

		public ObservableCollection<NMEAPort> Ports { get; private set; }

		public bool NavigateBack
		{
			get
			{
				return _navigate;
			}
			set
			{
				if (_navigate == value)
					return;

				_navigate = value;

				RaisePropertyChanged(() => NavigateBack);
			}
		}

		public NMEAPort SelectedPort
		{
			get
			{
				return _selectedPort;
			}
			set
			{
				_selectedPort = value;

				// Choosing a port applies it right away. ApplyCommand is assigned only in
				// OnIsReceiverConnectedChanged, so that method must have run before this setter is
				// used.
				ApplyCommand.Execute(_selectedPort);

				RaisePropertyChanged(() => SelectedPort);
			}
		}

		public IMvxCommand ApplyCommand
		{
			get
			{
				return _apply;
			}

			private set
			{
				if (_apply == value)
					return;

				_apply = value;
				RaisePropertyChanged(() => ApplyCommand);
			}
		}

		public string NoReceiverConnectedMessage
		{
			get
			{
				return Catalog.GetString("Lost connection to the receiver");
			}
		}

		public MvxCommand GoBackCommand
		{
			get;private set;
		}

		protected override void OnIsReceiverConnectedChanged(bool isReceiverConnected, AppGNSSEngine gnssEngine)
		{
			base.OnIsReceiverConnectedChanged(isReceiverConnected, gnssEngine);

			// The list is rebuilt on every connection change, so ports from an earlier receiver
			// are dropped.
			Ports.Clear();

			if (isReceiverConnected)
			{
				// The command captures this engine, which is why ApplyCommand is replaced on each
				// connection.
				ApplyCommand = new MvxCommand<NMEAPort>(selectedPort => ApplyToReceiver(gnssEngine, selectedPort));
				ReceiverCapabilities capabilities = gnssEngine.Details.Capabilities;

				if (capabilities.NMEAPortConfigCapable)
				{
					// Only add ports which can be configured
					foreach (var port in capabilities.ReceiverPorts)
					{
						if(port.PortCapabilities.HasFlag(ReceiverPort.PortCapabilitiesType.NMEAOutput))
						{
							// For example, a port flagged NMEAOutput and Connected, whose
							// GetPortName is "Port 1", is listed as "Port 1 (Connected)". Without
							// Connected it is listed as "Port 1", and without NMEAOutput it is
							// skipped.
							var suffix = port.PortCapabilities.HasFlag(ReceiverPort.PortCapabilitiesType.Connected) ?
								Catalog.GetString("{0} (Connected)", "Connected NMEA Port format string") : "{0}";
							var portName = Catalog.Format(suffix, NMEAConfigurator.GetPortName(port));

							Ports.Add(new NMEAPort(portName, port));
						}
					}
				}
			}
			else
			{
				// On disconnect, a port selection does nothing and the page returns to the NMEA
				// settings page.
				ApplyCommand = new MvxCommand<NMEAPort>(port => { });
				GoBackCommand.Execute();
			}

			// ShowSelection depends on IsReceiverConnected, so it is re-raised after each change.
			RaisePropertyChanged(() => ShowSelection);
		}

		private void ApplyToReceiver(AppGNSSEngine gnssEngine, NMEAPort selectedPort)
		{
			ReceiverCapabilities capabilities = gnssEngine.Details.Capabilities;

			// A null port or missing capabilities leaves both the receiver and the stored port
			// name unchanged.
			if (selectedPort == null || capabilities == null)
				return;

			// The version is copied into the configurator before Apply, so the receiver gets the
			// version currently held in the preferences.
			_configurator.Version = CurrentVersion.Version;

			// Apply the current NMEA settings
			_configurator.Apply(gnssEngine, selectedPort.ReceiverPort);

			// Store the selected NMEA port in the user preferences
			_settingsManager.UserSettings.UserPreferences.NMEAOutputPortName = NMEAConfigurator.GetPortName(selectedPort.ReceiverPort);
		}

		protected override void Show()
		{
			base.Show();
			_configurator.ApplyStateChanged += OnApplyStateChanged;
			// The current state is pushed once after subscribing, so the flags reflect an apply
			// that is already under way.
			OnApplyStateChanged(_configurator.ApplyState);
		}

		protected override void Hide()
		{
			_configurator.ApplyStateChanged -= OnApplyStateChanged;

			// Disposing the timers stops a pending navigation or reset from firing after the page
			// is hidden.
			if (_successTimer != null)
			{
				_successTimer.Dispose();
				_successTimer = null;
			}

			if (_deniedTimer != null)
			{
				_deniedTimer.Dispose();
				_deniedTimer = null;
			}

			base.Hide();
		}

		private void OnApplyStateChanged(NMEAConfigurator.NMEAState currentState)
		{
			// The flags and ShowSelection are set through the UI invoker because they drive
			// bindings.
			_invoker.Invoke(() =>
			{
				ShowInProgress = currentState == NMEAConfigurator.NMEAState.Applying;
				ShowSuccess = currentState == NMEAConfigurator.NMEAState.Applied;
				ShowDenied = currentState == NMEAConfigurator.NMEAState.Denied;
				RaisePropertyChanged(() => ShowSelection);
			});
		}

		public bool ShowInProgress
		{
			get
			{
				return _showInProgress;
			}
			private set
			{
				if (_showInProgress == value)
				{
					return;
				}
				_showInProgress = value;
				RaisePropertyChanged(() => ShowInProgress);
			}
		}

		public string InProgressMessage
		{
			get
			{
				return Catalog.GetString("Applying NMEA settings", "Don't translate \"NMEA\"");
			}
		}

		public string SuccessMessage
		{
			get
			{
				return Catalog.GetString("NMEA settings have been applied", "Don't translate \"NMEA\"");
			}
		}

		public bool ShowSuccess
		{
			get
			{
				return _showSuccess;
			}
			private set
			{
				// The timer is created before the equality check and released only in Hide, so at
				// most one navigation is scheduled per showing.
				if (value && _successTimer == null)
				{
					// Delay and navigate back to the NMEA Settings page after showing the success message.
					TimeSpan delay = TimeSpan.FromSeconds(2);
					// A period of Timeout.Infinite makes the timer fire once. Its callback runs
					// off the UI thread, which is why NavigateOnSuccess goes through the invoker.
					_successTimer = new Timer(NavigateOnSuccess, null, (long)delay.TotalMilliseconds, Timeout.Infinite);
				}

				if (_showSuccess == value)
				{ 
					return;
				}
				_showSuccess = value;
				RaisePropertyChanged(() => ShowSuccess);
			}
		}

		public string DeniedMessage
		{
			get
			{
				return Catalog.GetString("NMEA settings were not applied", "Don't translate \"NMEA\"");
			}
		}

		public bool ShowDenied
		{
			get
			{
				return _showDenied;
			}
			private set
			{
				// A denial schedules ResetApplyState once, two seconds later. When the state then
				// leaves Denied, the else branch disposes the timer so that a later denial can
				// start a new one.
				if (value && _deniedTimer == null)
				{
					// Hide the message after a few seconds
					TimeSpan delay = TimeSpan.FromSeconds(2);
					_deniedTimer = new Timer((_) => _configurator.ResetApplyState(), null, (long)delay.TotalMilliseconds, Timeout.Infinite);
				}
				else if (!value && _deniedTimer != null)
				{
					_deniedTimer.Dispose();
					_deniedTimer = null;
				}

				if (_showDenied == value)
				{
					return;
				}
				_showDenied = value;
				RaisePropertyChanged(() => ShowDenied);
			}
		}

		private void NavigateOnSuccess(object state)
		{
			_invoker.Invoke(() => NavigationService.Navigate<NMEASettingsViewModel>());
		}

		public bool ShowSelection
		{
			get
			{
				// Ports can be chosen only while connected and while the configurator is in None,
				// that is, with no apply running, succeeded or denied.
				return IsReceiverConnected && _configurator.ApplyState == NMEAConfigurator.NMEAState.None;
			}
		}
	}
}
