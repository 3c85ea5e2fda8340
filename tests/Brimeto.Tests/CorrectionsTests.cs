using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.PacificBay.Connections.Network;
using Brimeto.PacificBay.GNSS.Core.Data;
using Brimeto.PacificBay.GNSS.Core.Data.Epoch;
using Brimeto.PacificBay.GNSS.Corrections;
using Xunit;

namespace Brimeto.Tests
{
	public class CorrectionsTests
	{
		private const string Near = "STR;NEAR;Sydney;RTCM 3.2;1004(1);2;GPS+GLO;NET;AUS;-33.75;151.25;1;0;Gen;none;B;0;9600;misc";
		private const string Far = "STR;FAR;Perth;RTCM 3.2;1004(1);1;GPS;NET;AUS;-32.00;115.75;0;1;Gen;none;N;1;4800;";

		/// <summary>
		/// A caster on 127.0.0.1 that serves one client with the given session.
		/// </summary>
		private sealed class Caster : IDisposable
		{
			private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);

			public Caster()
			{
				_listener.Start();
			}

			public Uri Uri
			{
				get { return new Uri("tcp://127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port); }
			}

			public Task<string> Serve(Func<NetworkStream, string> session)
			{
				// A thread of its own, so a busy thread pool cannot hold the caster back.
				return Task.Factory.StartNew(() =>
				{
					using (TcpClient client = _listener.AcceptTcpClient())
					{
						client.ReceiveTimeout = 5000;
						return session(client.GetStream());
					}
				}, TaskCreationOptions.LongRunning);
			}

			public void Dispose()
			{
				_listener.Stop();
			}
		}

		/// <summary>
		/// Reads up to and including the end marker.
		/// </summary>
		private static string ReadUntil(Stream stream, string end)
		{
			var text = new StringBuilder();
			while (!text.ToString().EndsWith(end, StringComparison.Ordinal))
			{
				int b = stream.ReadByte();
				if (b < 0)
					break;
				text.Append((char)b);
			}
			return text.ToString();
		}

		private static void Write(Stream stream, string text)
		{
			byte[] data = Encoding.ASCII.GetBytes(text);
			stream.Write(data, 0, data.Length);
		}

		[Fact]
		public void SourceTableEntryParsesAndFormatsSTRLines()
		{
			NTRIPSourceTableEntry entry = NTRIPSourceTableEntry.FromString(Near, -33.75 * Math.PI / 180, 151.25 * Math.PI / 180);

			Assert.Equal("NEAR", entry.MountPoint);
			Assert.Equal(NTRIPSourceTableEntry.CarrierPhaseType.DualFrequency, entry.CarrierPhase);
			Assert.Equal(-33.75, entry.Latitude);
			Assert.True(entry.RequiresPosition);
			Assert.Equal(NTRIPSourceTableEntry.AuthenticationType.Basic, entry.Authentication);
			Assert.Equal(9600, entry.BitRate);
			Assert.Equal(0, entry.DistanceKM, 3);
			Assert.Equal(Near.Substring(4) + ";", entry.ToString());
			Assert.True(double.IsNaN(NTRIPSourceTableEntry.FromString(Far).DistanceKM));
		}

		[Fact]
		public void SourceTableRequestReturnsTheCastersStreamsNearestFirst()
		{
			using (var caster = new Caster())
			using (var request = new NTRIPSourceTableRequest())
			{
				Task<string> served = caster.Serve(stream =>
				{
					string header = ReadUntil(stream, "\r\n\r\n");
					Write(stream, "SOURCETABLE 200 OK\r\nContent-Type: text/plain\r\n\r\nCAS;caster;2101\r\n" + Far + "\r\n" + Near + "\r\nENDSOURCETABLE\r\n");
					// The caster closes as soon as the table is out.
					return header;
				});
				var tables = new BlockingCollection<NTRIPSourceTable>();
				var responses = new BlockingCollection<NTRIPRequestResponse>();
				request.SourceTableReceived += table => tables.Add(table);
				request.RequestCompleted += (response, message) => responses.Add(response);

				Assert.True(request.Start(new NetworkConnectionFactory().CreateSpecific(caster.Uri, false), -33.8 * Math.PI / 180, 151.2 * Math.PI / 180));

				Assert.True(tables.TryTake(out var received, 5000));
				Assert.Equal(new[] { "NEAR", "FAR" }, received.Entries.Select(e => e.MountPoint));
				Assert.True(responses.TryTake(out var completed, 1000));
				Assert.Equal(NTRIPRequestResponse.Success, completed);
				Assert.StartsWith("GET / HTTP/1.0\r\n", served.Result);
			}
		}

		[Theory]
		[InlineData("ICY 200 OK", NTRIPRequestResponse.Success)]
		[InlineData("HTTP/1.1 401 Unauthorized", NTRIPRequestResponse.HTTPResponse)]
		public void SourceConnectionRequestSendsBasicAuthenticationAndReadsTheReply(string reply, NTRIPRequestResponse expected)
		{
			using (var caster = new Caster())
			using (var request = new NTRIPSourceConnectionRequest())
			{
				Task<string> served = caster.Serve(stream =>
				{
					string header = ReadUntil(stream, "\r\n\r\n");
					Write(stream, reply + "\r\n\r\n");
					ReadUntil(stream, "never");
					return header;
				});
				var responses = new BlockingCollection<NTRIPRequestResponse>();
				var statuses = new ConcurrentQueue<HttpStatusCode>();
				INetworkConnection handedOver = null;
				request.SourceConnectionReceived += connection => handedOver = connection;
				request.HTTPStatusReceived += status => statuses.Enqueue(status);
				request.RequestCompleted += (response, message) => responses.Add(response);
				INetworkConnection link = new NetworkConnectionFactory().CreateSpecific(caster.Uri, false);

				Assert.True(request.Start(link, "MOUNT", "user", "pass"));

				Assert.True(responses.TryTake(out var completed, 5000));
				Assert.Equal(expected, completed);
				Assert.Equal(expected == NTRIPRequestResponse.Success ? link : null, handedOver);
				Assert.Equal(expected == NTRIPRequestResponse.Success ? new HttpStatusCode[0] : new[] { HttpStatusCode.Unauthorized }, statuses.ToArray());
				link.Close();
				link.Disconnect();
				Assert.True(served.Wait(5000));
				Assert.StartsWith("GET /MOUNT HTTP/1.1\r\n", served.Result);
				Assert.Contains("Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("user:pass")) + "\r\n", served.Result);
			}
		}

		[Fact]
		public void SourceConnectionRequestWaitsForTheRestOfASplitReplyLine()
		{
			using (var caster = new Caster())
			using (var request = new NTRIPSourceConnectionRequest())
			{
				Task<string> served = caster.Serve(stream =>
				{
					string header = ReadUntil(stream, "\r\n\r\n");
					// The reply line reaches the client in two pieces.
					Write(stream, "ICY 2");
					Thread.Sleep(300);
					Write(stream, "00 OK\r\n");
					ReadUntil(stream, "never");
					return header;
				});
				var responses = new BlockingCollection<NTRIPRequestResponse>();
				request.RequestCompleted += (response, message) => responses.Add(response);
				INetworkConnection link = new NetworkConnectionFactory().CreateSpecific(caster.Uri, false);

				Assert.True(request.Start(link, "MOUNT", null, null));

				Assert.True(responses.TryTake(out var completed, 5000));
				Assert.Equal(NTRIPRequestResponse.Success, completed);
				link.Close();
				link.Disconnect();
				Assert.True(served.Wait(5000));
			}
		}

		private static PositionSolution Position()
		{
			return new PositionSolution
			{
				SolutionMode = PositionSolutionModeType.LatLonAlt,
				WeekTime = GPSDateTime.FromUTC(DateTime.UtcNow),
				Position = new Position3D(-33.8 * Math.PI / 180, 151.2 * Math.PI / 180, 40, true),
				DOPInfo = new DOPInfo { HDOP = 25 },
				Satellites = new[] { new SVID(1, GNSSType.GPS) },
				Augmentation = new Augmentation(Augmentation.SolutionType.Uncorrected, Augmentation.EngineType.None, Augmentation.SourceType.None,
					Augmentation.OccupationType.None, Augmentation.FrequencyType.L1, Augmentation.NetworkType.None, Augmentation.RTXType.None),
			};
		}

		/// <summary>
		/// Feeds positions, as a receiver would, until the caster session ends.
		/// </summary>
		private static void FeedPositions(InternetCorrectionEngine engine, Task session)
		{
			for (int i = 0; i < 50 && !session.IsCompleted; ++i)
			{
				engine.OnPositionSolutionReceived(Position());
				Thread.Sleep(100);
			}
		}

		[Fact]
		public void CorrectionEngineSendsPositionsToTheCasterAndPassesItsCorrectionsOn()
		{
			using (var caster = new Caster())
			using (var engine = new InternetCorrectionEngine(new NetworkConnectionFactory()))
			{
				var corrections = new BlockingCollection<byte[]>();
				var statuses = new ConcurrentQueue<InternetCorrectionEngine.Status>();
				engine.DataBufferReceived += data => corrections.Add(data);
				engine.StatusReceived += status => statuses.Enqueue(status);
				Task<string> served = caster.Serve(stream =>
				{
					string header = ReadUntil(stream, "\r\n\r\n");
					Write(stream, "ICY 200 OK\r\n");
					string gga = ReadUntil(stream, "\r\n");
					stream.Write(new byte[] { 0xD3, 0x00, 0x02, (byte)'a', (byte)'b' }, 0, 5);
					// The caster stays until the engine drops the link.
					string rest = ReadUntil(stream, "never");
					return header + gga + "|" + rest.Length;
				});

				engine.ConfigureNTRIP(caster.Uri, SourceBaseType.SingleBase, new NTRIPSourceTableEntry("MOUNT"), "user", "pass");
				Task feeding = Task.Factory.StartNew(() => FeedPositions(engine, served), TaskCreationOptions.LongRunning);
				// The buffer that held the caster's reply line is handed on as it is.
				var received = new List<byte>();
				while (received.Count < 5 || received[received.Count - 5] != 0xD3)
				{
					Assert.True(corrections.TryTake(out var data, 10000));
					received.AddRange(data);
				}
				Assert.Equal(new byte[] { 0xD3, 0x00, 0x02, (byte)'a', (byte)'b' }, received.Skip(received.Count - 5));
				Assert.Contains(statuses, s => s.Server == InternetServerType.NTRIP && s.IsConnected && s.ConnectionError == InternetConnectionError.None);

				engine.ConfigureNone();

				Assert.True(served.Wait(5000));
				feeding.Wait(6000);
				Assert.StartsWith("GET /MOUNT HTTP/1.1\r\n", served.Result);
				// The GGA goes out with HDOP capped at 10.
				Assert.Matches(@"\r\n\r\n\$GPGGA,[^*]*,S,[^*]*,E,1,1,10\.0,40\.000,M,0,M,,\*[0-9A-F]{2}\r\n", served.Result);
			}
		}

		[Fact]
		public void CorrectionEngineReportsNotAuthorisedWhenTheCasterRefusesTheLogin()
		{
			using (var caster = new Caster())
			using (var engine = new InternetCorrectionEngine(new NetworkConnectionFactory()))
			{
				var statuses = new BlockingCollection<InternetCorrectionEngine.Status>();
				engine.StatusReceived += status => statuses.Add(status);
				Task<string> served = caster.Serve(stream =>
				{
					string header = ReadUntil(stream, "\r\n\r\n");
					Write(stream, "HTTP/1.1 401 Unauthorized\r\n\r\n");
					return header;
				});

				engine.ConfigureNTRIP(caster.Uri, SourceBaseType.Auto, new NTRIPSourceTableEntry("MOUNT"), "user", "wrong");
				FeedPositions(engine, served);

				InternetCorrectionEngine.Status status;
				do
					Assert.True(statuses.TryTake(out status, 5000));
				while (status.ConnectionError != InternetConnectionError.NotAuthorised);
				Assert.Equal(InternetServerType.NTRIP, status.Server);
			}
		}
	}
}
