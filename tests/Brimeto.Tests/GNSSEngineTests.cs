using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Brimeto.GNSSDirect.Server;
using Brimeto.PacificBay.Authorization.Core;
using Brimeto.PacificBay.Authorization.v2;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Connections.Network;
using Brimeto.PacificBay.Connections.Replay;
using Brimeto.PacificBay.GNSS.Core.Data.Epoch;
using Brimeto.PacificBay.GNSS.Engine;
using Brimeto.PacificBay.GNSS.System.GNSS.Data;
using Brimeto.PacificBay.GNSS.System.GNSS.SendData;
using Brimeto.PacificBay.GNSS.System.Protocols;
using Brimeto.PacificBay.GNSS.System.Protocols.UBX;
using TinyIoC;
using Xunit;

namespace Brimeto.Tests
{
	/// <summary>
	/// The engine, its detector and receivers refuse to run unauthorized: each test authorizes
	/// the manager in its setup and puts it back afterwards.
	/// </summary>
	[Collection("AuthorizationManager")]
	public class GNSSEngineTests : IDisposable
	{
		private readonly Action _restore = Ubx.Authorize();
		private readonly BlockingCollection<IReceiverInfo> _connected = new BlockingCollection<IReceiverInfo>();
		private readonly BlockingCollection<IPositionSolution> _positions = new BlockingCollection<IPositionSolution>();
		private readonly BlockingCollection<DisconnectedReason> _disconnected = new BlockingCollection<DisconnectedReason>();

		public void Dispose()
		{
			_restore();
		}

