using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.Empower.Common;
using Brimeto.Empower.Manager;
using Brimeto.PacificBay.Connections.Bluetooth;
using Brimeto.PacificBay.Connections.Bluetooth.DeviceCatalog;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Connections.GNSS.Empower;
using Brimeto.PacificBay.Connections.Network;
using Brimeto.PacificBay.Connections.Network.HTTP;
using Brimeto.PacificBay.Connections.Replay;
using Brimeto.PacificBay.Connections.Serial;
using Brimeto.PacificBay.GNSS.System.GNSS;
using Xunit;

namespace Brimeto.Tests
{
	public class ConnectionsTests
	{
		private const int Timeout = 5000;

		/// <summary>
		/// Collects the buffers a connection publishes and its end.
		/// </summary>
		private sealed class Received
		{
			private readonly MemoryStream _data = new MemoryStream();
			public readonly ManualResetEventSlim Ended = new ManualResetEventSlim();
			public bool Unexpected;

			public Received(IConnection connection)
			{
				connection.DataBufferReceived += buffer => { lock (_data) _data.Write(buffer, 0, buffer.Length); };
				connection.EndOfConnection += unexpected => { Unexpected = unexpected; Ended.Set(); };
			}

			public string Text
			{
				get { lock (_data) return Encoding.ASCII.GetString(_data.ToArray()); }
			}

			public bool WaitFor(string text) => SpinWait.SpinUntil(() => Text == text, Timeout);
		}

		private static int PortOf(TcpListener listener) => ((IPEndPoint)listener.LocalEndpoint).Port;

		[Fact]
		public void UriParametersAndConnectionInfoText()
		{
			var parameters = UriParameters.Parse(new Uri("serial:///portid:COM6;fast;Baud:9600"));
			Assert.Equal("serial", parameters["scheme"]);
			Assert.Equal("COM6", parameters["portid"]);
			Assert.Equal("fast", parameters["#1"]);
			Assert.Equal("9600", parameters["baud"]);

			var info = new ConnectionInfo(ConnectionType.Network, "Caster", new Uri("tcp://localhost:2101/a;b"));
			Assert.StartsWith("Network;Caster;", info.ToString());
			Assert.Equal(info, new ConnectionInfo(info.ToString()));
		}

		[Fact]
		public void TcpConnectionExchangesBytesAndEndsWhenPeerCloses()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			try
			{
				var connection = new NetworkConnectionFactory().Create(new Uri($"tcp://127.0.0.1:{PortOf(listener)}"));
				var received = new Received(connection);
				Assert.True(connection.Open());
				using (var peer = listener.AcceptTcpClient())
				{
					var stream = peer.GetStream();
					stream.ReadTimeout = Timeout;
					stream.Write(Encoding.ASCII.GetBytes("$GPGGA"));
					Assert.True(received.WaitFor("$GPGGA"));

					Assert.True(connection.SendData(Encoding.ASCII.GetBytes("ping")));
					var buffer = new byte[4];
					stream.ReadExactly(buffer);
					Assert.Equal("ping", Encoding.ASCII.GetString(buffer));
				}
				Assert.True(received.Ended.Wait(Timeout));
				connection.Close();
			}
			finally
			{
				listener.Stop();
			}
		}

