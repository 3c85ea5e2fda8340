using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity;
using Brimeto.BRANELOR.PuckApp.Core.Common.NMEA;
using Brimeto.BRANELOR.PuckApp.Core.Common.RealtimeConfig.Workflow;
using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;
using Brimeto.BRANELOR.PuckApp.Core.WinDesk;
using Brimeto.BRANELOR.PuckApp.UI.Common;
using Brimeto.BRANELOR.PuckApp.UI.Common.Abstractions;
using Brimeto.BRANELOR.PuckApp.UI.Common.Application;
using Brimeto.BRANELOR.PuckApp.UI.Common.Notifications;
using Brimeto.BRANELOR.PuckApp.UI.Common.RealtimeConfig;
using Brimeto.BRANELOR.PuckApp.UI.Common.ValueConverters;
using Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels;
using Brimeto.BRANELOR.PuckApp.UI.Common.Views;
using Brimeto.GNSSDirect;
using Brimeto.PacificBay.Connections.Bluetooth;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Connections.GNSS.Core;
using Brimeto.PacificBay.Connections.GNSS.Empower;
using Brimeto.PacificBay.Connections.GNSS.Internal;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using TinyIoC;
using Vernacular;
using Xunit;
using NMEAType = Brimeto.GNSSDirect.NMEAOutputSettingsItem.NMEAOutputType;

namespace Brimeto.Tests
{
	/// <summary>
	/// A receiver behind the IGNSSEngine interface: it connects at once with its details, keeps the
	/// last value of each status it raises (as the client does) and records what it is asked to do.
	/// </summary>
	public class Receiver : DispatchProxy
	{
		private readonly Dictionary<string, Delegate> _handlers = new Dictionary<string, Delegate>();
		private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
		private bool _connected;
		public ReceiverDetails Details;
		public readonly BlockingCollection<Uri> Connects = new BlockingCollection<Uri>();
		public readonly BlockingCollection<object> Requests = new BlockingCollection<object>();

		public static Receiver Create(ReceiverCapabilities capabilities)
		{
			var receiver = (Receiver)(object)Create<IGNSSEngine, Receiver>();
			receiver.Details = new ReceiverDetails(new ReceiverInfo { DeviceID = "R750", SerialID = "5001", ProductVersion = new VersionInfo("5.1") }, capabilities);
			return receiver;
		}

		public IGNSSEngine Engine
		{
			get { return (IGNSSEngine)(object)this; }
		}

		/// <summary>
		/// The next thing the receiver was asked to do, waiting a few seconds for it.
		/// </summary>
		public object NextRequest()
		{
			object request;
			Assert.True(Requests.TryTake(out request, 5000));
			return request;
		}

		/// <summary>
		/// Raises the event; a status event also becomes the value of its property.
		/// </summary>
		public void Raise(string name, object arg)
		{
			Delegate handler;
			lock (_handlers)
			{
				_values[name.Replace("Received", "")] = arg;
				_handlers.TryGetValue(name, out handler);
			}
			handler?.DynamicInvoke(arg);
		}

		protected override object Invoke(MethodInfo method, object[] args)
		{
			string name = method.Name;
			if (name.StartsWith("add_") || name.StartsWith("remove_"))
			{
				string e = name.Substring(name.IndexOf('_') + 1);
				lock (_handlers)
				{
					Delegate d;
					_handlers.TryGetValue(e, out d);
					_handlers[e] = name[0] == 'a' ? Delegate.Combine(d, (Delegate)args[0]) : Delegate.Remove(d, (Delegate)args[0]);
				}
				return null;
			}
			switch (name)
			{
				case "Connect": _connected = true; Connects.Add((Uri)args[0]); Raise("Connected", Details); return null;
				case "Disconnect": _connected = false; Raise("Disconnected", new ReceiverDisconnect(DisconnectedReason.Normal)); return null;
				case "get_IsConnected": return _connected;
				case "get_Details": return _connected ? Details : null;
				case "set_Configuration": _values["Configuration"] = args[0]; Requests.Add(args[0]); return null;
				case "InstallOption":
				case "ApplyNMEAOutputSettings": Requests.Add(args[0]); return null;
			}
			object value = null;
			if (name.StartsWith("get_"))
				lock (_handlers)
					_values.TryGetValue(name.Substring(4), out value);
			return value;
		}
	}