		/// <summary>
		/// The connection and engine for a URI, as the service gets them: through the scheme
		/// mapper and the factories it resolves from the container.
		/// </summary>
		private IGNSSEngine Connect(string uri, out IConnection connection, string logging = null, string dataFolder = null)
		{
			var container = new TinyIoCContainer();
			container.Register(new GNSSProtocolCollection { new UBXProtocol() });
			var mapper = new SchemeFactoryMapper(container);
			mapper.AddScheme(NetworkConnectionFactory.Scheme, typeof(NetworkConnectionFactory), typeof(DefaultGNSSEngineFactory));
			mapper.AddScheme(GNSSReplayConnectionFactory.Scheme, typeof(GNSSReplayConnectionFactory), typeof(DefaultGNSSEngineFactory));
			mapper.Get(new Uri(uri), out connection, out IGNSSEngine engine);
			if (logging != null)
			{
				// As the service's engine manager does: its data folder joins the URI's parameters.
				var parameters = UriParameters.Parse(new Uri(uri + "/" + logging));
				parameters.Add(GNSSEngineParameters.GNSSDataFolderParameter, dataFolder);
				container.Resolve<DefaultGNSSEngineFactory>().UpdateParameters(engine, parameters);
			}

			engine.Connected += (info, capabilities) => _connected.Add(info);
			engine.PositionSolutionReceived += position =>
			{
				if (position.Position != null)
					_positions.Add(position);
			};
			engine.Disconnected += _disconnected.Add;
			((IGNSSEngineConnection)engine).Connect(connection);

			Assert.True(_connected.TryTake(out var receiver, 10000));
			Assert.Equal("NEO-6P", receiver.DeviceID);
			Assert.Equal("UBX", receiver.Protocol);
			Assert.True(_positions.TryTake(out var position, 5000));
			Assert.Equal(37.422, position.Position.Latitude * 180 / Math.PI, 6);
			return engine;
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void EngineConnectsByUriConfiguresTheReceiverAndResetsOrPowersItDown(bool reset)
		{
			using (var receiver = new FakeUbxReceiver())
			{
				IGNSSEngine engine = Connect("tcp://127.0.0.1:" + receiver.Port, out IConnection connection);
				// Boot phase 1 turns each NAV message and RXM-RAW on, then polls MON-VER a last time.
				List<byte[]> sent = receiver.History.ToList();
				int lastPoll = sent.FindLastIndex(f => f.SequenceEqual(new byte[] { 0x0A, 4 }));
				Assert.Equal(new[] { 0x0102, 0x0103, 0x0104, 0x0106, 0x0112, 0x0120, 0x0122, 0x0130, 0x0131, 0x0132, 0x0210 },
					sent.Skip(lastPoll - 11).Take(11).Select(f => f[0] == 6 && f[1] == 1 && f.Length == 5 && f[4] == 1 ? f[2] << 8 | f[3] : -1));

				engine.ReceiverSettings = new ReceiverSettings { ElevationMask = 15 };
				byte[] nav5 = receiver.WaitFor(f => f[0] == 6 && f[1] == 0x24 && f[2 + 12] == 15);
				Assert.Equal(36, nav5.Length - 2);

				engine.ApplyNMEAOutputSettings(new NMEAOutputSettings(new SerialReceiverPort(1, ReceiverPort.PortCapabilitiesType.NMEAOutput), NMEAOutputVersion.V410,
					new List<NMEAOutputSettingsItem> { new NMEAOutputSettingsItem(NMEAOutputSettingsItem.NMEAOutputType.GGA, 5) }));
				// GGA (F0 00) every 5 epochs on UART2, nothing on DDC, UART1, USB, SPI.
				Assert.NotNull(receiver.WaitFor(f => f.SequenceEqual(new byte[] { 6, 1, 0xF0, 0x00, 0, 0, 5, 0, 0, 0 })));

				if (reset)
					engine.Reset();
				else
					engine.PowerDown();

				Assert.True(_disconnected.TryTake(out var reason, 5000));
				Assert.Equal(reset ? DisconnectedReason.ReceiverReset : DisconnectedReason.ReceiverPowerDown, reason);
				// The receiver may read the CFG-RST only after the engine has reported the disconnect.
				byte[] resetFrame = { 6, 4, 0xFF, 0xFF, 2, 0 };
				if (reset)
					Assert.NotNull(receiver.WaitFor(f => f.SequenceEqual(resetFrame)));
				else
					Assert.DoesNotContain(receiver.History, f => f.SequenceEqual(resetFrame));
				engine.Dispose();
				connection.Close();
			}
		}

		[Fact]
		public void EngineRecordsTheReceiverAndReplaysTheRecording()
		{
			string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			var stopped = new BlockingCollection<string>();
			try
			{
				using (var receiver = new FakeUbxReceiver())
				{
					IGNSSEngine engine = Connect("tcp://127.0.0.1:" + receiver.Port, out IConnection connection, "logging:replay", folder);
					((IGNSSEngineReplayLogging)engine).LoggingStopped += (recorded, renamed) => stopped.Add(renamed);
					Assert.True(_positions.TryTake(out _, 5000));
					((IGNSSEngineConnection)engine).Disconnect();

					Assert.True(stopped.TryTake(out string recording, 5000));
					Assert.True(_disconnected.TryTake(out var reason, 5000));
					Assert.Equal(DisconnectedReason.Normal, reason);
					engine.Dispose();
					connection.Close();
					// Named after the receiver once it has identified itself.
					Assert.StartsWith(Path.Combine(folder, "NEO-6P."), recording);

					using (IGNSSEngine replay = Connect("replay:///name:" + recording, out IConnection replayConnection))
						replayConnection.Close();
				}
			}
			finally
			{
				if (Directory.Exists(folder))
					Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void EngineReportsAFailedConnectWhenTheReceiverStaysSilent()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var engine = new GNSSEngine(new GNSSProtocolCollection { new UBXProtocol() });
			var failed = new BlockingCollection<ConnectFailedReason>();
			engine.ConnectFailed += failed.Add;
			IConnection connection = new NetworkConnectionFactory().Create(new Uri("tcp://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port));

			engine.Connect(connection);

			// Three polling attempts of a second each go unanswered.
			Assert.True(failed.TryTake(out var reason, 10000));
			Assert.Equal(ConnectFailedReason.FailedToConnect, reason);
			Assert.False(engine.IsConnected);
			engine.Dispose();
			connection.Close();
			listener.Stop();
		}

		[Fact]
		public void EngineCannotBeCreatedWhileUnauthorized()
		{
			_restore();
			Assert.False(AuthorizationManager.IsAuthorized);

			Assert.Throws<AuthorizationException>(() => new GNSSEngine(new GNSSProtocolCollection { new UBXProtocol() }));
		}
	}
}
