using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Brimeto.GNSSDirect.Internal;
using Brimeto.GNSSDirect.Server;
using Brimeto.PacificBay.Authorization.Core;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Connections.Network;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.GNSS.Core.Data.Epoch;
using Brimeto.PacificBay.GNSS.Engine;
using Brimeto.PacificBay.GNSS.System.GNSS.Data;
using Brimeto.PacificBay.GNSS.System.GNSS.SendData;
using Brimeto.PacificBay.GNSS.System.Protocols;
using Brimeto.PacificBay.GNSS.System.Protocols.UBX;
using TinyIoC;
using Xunit;
using Client = Brimeto.GNSSDirect;
using ClientFramer = Brimeto.GNSSDirect.Internal.PacketFramer;

namespace Brimeto.Tests
{
	/// <summary>
	/// The GNSS Direct service: its listener and sessions through the client library, and, behind
	/// the session's licence check (which no key passes here), the shared receiver engine with the
	/// UBX test receiver. The engine refuses to run unauthorized, so each test authorizes the
	/// manager in its setup and puts it back afterwards.
	/// </summary>
	[Collection("AuthorizationManager")]
	public class ServiceTests : IDisposable
	{
		private readonly Action _restore = Ubx.Authorize();

		public void Dispose()
		{
			_restore();
		}

		/// <summary>
		/// The engine manager as the service's start makes it: tcp URIs map to the network
		/// connection and the licensed engine factory with UBX, sharing the receiver.
		/// </summary>
		private static GNSSEngineManager Manager()
		{
			var container = new TinyIoCContainer();
			container.Register(new GNSSProtocolCollection { new UBXProtocol() });
			var mapper = new SchemeFactoryMapper<IConnectionFactory, ILicensedGNSSEngineFactory, bool>(container);
			mapper.AddScheme(NetworkConnectionFactory.Scheme, typeof(NetworkConnectionFactory), typeof(LicensedDefaultGNSSEngineFactory), true);
			return new GNSSEngineManager(mapper);
		}

		/// <summary>
		/// Starts the service host and returns the port of its IPv4 end point (the published URI's
		/// prefix is a hidden-string token, so only the end point after it is used).
		/// </summary>
		private static ShareableAPIHost Start(out int port)
		{
			var host = new ShareableAPIHost(Manager(), false);
			var published = new BlockingCollection<IEnumerable<KeyValuePair<AddressFamily, Uri>>>();
			host.ServiceUrisChanged += published.Add;
			host.Start();
			Assert.True(published.TryTake(out var uris, 5000));
			string text = uris.Single(u => u.Key == AddressFamily.InterNetwork).Value.OriginalString;
			port = int.Parse(text.Substring(text.LastIndexOf(':') + 1));
			return host;
		}

		private static ushort Unframe(byte[] packet, out byte[] data)
		{
			var framer = new ClientFramer();
			ushort id = 0;
			byte version = 0;
			data = null;
			foreach (byte b in packet)
			{
				if (framer.ReadPacket(b, ref id, ref version, ref data))
					return id;
			}
			throw new InvalidOperationException("No packet");
		}

		[Fact]
		public void ListenerAcceptsAClientAndAnswersAPing()
		{
			using (ShareableAPIHost host = Start(out int port))
			{
				var connected = new BlockingCollection<int>();
				host.ClientConnected += connected.Add;
				Ping(new IPEndPoint(IPAddress.Loopback, port));
				Assert.True(connected.TryTake(out _, 5000));
			}
		}

		/// <summary>
		/// A client pings the service at its end point and is answered with a v2 ping response.
		/// </summary>
		internal static void Ping(IPEndPoint service)
		{
			using var client = new TcpClient(service.AddressFamily);
			client.Connect(service);
			NetworkStream stream = client.GetStream();
			stream.ReadTimeout = 5000;
			stream.Write(PacketConverter.ToPacket(SystemPacketID.Ping));

			var framer = new ClientFramer();
			ushort id = 0;
			byte version = 0;
			byte[] data = null;
			while (!framer.ReadPacket((byte)stream.ReadByte(), ref id, ref version, ref data))
			{
			}
			Assert.Equal((ushort)SystemPacketID.PingResponse, id);
			Assert.Equal(2, version);
		}

		[Fact]
		public void ClientAuthorizationIsRefusedBecauseTheLicenceCheckStays()
		{
			using (Start(out int port))
				AssertRefused(new IPEndPoint(IPAddress.Loopback, port));
		}