	/// <summary>
	/// The desktop app's start (App.xaml.cs and Setup) with this machine's stand-ins for the
	/// Windows parts: the receiver above, a UI thread that runs actions at once, a presenter that
	/// builds and shows view models as the app's presenter does, and views that record.
	/// </summary>
	public sealed class ScreensApp : IDisposable
	{
		public readonly string Folder = Path.Combine(Path.GetTempPath(), "screens-" + Guid.NewGuid().ToString("N"));
		public readonly Receiver Receiver;
		public ReceiverWorkflow Workflow;
		public IAppSettingsManager Settings;
		public readonly ViewPresenter Presenter = new ViewPresenter();
		public Notifications View;
		public AlertDialogs Alerts;
		private NotificationDispatcher _dispatcher;

		public ScreensApp(ReceiverCapabilities capabilities)
		{
			Receiver = Receiver.Create(capabilities);
			Directory.CreateDirectory(DataFolder);
		}

		public string DataFolder
		{
			get { return Path.Combine(Folder, Bootstrapper.ProductName); }
		}

		public class Platform : IPlatformSupport
		{
			public string LogPath { get { return null; } }
			public Catalog VernacularImplementation { get { return null; } }
			public void SubscribeToPlatformEvents(LastChanceHandler lastChance) { }
			public void EventLoop() { }
		}

		public class Invoker : IUIInvoker
		{
			public void Invoke(Action action) { action(); }
		}

		public class AlertDialogs : IAlertService
		{
			public bool Answer = true;
			public readonly List<string> Messages = new List<string>();
			public void Show(string title, string message) { Show(title, message, null); }
			public void Show(string title, string message, Action onResponse) { Messages.Add(message); onResponse?.Invoke(); }
			public void Confirm(string title, string message, Action<bool> onResponse) { Confirm(title, message, null, null, onResponse); }
			public void Confirm(string title, string message, string positive, string negative, Action<bool> onResponse) { Messages.Add(message); onResponse(Answer); }
		}

		public class Reporter : IProblemReporter
		{
			public void Send(string subject, string description, IEnumerable<string> logFileAbsolutePaths) { }
		}

		public class Notifications : INotificationView
		{
			public readonly BlockingCollection<NotificationModel> Shown = new BlockingCollection<NotificationModel>();
			public readonly List<NotificationModel> Dismissed = new List<NotificationModel>();
			public void Show<T>(T notificationModel) where T : NotificationModel { Shown.Add(notificationModel); }
			public void Update<T>(T notificationModel) where T : NotificationModel { Shown.Add(notificationModel); }
			public void Dismiss<T>(T notificationModel) where T : NotificationModel { Dismissed.Add(notificationModel); }
		}

		public class ViewPresenter : IMvxViewPresenter
		{
			public IMvxViewModel Current;

			public void Show(MvxViewModelRequest request)
			{
				lock (this)
				{
					if (Current != null && Current.GetType() == request.ViewModelType)
						return;
					var workflow = Mvx.Resolve<ReceiverWorkflow>();
					(Current as IViewLifecycle)?.Hide(workflow);
					Current = new MvxViewModelLoader().LoadViewModel(request);
					(Current as IViewLifecycle)?.Show(workflow);
				}
			}

			public void Close(IMvxViewModel viewModel)
			{
			}
		}

		/// <summary>
		/// Starts as the desktop app does: services, receiver workflow, monitors, MvvmCross set-up,
		/// notifications, the home screen (which connects the last used source) and the corrections
		/// model.
		/// </summary>
		public ScreensApp Start()
		{
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", Folder);
			var container = TinyIoCContainer.Current;
			Bootstrapper.Run(new Platform(), new ApplicationServices<Invoker, AlertDialogs, BluetoothManagement, PlatformInfo, Reporter, Notifications>());

			container.Register<IGNSSEngine>(Receiver.Engine);
			container.Register<AppGNSSEngine>().AsSingleton();
			container.Register<ReceiverWorkflow>().AsSingleton();
			Workflow = container.Resolve<ReceiverWorkflow>();
			container.Register<CorrectionSettingsWorkflow>().AsSingleton();
			container.Register<CorrectionSettingsModel>().AsSingleton();
			container.Register<IInternalGNSSReceiverMonitor, InternalGNSSReceiverMonitor>().AsSingleton();
			container.Resolve<IInternalGNSSReceiverMonitor>().Start();
			container.Register<IModuleBayGNSSReceiverMonitor, ModuleBayGNSSReceiverMonitor>().AsSingleton();
			container.Resolve<IModuleBayGNSSReceiverMonitor>().Start();
			Settings = container.Resolve<IAppSettingsManager>();
			container.Register<NMEAStarter>().AsSingleton();
			container.Resolve<NMEAStarter>();

			new TinyIoCMvxIoCAdapter();
			Mvx.RegisterSingleton<IMvxViewPresenter>(Presenter);
			Mvx.RegisterSingleton<IMvxNavigationService>(new MvxNavigationService(Presenter));
			new App().Initialize();
			Mvx.RegisterSingleton<IAlertService>(new AlertDialogs());
			Alerts = (AlertDialogs)Mvx.Resolve<IAlertService>();

			View = (Notifications)Mvx.Resolve<INotificationView>();
			container.Register<INotificationView>(View);
			_dispatcher = new NotificationDispatcher(View, container.ResolveAll<NotificationControllerBase>(), Workflow, Workflow.GNSSEngine, Settings);
			_dispatcher.Start();
			Mvx.Resolve<IMvxAppStart>().Start(null);
			container.Resolve<CorrectionSettingsModel>().Start();
			return this;
		}