		[Fact]
		public void UdpConnectionSendsAndReceivesDatagrams()
		{
			using (var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
			{
				peer.Client.ReceiveTimeout = Timeout;
				var port = ((IPEndPoint)peer.Client.LocalEndPoint).Port;
				var connection = new NetworkConnectionFactory().Create(new Uri($"udp://127.0.0.1:{port}"));
				var received = new Received(connection);
				Assert.True(connection.Open());

				Assert.True(connection.SendData(Encoding.ASCII.GetBytes("ping")));
				var from = new IPEndPoint(IPAddress.Any, 0);
				Assert.Equal("ping", Encoding.ASCII.GetString(peer.Receive(ref from)));
				peer.Send(Encoding.ASCII.GetBytes("pong"), 4, from);
				Assert.True(received.WaitFor("pong"));
				Assert.False(received.Ended.IsSet);
				connection.Close();
			}
		}

		/// <summary>
		/// Serves one client of the listener: reads the request up to its blank line, writes the
		/// reply and returns the request.
		/// </summary>
		private static Task<string> ServeOnce(TcpListener listener, string reply)
		{
			return Task.Run(() =>
			{
				using (var client = listener.AcceptTcpClient())
				{
					var stream = client.GetStream();
					var request = "";
					var buffer = new byte[1024];
					int count;
					while (!request.Contains("\r\n\r\n") && (count = stream.Read(buffer, 0, buffer.Length)) > 0)
						request += Encoding.ASCII.GetString(buffer, 0, count);
					stream.Write(Encoding.ASCII.GetBytes(reply));
					return request;
				}
			});
		}

		[Fact]
		public void HttpConnectionGetsTheWholeBodyAndEnds()
		{
			var body = new string('x', 5000) + "end";
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var server = ServeOnce(listener, $"HTTP/1.1 200 OK\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n{body}");
			try
			{
				var connection = new HTTPConnection(new Uri($"http://127.0.0.1:{PortOf(listener)}/table"));
				var status = (HttpStatusCode)0;
				connection.ResponseReceived += code => status = code;
				var received = new Received(connection);
				Assert.True(connection.Open());

				Assert.True(received.Ended.Wait(Timeout));
				Assert.False(received.Unexpected);
				Assert.Equal(body, received.Text);
				Assert.Equal(HttpStatusCode.OK, status);
				Assert.StartsWith("GET /table HTTP/1.1", server.Result);
				Assert.True(SpinWait.SpinUntil(() => !connection.IsOpen, Timeout));
			}
			finally
			{
				listener.Stop();
			}
		}

		[Fact]
		public void HttpConnectionReportsAnErrorStatus()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var server = ServeOnce(listener, "HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
			try
			{
				var connection = new HTTPConnection(new Uri($"http://127.0.0.1:{PortOf(listener)}/missing"));
				var status = (HttpStatusCode)0;
				connection.ResponseReceived += code => status = code;
				var received = new Received(connection);
				Assert.True(connection.Open());

				Assert.True(received.Ended.Wait(Timeout));
				Assert.True(received.Unexpected);
				Assert.Equal(HttpStatusCode.NotFound, status);
				Assert.Equal(HttpStatusCode.NotFound, connection.LastStatusCode);
				server.Wait(Timeout);
			}
			finally
			{
				listener.Stop();
			}
		}

		[Theory]
		[InlineData("", true)]
		[InlineData(";rate:fast", false)]
		public void ReplayPlaysARecordedFileAtItsPaceOrFast(string rate, bool paced)
		{
			var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bin");
			using (var writer = new GNSSReplayFileWriter(path))
			{
				writer.Write(Encoding.ASCII.GetBytes("first"));
				Thread.Sleep(600);
				writer.Write(Encoding.ASCII.GetBytes("second"));
			}
			try
			{
				var connection = new GNSSReplayConnectionFactory().Create(new Uri("replay:///name:" + path + rate));
				var clock = Stopwatch.StartNew();
				var times = new ConcurrentQueue<long>();
				connection.DataBufferReceived += buffer => times.Enqueue(clock.ElapsedMilliseconds);
				var received = new Received(connection);
				Assert.True(connection.Open());

				Assert.True(received.Ended.Wait(Timeout));
				Assert.False(received.Unexpected);
				Assert.Equal("firstsecond", received.Text);
				var at = times.ToArray();
				var gap = at[1] - at[0];
				Assert.True(paced ? gap >= 450 : gap < 300, $"{gap} ms between the records");
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void ReplayPlaysAFileThatIsOpenElsewhere()
		{
			var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bin");
			using (var writer = new GNSSReplayFileWriter(path))
				writer.Write(Encoding.ASCII.GetBytes("first"));
			try
			{
				using (File.OpenRead(path))
				{
					var connection = new GNSSReplayConnectionFactory().Create(new Uri("replay:///name:" + path + ";rate:fast"));
					var received = new Received(connection);
					Assert.True(connection.Open());

					Assert.True(received.Ended.Wait(Timeout));
					Assert.Equal("first", received.Text);
				}
			}
			finally
			{
				File.Delete(path);
			}
		}

		/// <summary>
		/// Opening needs a real serial port: System.IO.Ports raises DTR/RTS on open, which a
		/// pseudo-terminal refuses, so the port is built but not opened here.
		/// </summary>
		[Theory]
		[InlineData("serial:///portid:COM6")]
		[InlineData("ser:///COM6")]
		public void SerialFactoryBuildsTheConnectionForThePort(string uri)
		{
			var factory = new SerialConnectionFactory();
			Assert.Equal(new Uri("serial:///portid:COM6"), factory.ToIdentifier(new Uri(uri)));
			var connection = Assert.IsType<SerialPortStreamConnection>(factory.Create(new Uri(uri)));
			Assert.Equal(38400, connection.SerialPortStream.BaudRate);
			Assert.False(connection.IsOpen);
		}

		[Theory]
		[InlineData("bth:///macid:00-11-22-aa-bb-cc", "bluetooth:///macid:00:11:22:AA:BB:CC")]
		[InlineData("bluetooth://001122aabbcc", "bluetooth:///macid:001122AABBCC")]
		public void BluetoothIdentifierIsNormalised(string uri, string identifier)
		{
			Assert.Equal(new Uri(identifier), new BluetoothConnectionFactory(null).ToIdentifier(new Uri(uri)));
		}

		/// <summary>
		/// This machine has no Bluetooth adapter, so the catalog reports it missing.
		/// </summary>
		[Fact]
		public void BluetoothFactoryResolvesThroughTheDeviceCatalog()
		{
			using (var catalog = new BluetoothManagement(null))
			{
				var factory = new BluetoothConnectionFactory(catalog);
				Assert.Throws<UriFormatException>(() => factory.ToIdentifier(new Uri("bluetooth:///macid:0011")));
				Assert.Throws<AdapterNotAvailableException>(() => factory.Create(new Uri("bluetooth:///macid:00-11-22-aa-bb-cc")));
				Assert.Throws<AdapterNotAvailableException>(() => catalog.KnownDevices);
			}
		}

		[Fact]
		public void ModuleBayReceiverIsListedAndOpenedFromItsProperties()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var manager = ModuleManager.Instance;
			try
			{
				manager.SetModuleBays(2);
				manager.SetModule(1, new ModuleUsbDetails { VendorID = 0x09A6, SerialNumber = "5012K", Model = "GNSS Module" },
					new Dictionary<string, string>
					{
						["Class"] = "GNSS", ["Product"] = "GM1", ["Resources"] = "1",
						["Resource.1.Type"] = "1", ["Resource.1.State"] = "1", ["Resource.1.Name"] = "Internal",
						["Resource.1.Uri"] = $"127.0.0.1:{PortOf(listener)}"
					});
				using (var monitor = new ModuleBayGNSSReceiverMonitor())
				{
					monitor.Start();
					var info = Assert.Single(monitor.GNSSReceivers);
					Assert.Equal(ConnectionType.Module, info.ConnectionType);
					Assert.Equal("GNSS Module (BAY2)", info.Name);

					var factory = new ModuleManagerConnectionFactory();
					Assert.Equal("GNSS Module (Bay#2, 5012K)", factory.FriendlyName(UriParameters.Parse(info.ConnectionUri)));
					// Open would first wait the module's 12 s power-up; Connect reaches the receiver.
					var connection = Assert.IsAssignableFrom<INetworkConnection>(factory.Create(info.ConnectionUri));
					Assert.True(connection.Connect());
					using (listener.AcceptTcpClient())
						Assert.True(connection.IsConnected);
					connection.Close();
				}
			}
			finally
			{
				manager.SetModuleBays(0);
				listener.Stop();
			}
		}

		[Fact]
		public void ModuleBayListFollowsAModulePutIntoALowerBayAndTheManagerGoingAway()
		{
			var manager = ModuleManager.Instance;
			try
			{
				manager.SetModuleBays(2);
				using (var monitor = new ModuleBayGNSSReceiverMonitor())
				{
					monitor.Start();
					foreach (uint bay in new uint[] { 1, 0 })
						manager.SetModule(bay, new ModuleUsbDetails { VendorID = 0x09A6, SerialNumber = "5012K" + bay, Model = "GNSS Module" },
							new Dictionary<string, string>
							{
								["Class"] = "GNSS", ["Product"] = "GM1", ["Resources"] = "1",
								["Resource.1.Type"] = "1", ["Resource.1.State"] = "1", ["Resource.1.Name"] = "Internal",
								["Resource.1.Uri"] = "127.0.0.1:5018"
							});
					Assert.Equal(new[] { "GNSS Module (BAY1)", "GNSS Module (BAY2)" }, monitor.GNSSReceivers.Select(info => info.Name).OrderBy(name => name));

					manager.SetModuleBays(0);
					Assert.Empty(monitor.GNSSReceivers);
				}
			}
			finally
			{
				manager.SetModuleBays(0);
			}
		}
	}
}