		/// <summary>
		/// The client library's network engine connects to the service at its end point and its
		/// authorization is refused.
		/// </summary>
		internal static void AssertRefused(IPEndPoint service)
		{
			var engine = new NetworkGNSSEngine(new Client.AuthorizationInfo(Guid.NewGuid(), "Brimeto.Tests", "key"));
			var errors = new BlockingCollection<Client.ServiceError>();
			engine.ServiceErrorOccurred += errors.Add;

			Assert.True(Task.Run(() => engine.Connect(new Uri("tcp://" + service), new Uri("tcp://127.0.0.1:1"))).Wait(5000));

			Assert.True(errors.TryTake(out var error, 5000));
			Assert.Equal(Client.ServiceErrorType.NotAuthorized, error.ErrorType);
			Assert.False(engine.IsConnected);
			engine.Dispose();
		}

		[Fact]
		public void ProxyConnectsAReceiverByUriAndTheClientLibraryReadsWhatTheSessionSends()
		{
			using (var receiver = new FakeUbxReceiver())
			{
				GNSSEngineManager manager = Manager();
				var proxy = new ReceiverEngineProxy(new TestClient(1), manager);
				var connected = new BlockingCollection<ReceiverProfile>();
				var positions = new BlockingCollection<IPositionSolution>();
				var disconnected = new BlockingCollection<DisconnectedReason>();
				proxy.Connected += (info, capabilities) => connected.Add(new ReceiverProfile(info, capabilities));
				proxy.PositionSolutionReceived += position =>
				{
					if (position.Position != null)
						positions.Add(position);
				};
				proxy.Disconnected += disconnected.Add;

				proxy.ConnectTo(new Uri("tcp://127.0.0.1:" + receiver.Port));

				Assert.True(connected.TryTake(out ReceiverProfile profile, 10000));
				Assert.True(positions.TryTake(out IPositionSolution position, 5000));
				var converter = new GnssPacketConverter();
				Assert.Equal((ushort)GNSSPacketID.Connected, Unframe(converter.ToPacket(profile), out byte[] data));
				Assert.Equal("NEO-6P", PacketConverter.ToConnected(data).Details.Info.DeviceID);
				Assert.Equal((ushort)GNSSPacketID.PositionSolutionReceived, Unframe(converter.ToPacket(position), out data));
				Assert.Equal(37.422, PacketConverter.ToPositionSolution(data).Position.Latitude * 180 / Math.PI, 6);

				proxy.Disconnect();
				Assert.True(disconnected.TryTake(out DisconnectedReason reason, 5000));
				Assert.Equal(DisconnectedReason.Normal, reason);
				Assert.Equal(0, manager.RegisteredClients);
				proxy.Dispose();
			}
		}

		[Fact]
		public void AChangeAffectingAnotherClientNeedsPermissionAndUnansweredIsDenied()
		{
			using (var receiver = new FakeUbxReceiver())
			{
				GNSSEngineManager manager = Manager();
				var first = new ReceiverEngineProxy(new TestClient(1), manager);
				var second = new ReceiverEngineProxy(new TestClient(2), manager);
				var connected = new BlockingCollection<int>();
				var permission = new BlockingCollection<Guid>();
				var refreshed = new BlockingCollection<int>();
				first.Connected += (info, capabilities) => connected.Add(1);
				second.Connected += (info, capabilities) => connected.Add(2);
				// The session turns this into UserPermissionRequired for the requesting client.
				second.IdentifierChanged += permission.Add;
				// ... and this into ConfigurationChangeDenied.
				second.StatusRefreshed += () => refreshed.Add(2);

				first.ConnectTo(new Uri("tcp://127.0.0.1:" + receiver.Port));
				Assert.True(connected.TryTake(out _, 10000));
				second.ConnectTo(new Uri("tcp://127.0.0.1:" + receiver.Port));
				Assert.True(connected.TryTake(out _, 10000));

				second.ReceiverConfiguration = new ReceiverConfiguration { ReceiverSettings = new ReceiverSettings { ElevationMask = 15 } };

				Assert.True(permission.TryTake(out Guid request, 5000));
				// Nobody answers: the policy denies the request once its ten seconds are up.
				Assert.False(refreshed.TryTake(out _, 9000));
				Assert.True(refreshed.TryTake(out _, 5000));
				first.Dispose();
				second.Dispose();
			}
		}

		[Fact]
		public void TwoClientsRegisteredBeforeEitherConnectsShareTheOneConnection()
		{
			using (var receiver = new FakeUbxReceiver())
			{
				GNSSEngineManager manager = Manager();
				var uri = new Uri("tcp://127.0.0.1:" + receiver.Port);
				var first = new TestClient(1);
				var second = new TestClient(2);
				IShareableWrapper wrapper = manager.Register(first, uri);
				Assert.Same(wrapper, manager.Register(second, uri));
				var acquired = new BlockingCollection<int>();
				wrapper.ConnectionAcquired += (client, configuration, isConnected) => acquired.Add(client.ConnectionID);

				wrapper.Connect(first);
				wrapper.Connect(second);

				Assert.True(acquired.TryTake(out _, 10000));
				Assert.True(acquired.TryTake(out _, 10000));
				manager.Unregister(first, wrapper);
				manager.Unregister(second, wrapper);
			}
		}