		public T Show<T>() where T : IMvxViewModel
		{
			Mvx.Resolve<IMvxNavigationService>().Navigate<T>();
			return (T)Presenter.Current;
		}

		public Uri NextConnect()
		{
			Uri uri;
			Assert.True(Receiver.Connects.TryTake(out uri, 5000));
			return uri;
		}

		public static void WaitFor(Func<bool> condition)
		{
			var watch = Stopwatch.StartNew();
			while (!condition() && watch.ElapsedMilliseconds < 5000)
				Thread.Sleep(10);
			Assert.True(condition());
		}

		public void Dispose()
		{
			// Leaving the screen stops its timers.
			lock (Presenter)
				(Presenter.Current as IViewLifecycle)?.Hide(Workflow);
			TinyIoCContainer.Current.Resolve<CorrectionSettingsModel>().Stop();
			_dispatcher?.Dispose();
			Workflow?.Dispose();
			Settings?.Dispose();
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
			try { Directory.Delete(Folder, true); } catch (IOException) { }
		}
	}

	[Collection("LocationService")]
	public class ScreensTests
	{
		private static ReceiverCapabilities Capabilities()
		{
			return new ReceiverCapabilities
			{
				PowerLevelCapable = true,
				ConfigurationCapable = true,
				SystemConfigCapable = true,
				// Internet corrections come with InternetRealtimeCapable, as the DCOL and UBX
				// receivers report them; the app shows stored Internet settings as SBAS without it.
				InternetRealtimeCapable = true,
				NTRIPInternetCapable = true,
				DirectInternetCapable = true,
				RTXCapable = true,
				InstallOptionCapable = true,
				NMEAPortConfigCapable = true,
				ReceiverPorts = new ReadOnlyCollection<ReceiverPort>(new ReceiverPort[] { new SerialReceiverPort(1, ReceiverPort.PortCapabilitiesType.NMEAOutput) })
			};
		}

		[Fact]
		public void HomeFollowsTheWorkflowAndTheReceiver()
		{
			using (var app = new ScreensApp(Capabilities()).Start())
			{
				// The app opens on the home screen, which connects the default source.
				var home = Assert.IsType<HomeViewModel>(app.Presenter.Current);
				Assert.Equal(new Uri("location:///"), app.NextConnect());
				ScreensApp.WaitFor(() => home.Overall == ConnectionInfo.LocationServices.Name);
				Assert.True(home.IsConnected);

				app.Receiver.Raise("HardwareStatusReceived", new HardwareStatus { PowerPercent = 0.5, ExternalAntenna = true });
				Assert.Equal(0.5, home.BatteryLevel);
				Assert.True(home.ShowBattery);
				Assert.True(home.IsAntennaConnected);

				var svs = new ReadOnlyCollection<SVID>(new[] { new SVID(1, GNSSType.GPS), new SVID(2, GNSSType.GPS) });
				app.Receiver.Raise("PositionSolutionReceived", new PositionSolution
				{
					SolutionMode = PositionSolutionModeType.LatLonAlt,
					Satellites = svs,
					CEA = new Axis2D(0.25, 0.5),
					Augmentation = new Augmentation(Augmentation.SolutionType.CarrierFixed, Augmentation.EngineType.RTX, Augmentation.SourceType.Internet,
						Augmentation.OccupationType.Kinematic, Augmentation.FrequencyType.L1, Augmentation.NetworkType.Global, Augmentation.RTXType.xFill)
				});
				Assert.Equal(2, home.SatelliteCount);
				Assert.Equal(0.25, home.GNSSAccuracyInMetres);
				Assert.Equal(UserSettingsValues.CorrectionSourceInUse.CorrectionsFromXFill, home.CorrectionSourceType);

				// A solution without a position clears the accuracy and the count.
				app.Receiver.Raise("PositionSolutionReceived", new PositionSolution { SolutionMode = PositionSolutionModeType.None });
				Assert.Equal(0, home.SatelliteCount);
				Assert.True(double.IsNaN(home.GNSSAccuracyInMetres));
			}
		}

