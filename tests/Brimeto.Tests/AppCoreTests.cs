using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.Events;
using Brimeto.BRANELOR.PuckApp.Core.Common.NMEA;
using Brimeto.BRANELOR.PuckApp.Core.Common.RealtimeConfig;
using Brimeto.BRANELOR.PuckApp.Core.Common.RealtimeConfig.Data;
using Brimeto.BRANELOR.PuckApp.Core.Common.RealtimeConfig.Workflow;
using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;
using Brimeto.GNSSDirect;
using Brimeto.PacificBay.Connections.Core;
using OSLocationService;
using TinyIoC;
using Xunit;
using NMEAType = Brimeto.GNSSDirect.NMEAOutputSettingsItem.NMEAOutputType;

namespace Brimeto.Tests
{
	[Collection("LocationService")]
	public class AppCoreTests : IDisposable
	{
		private readonly string _folder = Path.Combine(Path.GetTempPath(), "appcore-" + Guid.NewGuid().ToString("N"));

		private class Paths : IApplicationPaths
		{
			public string ApplicationDataPath { get; set; }
			public string LogPath { get { return ApplicationDataPath; } }
			public string UserSettingsPath { get; set; }
			public string LogFilePath { get; set; }
			public string LegacySettingsFilePath { get; set; }
			public string AppSettingsFilePath { get; set; }
			public string DefaultUserSettingsFilePath { get; set; }
		}

		private Paths NewPaths()
		{
			return new Paths
			{
				ApplicationDataPath = _folder,
				UserSettingsPath = Path.Combine(_folder, "user"),
				AppSettingsFilePath = Path.Combine(_folder, "app.xml"),
				LegacySettingsFilePath = Path.Combine(_folder, "legacy.xml")
			};
		}

		private static GNSSEngine NewClient()
		{
			return new GNSSEngine(new AuthorizationInfo(Guid.NewGuid(), "Brimeto.Tests", "key"));
		}

		private static void WaitFor(Func<bool> condition)
		{
			var watch = Stopwatch.StartNew();
			while (watch.ElapsedMilliseconds < 5000)
			{
				try
				{
					if (condition())
						return;
				}
				catch (IOException)
				{
				}
				Thread.Sleep(10);
			}
			Assert.True(condition());
		}

		private static T Next<T>(BlockingCollection<T> items)
		{
			T item;
			Assert.True(items.TryTake(out item, 5000));
			return item;
		}

		public void Dispose()
		{
			try { Directory.Delete(_folder, true); } catch (IOException) { }
		}