		[Fact]
		public void ItrfEpochSettingsKeepThroughTheServiceAndBackToTheClient()
		{
			var itrf = new Client.RTCSettingsITRFEpoch { FrameFlag = Client.FrameFlagType.ITRFCurrentEpoch, Epoch = 2020 };
			var sent = new Client.ReceiverConfiguration();
			sent.RealtimeSettings.ITRFEpochSettings = itrf;
			Unframe(PacketConverter.ToPacket(sent), out byte[] request);

			var converter = new GnssPacketConverter();
			IReceiverConfiguration parsed = converter.ParseReceiverConfiguration(request);
			Assert.NotNull(parsed.RealtimeSettings.ITRFEpochSettings);
			Unframe(converter.ToPacket(new ReceiverConfigurationHolder(parsed)), out byte[] reply);

			Assert.Equal(itrf, PacketConverter.ToReceiverConfiguration(reply).RealtimeSettings.ITRFEpochSettings);
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void NmeaOutputAndOptionKeyRequestsReachTheReceiverThroughTheEngine(bool nmea)
		{
			using (var receiver = new FakeUbxReceiver())
			{
				var proxy = new ReceiverEngineProxy(new TestClient(1), Manager());
				var connected = new BlockingCollection<int>();
				var completed = new BlockingCollection<IReceiverOperation>();
				proxy.Connected += (info, capabilities) => connected.Add(1);
				// The session's client acknowledges the operation, which releases its hold.
				proxy.OperationStarted += (operation, originator) => proxy.ReleaseOperationHold();
				proxy.OperationCompleted += (operation, originator) => completed.Add(operation);
				proxy.ConnectTo(new Uri("tcp://127.0.0.1:" + receiver.Port));
				Assert.True(connected.TryTake(out _, 10000));

				if (nmea)
					proxy.ApplyNMEAOutputSettings(new NMEAOutputSettings(new SerialReceiverPort(1, ReceiverPort.PortCapabilitiesType.NMEAOutput), NMEAOutputVersion.V410,
						new List<NMEAOutputSettingsItem> { new NMEAOutputSettingsItem(NMEAOutputSettingsItem.NMEAOutputType.GGA, 5) }));
				else
					proxy.InstallOption("OPTIONKEY");

				Assert.True(completed.TryTake(out IReceiverOperation done, 5000));
				Assert.Equal(nmea ? ReceiverOperationType.NMEAOutputApplied : ReceiverOperationType.InstallOption, done.Operation);
				if (nmea)
					Assert.NotNull(receiver.WaitFor(f => f.SequenceEqual(new byte[] { 6, 1, 0xF0, 0x00, 0, 0, 5, 0, 0, 0 })));
				proxy.Dispose();
			}
		}

		/// <summary>
		/// A client as the session presents it to the engine: authorized, without the restricted
		/// API or multi-Hz positions.
		/// </summary>
		private sealed class TestClient : IGNSSEngineClient
		{
			public TestClient(int id)
			{
				ConnectionID = id;
			}

			public event ProtectedEventHandler<IRequestPlatformPermissionsListener, Uri> RequestPlatformPermissions { add { } remove { } }
			public event ProtectedEventHandler<Guid> UserPermissionRequired { add { } remove { } }

			public int ConnectionID { get; }
			public Uri ConnectionUri { get; set; }
			public IAuthorizationInfo AuthorizationInfo { get; } = new AuthorizationInfo(Guid.NewGuid(), "Brimeto.Tests", "key");
			public IReceiverConfiguration ReceiverConfiguration { get; set; } = new ReceiverConfiguration();
			public bool RestrictedAPIEnabled => false;
			public bool ReceiverEnabled => true;
			public bool DemoEnabled => false;
			public bool IsDemoEpoch => false;
			public bool IsDemoDuration => false;
			public int DemoDurationMinutes => 0;
			public bool HighAccuracyEnabled => true;
			public bool MultiHzPositionsEnabled => false;
			public bool InternalGNSSEnabled => false;
			public bool UsingInternalGNSS => false;
			public bool CatalystEnabled => false;
			public bool UsingCatalyst => false;

			public void CloseClient()
			{
			}

			public void Dispose()
			{
			}
		}
	}
}