		private static SatelliteDetails Satellite(byte prn, GNSSType system, bool used)
		{
			return new SatelliteDetails(new SVID(prn, system), new Dictionary<SVBandType, SVBandDetails>()) { IsTracked = true, IsUsed = used };
		}

		[Fact]
		public void PositionSourceListsSourcesAndRecentConnectionsAndConnectsAReplayFile()
		{
			using (var app = new ScreensApp(Capabilities()).Start())
			{
				app.NextConnect();
				var replay = new ConnectionInfo(ConnectionType.ReplayGNSS, "receiver.bin", new Uri("replay:///name:receiver.bin"));
				app.Settings.AppSettings.RecentConnections = new List<ConnectionInfo> { replay };
				var home = Assert.IsType<HomeViewModel>(app.Presenter.Current);
				// A recording in the service's data folder offers the replay type.
				string recording = Path.Combine(app.Folder, "GNSSDirect", "R1.20261213120000.gnss");
				Directory.CreateDirectory(Path.GetDirectoryName(recording));
				File.WriteAllBytes(recording, new byte[0]);

				home.BluetoothDevicesCommand.Execute();

				var source = Assert.IsType<PositionSourceViewModel>(app.Presenter.Current);
				Assert.Equal(new[] { ConnectionType.None, ConnectionType.LocationServices, ConnectionType.Bluetooth, ConnectionType.ReplayGNSS }, source.PositionSourceTypes.Select(t => t.SourceType));
				Assert.Contains(replay, source.RecentConnections);
				source.SelectedConnectionType = ConnectionType.ReplayGNSS;
				Assert.Equal(new Uri("replay:///name:" + recording), source.PositionSources.Single().ConnectionUri);

				source.SelectedRecentConnection = replay;

				// The replay source goes to the receiver's connection, and the screen returns home.
				Assert.Equal(replay.ConnectionUri, app.NextConnect());
				ScreensApp.WaitFor(() => app.Presenter.Current is HomeViewModel && app.Workflow.SelectedConnection == replay);
			}
		}

		[Fact]
		public void StatusFillsFromTheReceiverDetailsTrackingStateAndCorrectionStatus()
		{
			using (var app = new ScreensApp(Capabilities()).Start())
			{
				app.NextConnect();
				ScreensApp.WaitFor(() => app.Workflow.CurrentState == WorkflowStatus.Initialized);
				var tracking = new TrackingState();
				tracking.SetDetails(Satellite(3, GNSSType.GPS, true));
				tracking.SetDetails(Satellite(7, GNSSType.GPS, false));
				tracking.SetDetails(Satellite(2, GNSSType.GLONASS, true));
				app.Receiver.Raise("TrackingStateReceived", tracking);
				app.Receiver.Raise("RTCStatusReceived", new RTCStatus(4, 0, RTXErrorType.None));

				var status = app.Show<StatusViewModel>();

				Assert.Equal("R750", status.ReceiverDetails.DeviceID);
				Assert.Equal("5.10", status.ReceiverDetails.FirmwareVersion);
				Assert.Equal("5001", status.ReceiverDetails.SerialNumber);
				var gps = status.GNSSDetails.Satellites.Single(s => s.System == GNSSType.GPS);
				Assert.Equal(new[] { 1, 2 }, new[] { gps.InUse, gps.Tracked });
				Assert.Equal(1, status.GNSSDetails.Satellites.Single(s => s.System == GNSSType.GLONASS).InUse);
				Assert.DoesNotContain(status.GNSSDetails.Satellites, s => s.System == GNSSType.Invalid);
				Assert.Equal(4, status.GNSSDetails.CorrectionAge);

				app.Receiver.Raise("InternetStatusReceived", new RTCStatusInternet { ServerType = InternetServerType.NTRIP, ConnectionError = InternetConnectionError.NotAuthorised, TimeConnected = 3725 });
				Assert.Equal("NTRIP", status.InternetDetails.ServerType);
				Assert.Equal("Invalid NTRIP username/password", status.InternetDetails.LastError);
				Assert.Equal("01:02:05", status.InternetDetails.DataPointTwoData);

				app.Receiver.Raise("PositionSolutionReceived", new PositionSolution { SolutionMode = PositionSolutionModeType.LatLonAlt, Position = new Position3D(Math.PI / 4, -Math.PI / 2, 100, true), CEA = new Axis2D(0.5, 1) });
				Assert.Equal(45, status.GNSSDetails.Latitude.Value, 9);
				Assert.Equal("3D", status.GNSSDetails.PositionType);
				Assert.Equal(1, status.GNSSDetails.VerticalAccuracyInMetres);
			}
		}