		[Fact]
		public void WorkflowConnectsLocationServicesHandsOnPositionsFailsOnASourceWithNoServiceAndDisconnectsOnDispose()
		{
			Directory.CreateDirectory(_folder);
			string file = Path.Combine(_folder, "positions.txt");
			File.WriteAllLines(file, new[] { "47.5,-122.25,100,3.5", "47.75,-122.5,101,2.5" });
			LocationWatcher.PositionsFile = file;
			LocationWatcher.Interval = TimeSpan.FromMilliseconds(20);
			var client = NewClient();
			try
			{
				var paths = NewPaths();
				var settings = new AppSettingsManager(paths);
				var engine = new AppGNSSEngine(client);
				var workflow = new ReceiverWorkflow(paths, engine, settings);
				var events = new BlockingCollection<BasicWorkflowEventArgs>();
				workflow.ReceiverInitializing += (w, e) => events.Add(e);
				workflow.ReceiverInitialized += (w, e) => events.Add(e);
				workflow.ReceiverDisconnecting += (w, e) => events.Add(e);
				workflow.ReceiverDisconnect += (w, e) => events.Add(e);
				workflow.ReceiverFailed += (w, e) => events.Add(e);
				var positions = new BlockingCollection<PositionSolution>();
				engine.PositionSolutionReceived += positions.Add;

				workflow.EstablishControl(ConnectionInfo.LocationServices);

				Assert.Equal(WorkflowStatus.Initializing, Next(events).Status);
				Assert.Equal(ConnectionInfo.LocationServices, Next(events).ConnectionInfo);
				Assert.Equal(WorkflowStatus.Initialized, workflow.CurrentState);
				Assert.True(engine.IsLocationServices);
				Assert.Equal(47.5 * Math.PI / 180, Next(positions).Position.Latitude, 12);
				WaitFor(() => ConnectionInfo.LocationServices.Equals(settings.AppSettings.RecentConnections.FirstOrDefault()));

				// Switching disconnects the location source; the replay source needs the service,
				// which can't be located here.
				var replay = new ConnectionInfo(ConnectionType.ReplayGNSS, "Replay", new Uri("replay:///name:receiver.bin"));
				workflow.EstablishControl(replay);

				Assert.Equal(WorkflowStatus.Disconnecting, Next(events).Status);
				var disconnected = (DisconnectedWorkflowEventArgs)Next(events);
				Assert.Equal(ConnectionInfo.LocationServices, disconnected.ConnectionInfo);
				Assert.True(disconnected.IsSwitchingToNewConnection);
				Assert.False(engine.IsConnected);
				Assert.Equal(replay, Next(events).ConnectionInfo);
				var failed = (FailedWorkflowEventArgs)Next(events);
				Assert.Equal(replay, failed.ConnectionInfo);
				Assert.Equal(FailureReason.Unknown, failed.Reason);
				Assert.False(((DisconnectedWorkflowEventArgs)Next(events)).IsSwitchingToNewConnection);
				Assert.Equal(WorkflowStatus.Disconnected, workflow.CurrentState);

				// The app's Exit disposes the workflow and ends on its disconnect event, whether
				// connected or not.
				var idle = new ReceiverWorkflow(paths, new AppGNSSEngine(NewClient()), settings);
				idle.ReceiverDisconnect += (w, e) => events.Add(e);
				idle.Dispose();
				Assert.Equal(WorkflowStatus.Disconnected, Next(events).Status);
				workflow.EstablishControl(ConnectionInfo.LocationServices);
				Assert.Equal(WorkflowStatus.Initializing, Next(events).Status);
				Assert.Equal(WorkflowStatus.Initialized, Next(events).Status);
				workflow.Dispose();
				Assert.Equal(WorkflowStatus.Disconnecting, Next(events).Status);
				Assert.False(((DisconnectedWorkflowEventArgs)Next(events)).IsSwitchingToNewConnection);
				Assert.False(engine.IsConnected);
				settings.Dispose();
			}
			finally
			{
				LocationWatcher.PositionsFile = null;
				client.Dispose();
			}
		}

		[Fact]
		public void SettingsAreStoredInTheirFilesReadBackAndSwitchedByName()
		{
			var paths = NewPaths();
			var settings = new AppSettingsManager(paths);
			string userFile = Path.Combine(paths.UserSettingsPath, "Default." + ApplicationDefaults.UserSettingsExtension);
			Assert.True(File.Exists(paths.AppSettingsFilePath));
			Assert.True(File.Exists(userFile));

			var replay = new ConnectionInfo(ConnectionType.ReplayGNSS, "Replay", new Uri("replay:///name:receiver.bin"));
			var satellite = settings.UserPreferences.RTXSatelliteSettings;
			satellite.SelectionMethod = UserSettingsValues.SatelliteSelectionMethodType.Custom;
			satellite.CustomFrequency = "1545.5";
			satellite.CustomDataRate = "1200";
			settings.ReceiverSettings.ElevationMask = 15;
			settings.UserPreferences.UnitSystem = UserSettingsValues.UnitSystemType.US;
			settings.AppSettings.RecentConnections = new List<ConnectionInfo> { replay };
			WaitFor(() => File.ReadAllText(userFile).Contains(">US<") && File.ReadAllText(paths.AppSettingsFilePath).Contains("Replay"));

			var loaded = new AppSettingsManager(paths);
			Assert.Equal(UserSettingsValues.UnitSystemType.US, loaded.UserPreferences.UnitSystem);
			Assert.Equal(15, loaded.ReceiverSettings.ElevationMask);
			Assert.Equal(replay, loaded.AppSettings.RecentConnections.Single());
			Assert.Equal(OmniSTARSatelliteType.Custom, loaded.RealtimeSettings.OmniSTARSettings.Satellite);
			Assert.Equal(1545500000, loaded.RealtimeSettings.OmniSTARSettings.FrequencyHz);
			Assert.Equal(1200, loaded.RealtimeSettings.OmniSTARSettings.DataRate);
			loaded.Dispose();

			// Another name switches to its own file, created with the defaults.
			var switched = new BlockingCollection<string>();
			settings.UserSettingsLoaded += switched.Add;
			settings.AppSettings.UserSettingsName = "Survey";
			Assert.Equal("Survey", Next(switched));
			Assert.Equal(UserSettingsValues.UnitSystemType.Metric, settings.UserPreferences.UnitSystem);
			var names = Directory.GetFiles(paths.UserSettingsPath, "*." + ApplicationDefaults.UserSettingsExtension).Select(Path.GetFileNameWithoutExtension);
			Assert.Equal(new[] { "Default", "Survey" }, names.OrderBy(n => n));
			settings.AppSettings.UserSettingsName = "Default";
			Assert.Equal("Default", Next(switched));
			Assert.Equal(UserSettingsValues.UnitSystemType.US, settings.UserPreferences.UnitSystem);

			// Auto keeps the satellite the screen chose for it.
			satellite = settings.UserPreferences.RTXSatelliteSettings;
			satellite.SelectionMethod = UserSettingsValues.SatelliteSelectionMethodType.Auto;
			satellite.SVID = OmniSTARSatelliteType.RTXEA;
			settings.UserPreferences.UnitSystem = UserSettingsValues.UnitSystemType.Metric;
			WaitFor(() => File.ReadAllText(userFile).Contains(">RTXEA<"));
			loaded = new AppSettingsManager(paths);
			Assert.Equal(OmniSTARSatelliteType.RTXEA, loaded.RealtimeSettings.OmniSTARSettings.Satellite);
			loaded.Dispose();
			settings.Dispose();
		}