		[Fact]
		public void CorrectionsRefuseAnEmptyServerOrPortAndApplyStoresTheSettings()
		{
			using (var app = new ScreensApp(Capabilities()).Start())
			{
				app.NextConnect();
				ScreensApp.WaitFor(() => app.Workflow.CurrentState == WorkflowStatus.Initialized);
				var corrections = app.Show<CorrectionsViewModel>();
				corrections.SelectedPrimarySource = corrections.ValidPrimarySources.Single(p => p.UniqueType == CorrectionSettingsUIOptionsMaker.PrimarySourceType.CorrectionType.Internet);
				corrections.SelectedInternetSourceType = corrections.ValidInternetSourceTypes.Single(t => t.SourceType == InternetServerType.Direct);
				Assert.True(corrections.InternetSettingsVisible);
				Assert.False(corrections.NTRIPSettingsVisible);

				corrections.PrimarySourceUrl = "";
				corrections.PrimarySourcePort = "2101";
				corrections.ApplyCommand.Execute();
				corrections.PrimarySourceUrl = "caster.example.com";
				corrections.PrimarySourcePort = "";
				corrections.ApplyCommand.Execute();

				Assert.Equal(new[] { "Enter a valid server address", "Enter a valid server port" }, app.Alerts.Messages);
				Assert.True(corrections.ViewHasErrors);
				Assert.Equal(RTCSourceType.None, app.Settings.RealtimeSettings.RTCSettings.Source);

				corrections.PrimarySourcePort = "2101";
				corrections.ApplyCommand.Execute();

				var stored = app.Settings.RealtimeSettings;
				Assert.Equal(RTCSourceType.Internet, stored.RTCSettings.Source);
				Assert.Equal(InternetServerType.Direct, stored.InternetSettings.Server);
				Assert.Equal(new Uri("http://caster.example.com:2101/"), stored.InternetSettings.Uri);
				// The screen stays open for the next edit, which starts from the stored settings.
				Assert.False(corrections.ViewHasErrors);
				Assert.False(corrections.IsEditingMode);

				// Cancel after a change shows the stored settings again.
				corrections.SelectedPrimarySource = corrections.ValidPrimarySources.Single(p => p.UniqueType == CorrectionSettingsUIOptionsMaker.PrimarySourceType.CorrectionType.SBAS);
				Assert.True(corrections.IsEditingMode);
				corrections.CancelCommand.Execute();
				Assert.Equal(CorrectionSettingsUIOptionsMaker.PrimarySourceType.CorrectionType.Internet, corrections.SelectedPrimarySource.UniqueType);
				Assert.Equal("caster.example.com", corrections.PrimarySourceUrl);
				Assert.False(corrections.IsEditingMode);
			}
		}

		[Fact]
		public void CorrectionsStoreRTXAnyWithTheRTXServerItNeeds()
		{
			var capabilities = new ReceiverCapabilities { ConfigurationCapable = true, RTXCapable = true, DualRTXCapable = true, RTXSatelliteCapable = true, RTXInternetCapable = true };
			using (var app = new ScreensApp(capabilities).Start())
			{
				app.NextConnect();
				ScreensApp.WaitFor(() => app.Workflow.CurrentState == WorkflowStatus.Initialized);
				var corrections = app.Show<CorrectionsViewModel>();
				corrections.SelectedPrimarySource = corrections.ValidPrimarySources.Single(p => p.UniqueType == CorrectionSettingsUIOptionsMaker.PrimarySourceType.CorrectionType.RTXAny);
				corrections.SelectedSatelliteSelectionType = corrections.SatelliteSelectionTypes.Single(t => t.Type == UserSettingsValues.SatelliteSelectionMethodType.Custom);
				corrections.SatelliteFrequency = "1545.5";
				corrections.SatelliteDataRate = corrections.SatelliteDataRates.Last();
				corrections.ApplyCommand.Execute();

				var stored = app.Settings.RealtimeSettings;
				Assert.Equal(RTCSourceType.OmniSTAR_and_Internet, stored.RTCSettings.Source);
				Assert.Equal(InternetServerType.RTX, stored.InternetSettings.Server);
				Assert.Equal(1545500000, stored.OmniSTARSettings.FrequencyHz);
			}
		}

		[Fact]
		public void NTRIPSourceTableIsFetchedFromTheCasterAndTheMountPointPickedIsStored()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			Task served = Task.Run(() =>
			{
				using (TcpClient client = listener.AcceptTcpClient())
				{
					NetworkStream stream = client.GetStream();
					var request = new StringBuilder();
					while (!request.ToString().EndsWith("\r\n\r\n"))
						request.Append((char)stream.ReadByte());
					byte[] table = Encoding.ASCII.GetBytes("SOURCETABLE 200 OK\r\n\r\nSTR;NEAR;Sydney;RTCM 3.2;1004(1);2;GPS;NET;AUS;-33.75;151.25;1;0;Gen;none;B;0;9600;\r\nSTR;FAR;Perth;RTCM 3.2;1004(1);1;GPS;NET;AUS;-32.00;115.75;0;1;Gen;none;N;1;4800;\r\nENDSOURCETABLE\r\n");
					stream.Write(table, 0, table.Length);
				}
			});
			using (var app = new ScreensApp(Capabilities()).Start())
			{
				app.NextConnect();
				ScreensApp.WaitFor(() => app.Workflow.CurrentState == WorkflowStatus.Initialized);
				var corrections = app.Show<CorrectionsViewModel>();
				corrections.SelectedPrimarySource = corrections.ValidPrimarySources.Single(p => p.UniqueType == CorrectionSettingsUIOptionsMaker.PrimarySourceType.CorrectionType.Internet);
				corrections.SelectedInternetSourceType = corrections.ValidInternetSourceTypes.Single(t => t.SourceType == InternetServerType.NTRIP);
				corrections.PrimarySourceUrl = "127.0.0.1";
				corrections.PrimarySourcePort = ((IPEndPoint)listener.LocalEndpoint).Port.ToString(CultureInfo.InvariantCulture);
				corrections.PrimarySourceUsername = "user";

				// Without a mount point the settings are refused.
				corrections.ApplyCommand.Execute();
				Assert.Equal("Select NTRIP Source", app.Alerts.Messages.Single());

				corrections.OpenNTRIPTableViewCommand.Execute();
				Assert.True(corrections.ShowNTRIPTable);
				ScreensApp.WaitFor(() => corrections.ServerTableData.Count == 2);
				Assert.True(served.Wait(5000));
				listener.Stop();

				corrections.SelectNTRIPSourceCommand.Execute(corrections.ServerTableData.Single(d => d.MountPoint == "FAR"));
				Assert.False(corrections.ShowNTRIPTable);
				Assert.Equal("Perth", corrections.NTRIPTableSourceID);

				corrections.ApplyCommand.Execute();
				var internet = app.Settings.RealtimeSettings.InternetSettings;
				Assert.Equal(InternetServerType.NTRIP, internet.Server);
				Assert.StartsWith("FAR;Perth;", internet.NTRIPSettings.SourceDetails);
				Assert.Equal("user", internet.NTRIPSettings.Username);
			}
		}

		[Fact]
		public void GNSSSettingsApplyTheElevationMaskAndConstellationsAndCancelRestores()
		{
			using (var app = new ScreensApp(Capabilities()).Start())
			{
				app.NextConnect();
				ScreensApp.WaitFor(() => app.Workflow.CurrentState == WorkflowStatus.Initialized);
				var gnss = app.Show<GNSSSettingsViewModel>();
				Assert.True(gnss.ShowEnableSystems);
				while (app.Receiver.Requests.TryTake(out _)) { }

				gnss.CurrentElevationMaskOption = gnss.ElevationMaskOptions.Single(o => o.Value == 15);
				gnss.CurrentGlonassOption = gnss.OnOffOptions.Single(o => !o.Value);
				Assert.True(gnss.ShowSaveCancelButtons);
				gnss.ApplyCommand.Execute();

				Assert.False(gnss.ShowSaveCancelButtons);
				var applied = (ReceiverConfiguration)app.Receiver.NextRequest();
				Assert.Equal(15, applied.ReceiverSettings.ElevationMask);
				Assert.False(applied.ReceiverSettings.EnableGLONASS);
				Assert.Equal(15, app.Settings.ReceiverSettings.ElevationMask);

				gnss.CurrentElevationMaskOption = gnss.ElevationMaskOptions.Single(o => o.Value == 40);
				gnss.CancelCommand.Execute();
				Assert.Equal(15, gnss.CurrentElevationMaskOption.Value);
				Assert.False(gnss.ShowSaveCancelButtons);
			}
		}