		[Fact]
		public void LegacySettingsFileIsConvertedIntoCurrentSettings()
		{
			var paths = NewPaths();
			Directory.CreateDirectory(_folder);
			File.WriteAllText(paths.LegacySettingsFilePath,
				"<Settings UnitSystem=\"US\" ElevationMask=\"15\" EnableGLONASS=\"False\" ConfiguredNMEASentences=\"GGA|RMC\"" +
				" KnownDeviceCache=\"00:07:80:89:BC:1B=Puck|00:07:80:89:BC:1C=Rover\" PrimaryCorrectionType=\"Internet\"" +
				" PrimaryInternetSourceType=\"NTRIP\" PrimaryCorrectionSourceUrl=\"caster.example.com\"" +
				" PrimaryCorrectionSourcePort=\"2101\" SelectedServerTable=\"MOUNT1\" PrimaryCorrectionSourceUsername=\"user\" />");

			var settings = new LegacySettingsConversion(paths, new LegacyXmlSettingsStore(paths.LegacySettingsFilePath)).Convert();

			Assert.False(settings.AppSettings.FirstRun);
			Assert.Equal("Rover", settings.AppSettings.KnownBluetoothDevices["00:07:80:89:BC:1C"]);
			Assert.Equal(UserSettingsValues.UnitSystemType.US, settings.UserPreferences.UnitSystem);
			Assert.Equal(new[] { NMEAType.GGA, NMEAType.RMC }, settings.UserPreferences.NMEAOutputMessages);
			Assert.Equal(15, settings.ReceiverSettings.ElevationMask);
			Assert.False(settings.ReceiverSettings.EnableGLONASS);
			var realtime = settings.RealtimeSettings;
			Assert.Equal(RTCSourceType.Internet, realtime.RTCSettings.Source);
			Assert.Equal(InternetServerType.NTRIP, realtime.InternetSettings.Server);
			Assert.Equal(new Uri("http://caster.example.com:2101/"), realtime.InternetSettings.Uri);
			Assert.Equal("MOUNT1", realtime.InternetSettings.NTRIPSettings.SourceDetails);
			Assert.Equal("user", realtime.InternetSettings.NTRIPSettings.Username);
			settings.Dispose();
		}

		[Fact]
		public void CorrectionsWorkflowEditsValidatesStoresAndDiscards()
		{
			var paths = NewPaths();
			var settings = new AppSettingsManager(paths);
			var client = NewClient();
			var workflow = new ReceiverWorkflow(paths, new AppGNSSEngine(client), settings);
			TinyIoCContainer.Current.Register<ReceiverWorkflow>(workflow);
			try
			{
				var corrections = new CorrectionSettingsWorkflow(settings);
				Assert.Equal(CorrectionSettingsWorkflow.CurrentState.Initial, corrections.State);

				corrections.ChangeToDisplay();
				corrections.ChangeToEdit();
				Assert.Equal(CorrectionSettingsWorkflow.CurrentState.Edit, corrections.State);
				Assert.True(DataValidator.IsUrlValid("caster.example.com"));
				Assert.False(DataValidator.IsUrlValid(""));
				Assert.True(DataValidator.IsPortValid("2101"));
				Assert.False(DataValidator.IsPortValid("70000"));
				Assert.True(DataValidator.IsCustomSatelliteFrequencyValid("1545.5"));
				Assert.False(DataValidator.IsCustomSatelliteFrequencyValid("2545.5"));
				Assert.False(DataValidator.IsCustomSatelliteDataRateValid("1000"));

				var model = corrections.DataModel;
				int changes = 0;
				model.ConfigurationChanged += () => changes++;
				model.UpdatePrimarySource(RTCSourceType.Internet);
				model.UpdateInternetSource(InternetServerType.NTRIP);
				model.UpdateInternetServerUri(new Uri("http://caster.example.com:2101"));
				model.UpdateNTRIPSettings(new SettingsNTRIP("MOUNT1", "user", "secret"));
				model.UpdateInternetSource(InternetServerType.NTRIP);
				Assert.Equal(4, changes);

				corrections.ChangeToStoreChanges(false);
				Assert.Equal(CorrectionSettingsWorkflow.CurrentState.Display, corrections.State);
				Assert.Equal(RTCSourceType.Internet, settings.RealtimeSettings.RTCSettings.Source);
				Assert.Equal("MOUNT1", settings.RealtimeSettings.InternetSettings.NTRIPSettings.SourceDetails);

				corrections.ChangeToEdit();
				corrections.DataModel.UpdatePrimarySource(RTCSourceType.SBAS);
				corrections.ChangeToDiscardChanges(true);
				Assert.Equal(CorrectionSettingsWorkflow.CurrentState.Initial, corrections.State);
				Assert.Null(corrections.DataModel);
				Assert.Equal(RTCSourceType.Internet, settings.RealtimeSettings.RTCSettings.Source);
				Assert.Throws<InvalidOperationException>(() => corrections.ChangeToEdit());
			}
			finally
			{
				workflow.Dispose();
				settings.Dispose();
				client.Dispose();
			}
		}

		[Fact]
		public void CorrectionsWorkflowKeepsItsStateWhenAChangeIsRefused()
		{
			var paths = NewPaths();
			var settings = new AppSettingsManager(paths);
			var client = NewClient();
			var workflow = new ReceiverWorkflow(paths, new AppGNSSEngine(client), settings);
			TinyIoCContainer.Current.Register<ReceiverWorkflow>(workflow);
			try
			{
				var corrections = new CorrectionSettingsWorkflow(settings);
				Assert.Throws<InvalidOperationException>(() => corrections.ChangeToEdit());
				corrections.ChangeToDisplay();
				Assert.Equal(CorrectionSettingsWorkflow.CurrentState.Display, corrections.State);
			}
			finally
			{
				workflow.Dispose();
				settings.Dispose();
				client.Dispose();
			}
		}

		[Fact]
		public void CorrectionFilterKeepsRTXSatelliteWithoutInternetSettingsOnAReceiverWithoutRTXInternet()
		{
			var paths = NewPaths();
			var settings = new AppSettingsManager(paths);
			var receiver = Receiver.Create(new ReceiverCapabilities { RTXCapable = true, RTXSatelliteCapable = true });
			var workflow = new ReceiverWorkflow(paths, new AppGNSSEngine(receiver.Engine), settings);
			TinyIoCContainer.Current.Register<ReceiverWorkflow>(workflow);
			try
			{
				workflow.EstablishControl(new ConnectionInfo(ConnectionType.Serial, "COM1", new Uri("serial://COM1")));
				Next(receiver.Connects);
				var rtx = new RealtimeSettings { OmniSTARSettings = new RTCSettingsOmniSTAR() };
				rtx.RTCSettings.Source = RTCSourceType.OmniSTAR;
				Assert.Equal(RTCSourceType.OmniSTAR, CorrectionSettingsFilter.FilterRealtimeSettings(rtx).RTCSettings.Source);
			}
			finally
			{
				workflow.Dispose();
				settings.Dispose();
			}
		}