		[Fact]
		public void NMEASentencesAreChosenSavedAndAppliedToTheChosenPort()
		{
			using (var app = new ScreensApp(Capabilities()).Start())
			{
				app.NextConnect();
				ScreensApp.WaitFor(() => app.Workflow.CurrentState == WorkflowStatus.Initialized);
				var nmea = app.Show<NMEASettingsViewModel>();
				Assert.True(nmea.IsNMEACapable);

				nmea.SelectCommand.Execute(NMEAType.GGA);
				nmea.SelectCommand.Execute(NMEAType.RMC);
				Assert.True(nmea.SaveEnabled);
				Assert.DoesNotContain(NMEAType.GGA, nmea.AvailableNMEASentences);
				nmea.Save.Execute();
				Assert.False(nmea.SaveEnabled);
				Assert.Equal(new[] { NMEAType.RMC, NMEAType.GGA }, app.Settings.UserPreferences.NMEAOutputMessages.OrderBy(t => t, new CanonicalNMEATypeComparer()));

				nmea.ApplyToReceiverCommand.Execute();
				var ports = Assert.IsType<NMEAPortSelectionViewModel>(app.Presenter.Current);
				var port = ports.Ports.Single();
				while (app.Receiver.Requests.TryTake(out _)) { }
				ports.SelectedPort = port;

				var output = (NMEAOutputSettings)app.Receiver.NextRequest();
				Assert.Same(port.ReceiverPort, output.Port);
				Assert.Equal(new[] { NMEAType.GGA, NMEAType.RMC }, output.Items.Select(i => i.Type).OrderBy(t => t));
				Assert.True(ports.ShowInProgress);
				app.Receiver.Raise("OperationOccurred", new ReceiverOperationOccurred(new ReceiverOperation(ReceiverOperationType.NMEAOutputApplied), true));
				Assert.True(ports.ShowSuccess);
				Assert.Equal(NMEAConfigurator.GetPortName(port.ReceiverPort), app.Settings.UserPreferences.NMEAOutputPortName);
			}
		}

		[Fact]
		public void LegacyUnitsAreConvertedAndPreferencesChangeWhatTheConvertersShow()
		{
			using (var app = new ScreensApp(Capabilities()))
			{
				File.WriteAllText(Path.Combine(app.DataFolder, ApplicationDefaults.LegacySettingsFileName), "<Settings UnitSystem=\"US\" />");
				app.Start();
				var metres = new MetresToHumanValueConverter();
				var latitude = new LatitudeToHumanValueConverter();
				Assert.Equal(3.28.ToString("N2") + " ft", metres.Convert(1.0, typeof(string), null, CultureInfo.CurrentCulture));

				var preferences = app.Show<PreferencesViewModel>();
				Assert.Equal(UserSettingsValues.UnitSystemType.US, preferences.CurrentUnitSystem.System);
				preferences.CurrentUnitSystem = preferences.UnitSystemInfos.Single(u => u.System == UserSettingsValues.UnitSystemType.Metric);
				preferences.CurrentPositionDisplayFormatOption = preferences.PositionDisplayFormatOptions.Single(o => o.PositionDisplayFormat == UserSettingsValues.PositionDisplayFormatType.DecimalDegrees);

				Assert.Equal(1.0.ToString("N2") + " m", metres.Convert(1.0, typeof(string), null, CultureInfo.CurrentCulture));
				Assert.Equal((-33.5).ToString("N8"), latitude.Convert(-33.5, typeof(string), null, CultureInfo.CurrentCulture));
				preferences.CurrentPositionDisplayFormatOption = preferences.PositionDisplayFormatOptions.Single(o => o.PositionDisplayFormat == UserSettingsValues.PositionDisplayFormatType.Degrees);
				Assert.Equal(string.Format("33° 30′ {0:N4}″ S", 0.0), latitude.Convert(-33.5, typeof(string), null, CultureInfo.CurrentCulture));
				Assert.Equal("--", latitude.Convert(null, typeof(string), null, CultureInfo.CurrentCulture));
			}
		}

		[Fact]
		public void SettingsFilesAreListedUsedAndDeleted()
		{
			using (var app = new ScreensApp(Capabilities()).Start())
			{
				// The connection made at start is saved to the settings files 10 ms after it is
				// stored; let that save pass before the files are read.
				app.NextConnect();
				ScreensApp.WaitFor(() => app.Settings.AppSettings.RecentConnections.Count > 0);
				Thread.Sleep(100);
				string folder = Bootstrapper.Paths.UserSettingsPath;
				File.Copy(Path.Combine(folder, "Default.gsc"), Path.Combine(folder, "Survey.gsc"));
				var preferences = app.Show<PreferencesViewModel>();
				preferences.LoadSettingsOptions();
				Assert.Equal(new[] { "Default", "Survey" }, preferences.SelectSettingsOptions.Select(o => o.Name).OrderBy(n => n));

				// The one in use can't be deleted.
				preferences.DeleteSettings();
				Assert.True(File.Exists(preferences.UserSettingsFilePath));

				var loaded = new BlockingCollection<string>();
				app.Settings.UserSettingsLoaded += loaded.Add;
				preferences.CurrentSelectSettingsOption = preferences.SelectSettingsOptions.Single(o => o.Name == "Survey");
				preferences.UseSettings();
				Assert.True(loaded.TryTake(out string name, 5000));
				Assert.Equal("Survey", name);
				// The next start opens the configuration last used.
				var restarted = new AppSettingsManager(Bootstrapper.Paths);
				Assert.Equal("Survey", restarted.AppSettings.UserSettingsName);
				restarted.Dispose();

				preferences.CurrentSelectSettingsOption = preferences.SelectSettingsOptions.Single(o => o.Name == "Default");
				Assert.True(preferences.CanDeleteSettings);
				preferences.DeleteSettings();
				Assert.False(File.Exists(Path.Combine(folder, "Default.gsc")));
				Assert.Equal("Survey", preferences.SelectSettingsOptions.Single().Name);
				Assert.False(preferences.CanDeleteSettings);
			}
		}

		[Fact]
		public void LicensingSendsTheOptionKeyFollowsItsStateAndListsSubscriptions()
		{
			using (var app = new ScreensApp(Capabilities()).Start())
			{
				app.NextConnect();
				ScreensApp.WaitFor(() => app.Workflow.CurrentState == WorkflowStatus.Initialized);
				var licensing = app.Show<LicensingViewModel>();
				Assert.True(licensing.SupportsOptionInstallation);
				while (app.Receiver.Requests.TryTake(out _)) { }

				licensing.SubscriptionKey = "  KEY-1 ";
				licensing.SubmitSubscriptionKey.Execute();
				Assert.Equal("KEY-1", app.Receiver.NextRequest());
				Assert.Equal(OptionKeyState.State.Requested, app.Workflow.GNSSEngine.LastOptionKeyRequest.Status);
				app.Receiver.Raise("OperationOccurred", new ReceiverOperationOccurred(new ReceiverOperation(ReceiverOperationType.InstallOption), true));
				Assert.Equal(OptionKeyState.State.Installed, app.Workflow.GNSSEngine.LastOptionKeyRequest.Status);
				Assert.False(licensing.IsKeyValid);

				DateTime now = DateTime.UtcNow;
				app.Receiver.Raise("RTXSubscriptionStatusReceived", new RTXSubscriptionStatus(new ReadOnlyCollection<RTCStatusRTXSubscription>(new[]
				{
					new RTCStatusRTXSubscription(RTXSubscriptionType.CenterPoint, now.AddDays(-10), now.AddDays(20), RTXExemptionType.None),
					new RTCStatusRTXSubscription(RTXSubscriptionType.FieldPoint, now.AddDays(-10), now.AddDays(90), RTXExemptionType.None),
					new RTCStatusRTXSubscription(RTXSubscriptionType.ViewPoint, now, now.AddHours(12), RTXExemptionType.None),
				})));
				Assert.True(licensing.HasSubscriptions);
				Assert.Equal(new[] { RTXSubscriptionType.FieldPoint, RTXSubscriptionType.CenterPoint }, licensing.Subscriptions.Select(s => s.SubscriptionType));
			}
		}

		[Fact]
		public void FiveTapsOnAboutOpenDeveloperMode()
		{
			using (var app = new ScreensApp(Capabilities()).Start())
			{
				var about = app.Show<AboutViewModel>();
				var left = new List<int>();
				about.DeveloperModeTouchDetected += left.Add;
				for (int i = 0; i < 4; i++)
					about.DeveloperModeEnableCommand.Execute();
				Assert.False(about.DeveloperModeEnabled);
				about.DeveloperModeEnableCommand.Execute();
				Assert.True(about.DeveloperModeEnabled);
				Assert.Equal(new[] { 4, 3, 2, 1, 0 }, left);

				about.DeveloperModeOptionsCommand.Execute();
				Assert.IsType<DeveloperModeViewModel>(app.Presenter.Current);
			}
		}
	}
}