		[Fact]
		public void SanitizingSBASWithoutSBASSettingsGivesTheSBASDefaults()
		{
			var sbas = new RealtimeSettings();
			sbas.RTCSettings.Source = RTCSourceType.SBAS;
			var sanitized = CorrectionSettingsFilter.SanitizeRealtimeSettings(sbas);
			Assert.Equal(RTCSourceType.SBAS, sanitized.RTCSettings.Source);
			Assert.True(sanitized.SBASSettings.AllowTestMode);
		}

		[Fact]
		public void CustomSatelliteFrequencyTakesEitherDecimalSeparator()
		{
			Assert.True(DataValidator.IsCustomSatelliteFrequencyValid("1545,5"));
			Assert.Equal(1545500000, DataValidator.ConvertSatelliteFrequency("1545,5"));
		}

		[Fact]
		public void NMEAOutputIsSavedAppliedOnConnectAndReportsAppliedAndDenied()
		{
			var paths = NewPaths();
			var settings = new AppSettingsManager(paths);
			var port = new SerialReceiverPort(1, ReceiverPort.PortCapabilitiesType.NMEAOutput);
			var receiver = Receiver.Create(new ReceiverCapabilities
			{
				NMEAPortConfigCapable = true,
				ReceiverPorts = new ReadOnlyCollection<ReceiverPort>(new ReceiverPort[] { new USBReceiverPort(1, ReceiverPort.PortCapabilitiesType.NMEAOutput), port })
			});
			var engine = new AppGNSSEngine(receiver.Engine);
			var workflow = new ReceiverWorkflow(paths, engine, settings);
			var configurator = new NMEAConfigurator(settings);
			new NMEAStarter(settings, workflow, configurator);

			configurator.Current.Add(NMEAType.GGA);
			configurator.Current.Add(NMEAType.RMC);
			Assert.True(configurator.CurrentAndSavedDiffer);
			configurator.Save();
			Assert.False(configurator.CurrentAndSavedDiffer);
			Assert.Equal(new[] { NMEAType.GGA, NMEAType.RMC }, settings.UserPreferences.NMEAOutputMessages);

			// The saved output goes to the named port when a receiver connects.
			settings.UserPreferences.NMEAOutputPortName = NMEAConfigurator.GetPortName(port);
			settings.UserPreferences.OutputNMEAOnConnect = true;
			workflow.EstablishControl(new ConnectionInfo(ConnectionType.Serial, "COM1", new Uri("serial://COM1")));
			var output = (NMEAOutputSettings)receiver.NextRequest();
			Assert.Same(port, output.Port);
			Assert.Equal(new[] { NMEAType.GGA, NMEAType.RMC }, output.Items.Select(i => i.Type));

			configurator.Apply(engine, port);
			Assert.Equal(NMEAConfigurator.NMEAState.Applying, configurator.ApplyState);
			receiver.Raise("OperationOccurred", new ReceiverOperationOccurred(new ReceiverOperation(ReceiverOperationType.NMEAOutputApplied), true));
			Assert.Equal(NMEAConfigurator.NMEAState.Applied, configurator.ApplyState);
			configurator.Apply(engine, port);
			receiver.Raise("OperationRequestDenied", new ReceiverOperationDenied());
			Assert.Equal(NMEAConfigurator.NMEAState.Denied, configurator.ApplyState);
			Assert.Equal(2, receiver.Requests.Count);

			// The screen lists every output type in this order.
			var sorted = Enum.GetValues<NMEAType>().OrderBy(t => t, new CanonicalNMEATypeComparer()).ToList();
			Assert.Equal(NMEAType.RMC, sorted.First());
			Assert.Equal(NMEAType.None, sorted.Last());
			settings.Dispose();
		}
	}
}
