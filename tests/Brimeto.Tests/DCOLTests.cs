using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Connections.Network;
using Brimeto.PacificBay.GNSS.Core.Data;
using Brimeto.PacificBay.GNSS.Core.Data.Epoch;
using Brimeto.PacificBay.GNSS.Corrections;
using Brimeto.PacificBay.GNSS.System.Core;
using Brimeto.PacificBay.GNSS.System.DeviceDetection;
using Brimeto.PacificBay.GNSS.System.GNSS.Data;
using Brimeto.PacificBay.GNSS.System.GNSS.Device;
using Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Status;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData;
using Brimeto.PacificBay.GNSS.System.GNSS.SendData;
using Brimeto.PacificBay.GNSS.System.GNSS.SendData.Types;
using Brimeto.PacificBay.GNSS.System.Protocols.DCOL;
using Xunit;

namespace Brimeto.Tests
{
	/// <summary>
	/// DCOL frames as a receiver sends them: 02, status 0, type, length (two bytes for type 0xC1),
	/// payload, checksum (low byte of the sum from status to payload), 03. Values are big-endian.
	/// </summary>
	internal static class Dcol
	{
		public static byte[] Frame(int type, params byte[] payload)
		{
			var body = new List<byte> { 0, (byte)type };
			if (type == 0xC1)
				body.Add((byte)(payload.Length >> 8));
			body.Add((byte)payload.Length);
			body.AddRange(payload);
			return new byte[] { 2 }.Concat(body).Concat(new[] { (byte)body.Sum(b => b), (byte)3 }).ToArray();
		}

		public static byte[] Values(params object[] values)
		{
			return values.SelectMany(v => v is byte b ? new[] { b } : v is string s ? Encoding.ASCII.GetBytes(s) : BigEndian(v)).ToArray();
		}

		/// <summary>
		/// A record inside a type 0x40 page: id, length, values.
		/// </summary>
		public static byte[] Record(int id, params object[] values)
		{
			byte[] payload = Values(values);
			return new[] { (byte)id, (byte)payload.Length }.Concat(payload).ToArray();
		}

		public static List<IReceivedMessage> Decode(byte[] stream)
		{
			var messages = new List<IReceivedMessage>();
			var converter = new DataReceivedConverter(new ConverterContext());
			converter.DataReceived += messages.Add;
			foreach (byte b in stream)
				converter.Process(b);
			return messages;
		}

		private static byte[] BigEndian(object value)
		{
			byte[] bytes = (byte[])typeof(BitConverter).GetMethod("GetBytes", new[] { value.GetType() }).Invoke(null, new[] { value });
			return BitConverter.IsLittleEndian ? bytes.Reverse().ToArray() : bytes;
		}
	}

	/// <summary>
	/// Plays a receiver on a local TCP socket: keeps every command frame it gets as type and payload,
	/// and answers a ping with a text frame.
	/// </summary>
	internal sealed class FakeDcolReceiver : IDisposable
	{
		private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
		private readonly BlockingCollection<Tuple<int, byte[]>> _received = new BlockingCollection<Tuple<int, byte[]>>();
		private TcpClient _client;

		public FakeDcolReceiver()
		{
			_listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		public IConnection Connect()
		{
			return new NetworkConnectionFactory().Create(new Uri("tcp://127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port));
		}

		/// <summary>
		/// The payload of the next frame of this type, within a few seconds; null if none came.
		/// </summary>
		public byte[] WaitFor(int type, Func<byte[], bool> match = null)
		{
			Tuple<int, byte[]> frame;
			while (_received.TryTake(out frame, 5000))
			{
				if (frame.Item1 == type && (match == null || match(frame.Item2)))
					return frame.Item2;
			}
			return null;
		}

		public void Dispose()
		{
			_listener.Stop();
			_client?.Close();
		}

		private void Serve()
		{
			try
			{
				_client = _listener.AcceptTcpClient();
				NetworkStream stream = _client.GetStream();
				while (true)
				{
					if (stream.ReadByte() != 2)
						continue;
					var header = new byte[3];
					stream.ReadExactly(header);
					int length = header[1] == 0xC1 ? (header[2] << 8) + stream.ReadByte() : header[2];
					var rest = new byte[length + 2];
					stream.ReadExactly(rest);
					_received.Add(Tuple.Create((int)header[1], rest.Take(length).ToArray()));
					if (header[1] == (int)ReceiverCommand.Ping)
						stream.Write(Dcol.Frame(110, Encoding.ASCII.GetBytes("PRODUCT,R1;SERIAL,0,1,2,3,4")));
				}
			}
			catch (Exception)
			{
				// The test closed the socket.
			}
		}
	}

	[Collection("AuthorizationManager")]
	public class DCOLTests
	{
		/// <summary>
		/// A data factory as the handshake leaves it before any data is decoded: given the receiver's
		/// flags (these samples), then configured.
		/// </summary>
		private static ReceivedDataFactory ConfiguredFactory(params uint[] samples)
		{
			var factory = new ReceivedDataFactory(new GNSSDataFactoryStateData(), new IndexResolver());
			factory.SetReceiverFlags(new ReceiverFeatures(new FrameParser2.ExtendedFrame { Samples = new ReadOnlyCollection<uint>(samples) }));
			factory.Configure(new ReceiverInfo(), new ReceiverCapabilities());
			return factory;
		}

		[Fact]
		public void CommandFramesCarryTypeLengthPayloadAndChecksum()
		{
			Assert.Equal(new byte[] { 2, 0, 0x4A, 1, 1, 0x4C, 3 }, new SingleValueFrame(1).ConstructFrame().Store);
			// The option key goes in the one command with a two-byte length.
			Assert.Equal(new byte[] { 2, 0, 0xC1, 0, 3, 0, (byte)'A', (byte)'B', 0x47, 3 }, new TextFrame("AB").ConstructFrame().Store);
		}

		[Fact]
		public void ConverterDecodesFramesAcknowledgementsAndTwoByteLengthsAndDropsABadChecksum()
		{
			byte[] bad = Dcol.Frame(110, (byte)'x');
			bad[bad.Length - 2] ^= 0xFF;
			byte[] stream = new byte[] { 0x55, 0x06 }.Concat(Dcol.Frame(110, Encoding.ASCII.GetBytes("HELLO"))).Concat(bad)
				.Concat(Dcol.Frame(0xC1, new byte[300])).Concat(new byte[] { 0x15 }).ToArray();

			List<IReceivedMessage> messages = Dcol.Decode(stream);

			Assert.Equal(new[] { 0xFF06, 110, 0xC1, 0xFF15 }, messages.Select(m => (int)m.MessageType));
			Assert.Equal("HELLO", ((TextMessage)messages[1]).Text);
		}

		[Fact]
		public void RecordPagesBecomeAPositionSolutionTrackingStateAndRtcStatus()
		{
			byte[] records = new[]
			{
				Dcol.Record(1, 345600000u, (ushort)2200, (byte)8, (byte)0, (byte)0x20, (byte)0),
				Dcol.Record(2, 0.6, -2.1, 40.0),
				Dcol.Record(8, (byte)1, 2.5f, 1.0f, 0.5f),
				Dcol.Record(9, 1.5f, 0.75f, 1.25f, 0.5f),
				Dcol.Record(12, 0f, 0.02f, 0.01f, 0f, 0.03f, 0f, 0f, 0f, 0f, (ushort)0),
				Dcol.Record(38, 0f, (byte)0, (byte)0, 2.0f, (byte)0, (byte)0, (byte)0, (short)0, (byte)0, 0, (byte)0, 0f, (byte)ConditionalPayloadFrame.PayloadCode.RtkFixed),
				Dcol.Record(33, (byte)2, (byte)5, (byte)0, (byte)0x40, (byte)0, (byte)12, (byte)2, (byte)0, (byte)0),
			}.SelectMany(r => r).ToArray();
			// Two pages of one transmission, split inside a record; the next epoch's first record
			// closes the epoch.
			byte[] stream = Dcol.Frame(0x40, new byte[] { 1, 0, 1 }.Concat(records.Take(50)).ToArray())
				.Concat(Dcol.Frame(0x40, new byte[] { 1, 1, 1 }.Concat(records.Skip(50)).ToArray()))
				.Concat(Dcol.Frame(0x40, new byte[] { 2, 0, 0 }.Concat(records.Take(12)).ToArray())).ToArray();
			var factory = ConfiguredFactory(0, 0, 0);
			var positions = new List<IPositionSolution>();
			var tracking = new List<ITrackingState>();
			var rtc = new List<IRTCStatus>();
			factory.PositionSolutionReceived += positions.Add;
			factory.TrackingStateReceived += tracking.Add;
			factory.RTCStatusReceived += rtc.Add;

			Dcol.Decode(stream).ForEach(factory.OnDataReceived);

			IPositionSolution position = Assert.Single(positions);
			Assert.Equal(new[] { 0.6, -2.1, 40.0 }, new[] { position.Position.Latitude, position.Position.Longitude, position.Position.Altitude });
			Assert.Equal(PositionSolutionModeType.LatLonAlt, position.SolutionMode);
			Assert.Equal(new[] { 2200.0, 345600000.0 }, new double[] { position.WeekTime.Week, position.WeekTime.TimeOfWeekMS });
			Assert.Equal(new[] { 1.5, 0.75, 1.25, 0.5 }, new[] { position.DOPInfo.PDOP, position.DOPInfo.HDOP, position.DOPInfo.VDOP, position.DOPInfo.TDOP });
			Assert.Equal(2.5, position.Velocity2D.Horizontal, 6);
			Assert.Equal(new[] { new SVID(5, GNSSType.GPS) }, position.Satellites);
			Assert.Equal(Augmentation.SolutionType.CarrierFixed, position.Augmentation.Solution);
			// Bit 0x20 of the header's third flags byte picks the secondary engine, for a fixed as for a float solution.
			Assert.Equal(Augmentation.EngineType.VRS, position.Augmentation.Engine);
			Assert.Equal(new[] { new SVID(5, GNSSType.GPS), new SVID(12, GNSSType.GLONASS) }, tracking.Last().Select(s => s.ID).OrderBy(s => s.PRN));
			Assert.Equal(2, Assert.Single(rtc).RTCAge);
		}

		[Fact]
		public void ATransmissionWithALostPageDoesNotSpillIntoTheNext()
		{
			byte[] records = Dcol.Record(1, 345600000u, (ushort)2200, (byte)8, (byte)0, (byte)0x20, (byte)0)
				.Concat(Dcol.Record(33, (byte)2, (byte)5, (byte)0, (byte)0x40, (byte)0, (byte)12, (byte)2, (byte)0, (byte)0)).ToArray();
			// Transmission 1 loses its second page inside the first record; transmission 2 comes
			// whole and transmission 3 closes its epoch.
			byte[] stream = Dcol.Frame(0x40, new byte[] { 1, 0, 1 }.Concat(records.Take(5)).ToArray())
				.Concat(Dcol.Frame(0x40, new byte[] { 2, 0, 0 }.Concat(records).ToArray()))
				.Concat(Dcol.Frame(0x40, new byte[] { 3, 0, 0 }.Concat(records.Take(12)).ToArray())).ToArray();
			var factory = ConfiguredFactory(0, 0, 0);
			var tracking = new List<ITrackingState>();
			factory.TrackingStateReceived += tracking.Add;

			Dcol.Decode(stream).ForEach(factory.OnDataReceived);

			Assert.Equal(new[] { new SVID(5, GNSSType.GPS), new SVID(12, GNSSType.GLONASS) }, Assert.Single(tracking).Select(s => s.ID).OrderBy(s => s.PRN));
		}

		[Fact]
		public void ARecordListSBASSatelliteWithoutAnL1SignalIsStillPublished()
		{
			// GPS 5 and SBAS 138 with L1, and SBAS 133 heard on L5 alone: its L1 SNR byte is 0.
			byte[] records = Dcol.Record(1, 345600000u, (ushort)2200, (byte)8, (byte)0, (byte)0, (byte)0)
				.Concat(Dcol.Record(34, (byte)3, (byte)5, (byte)0, (byte)0x40, (byte)0, (byte)40, (ushort)90, (byte)180, (byte)0, (byte)0,
					(byte)133, (byte)1, (byte)0, (byte)0, (byte)30, (ushort)200, (byte)0, (byte)0, (byte)160,
					(byte)138, (byte)1, (byte)0, (byte)0, (byte)30, (ushort)180, (byte)150, (byte)0, (byte)0)).ToArray();
			byte[] stream = Dcol.Frame(0x40, new byte[] { 1, 0, 0 }.Concat(records).ToArray())
				.Concat(Dcol.Frame(0x40, new byte[] { 2, 0, 0 }.Concat(records.Take(12)).ToArray())).ToArray();
			var factory = ConfiguredFactory(0, 0, 0);
			var tracking = new List<ITrackingState>();
			var sbas = new List<IRTCStatusSBAS>();
			factory.TrackingStateReceived += tracking.Add;
			factory.SBASStatusReceived += sbas.Add;

			Dcol.Decode(stream).ForEach(factory.OnDataReceived);

			Assert.Equal(3, Assert.Single(tracking).Count());
			Assert.Equal(new[] { new SVID(138, GNSSType.SBAS), new SVID(133, GNSSType.SBAS) }, Assert.Single(sbas).Satellites.Select(s => s.ID));
		}

		/// <summary>
		/// A single-part position report (type 87, report 7) in fixed mode with the given north and
		/// east velocity in units of 2^-21 m/s.
		/// </summary>
		private static byte[] PositionReport(byte sequence, int north, int east)
		{
			byte[] header = Dcol.Values((byte)0, (short)2200, 345600, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0,
				(byte)ExtendedStatusFrame.FrameHeader.HeaderPhase.Fixed, (byte)ExtendedStatusFrame.FrameHeader.ModeCode.RtkFixed, (byte)3);
			// Length, zero latitude and longitude (six bytes each), height, velocity north, east and
			// up, clock bias and drift, then eight zero sigmas, DOPs and precisions.
			byte[] position = new byte[13].Concat(Dcol.Values(0, north, east, 0, 0, 0)).Concat(new byte[16]).ToArray();
			return Dcol.Frame(87, new byte[] { 7, 0x11, sequence, 0 }.Concat(header).Concat(position).Concat(new byte[] { 0 }).ToArray());
		}

		[Fact]
		public void APositionReportBelowTheLockSpeedKeepsTheLastLockedHeading()
		{
			// One used GPS satellite, in its own transmission each time.
			Func<byte, byte[]> satellites = id => Dcol.Frame(0x40, new byte[] { id, 0, 0 }.Concat(Dcol.Record(33, (byte)1, (byte)5, (byte)0, (byte)0x40, (byte)0)).ToArray());
			var factory = ConfiguredFactory(128, 0, 0);
			var positions = new List<IPositionSolution>();
			factory.PositionSolutionReceived += positions.Add;

			// 2 m/s north, then 0.25 m/s east; each report is published when the next one arrives.
			Dcol.Decode(satellites(1).Concat(PositionReport(1, 1 << 22, 0)).Concat(satellites(2)).Concat(PositionReport(2, 0, 1 << 19))
				.Concat(satellites(3)).Concat(PositionReport(3, 0, 0)).ToArray()).ForEach(factory.OnDataReceived);

			Heading heading = positions.Last().Heading;
			Assert.Equal(Math.PI / 2, heading.Unlocked, 6);
			Assert.Equal(0.0, heading.Locked, 6);
		}

		[Theory]
		[InlineData(false, 0.73, 0.05)]
		[InlineData(true, 0.64, 0.02)]
		public void StatusFramesBecomeHardwareStatus(bool internalBattery, double power, double dead)
		{
			// Charge state 2, then the internal dead level 2 %, the external dead level 5 % and
			// level 73 %; a trailing internal level of 64 % makes the internal battery the one.
			var report = new List<byte>(Dcol.Values((byte)2, (short)1, (short)0, (short)0, (short)0, (short)2, (short)5, (short)73, (byte)0, (byte)0, (short)0, (short)0, (byte)0));
			if (internalBattery)
				report.AddRange(Dcol.Values((short)64));
			var factory = new ReceivedDataFactory(new GNSSDataFactoryStateData(), new IndexResolver());
			var statuses = new List<IHardwareStatus>();
			factory.HardwareStatusReceived += statuses.Add;
			factory.Configure(new ReceiverInfo(), new ReceiverCapabilities());

			Dcol.Decode(Dcol.Frame(9, 0, 0, 1, 1).Concat(Dcol.Frame(65, report.ToArray())).ToArray()).ForEach(factory.OnDataReceived);

			IHardwareStatus status = Assert.Single(statuses);
			Assert.Equal(power, status.PowerPercent, 6);
			Assert.Equal(dead, status.BatteryDeadPercent, 6);
			Assert.True(status.IsCharging);
			Assert.True(status.ExternalAntenna);
		}

		[Fact]
		public void StoppingTheHandshakeMidwayReleasesItsStateAndTimerAndStartBeginsItAgain()
		{
			var relay = new ReceiverEventRelay();
			int pings = 0;
			relay.Connected += () => pings++;
			relay.Start(true);
			object manager = typeof(ReceiverEventRelay).GetProperty("ConnectionManager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(relay);

			relay.Stop();

			// No state still waits for a reply, and no retry timer is left to restart the handshake.
			Assert.Null(typeof(ReceiverEventRelay).GetField("MessageReceived", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(relay));
			Assert.Null(typeof(ReceiverConnectionManager).GetField("mLogTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager));
			relay.Start(true);
			Assert.Equal(2, pings);
			relay.Stop();
		}

		[Fact]
		public void RecogniserIdentifiesTheReceiverFromItsTextReplyToAPing()
		{
			Action restore = Ubx.Authorize();
			try
			{
				using (var receiver = new FakeDcolReceiver())
				{
					IConnection connection = receiver.Connect();
					var detector = new DeviceDetector();
					var results = new BlockingCollection<Tuple<DeviceDetectionResult, IDeviceInfo>>();
					detector.DetectionCompleted += (result, info) => results.Add(Tuple.Create(result, info));
					detector.InstallRecogniser(new DCOLProtocol().CreateRecogniser());

					detector.Start(connection);

					Assert.True(results.TryTake(out var outcome, 10000));
					detector.Dispose();
					connection.Close();
					Assert.Equal(DeviceDetectionResult.Detected, outcome.Item1);
					Assert.Equal(new DCOLProtocol().ID, outcome.Item2.Protocol);
				}
			}
			finally
			{
				restore();
			}
		}

		[Fact]
		public void ReceiverStartsItsHandshakeWithAPing()
		{
			Action restore = Ubx.Authorize();
			try
			{
				using (var receiver = new FakeDcolReceiver())
				using (var engine = new InternetCorrectionEngine(new NetworkConnectionFactory()))
				{
					IConnection connection = receiver.Connect();
					Assert.True(connection.Open());
					IGNSSReceiver dcol = new DCOLProtocol().CreateReceiver(engine);

					dcol.Open(connection);

					Assert.NotNull(receiver.WaitFor((int)ReceiverCommand.Ping));
					((IDisposable)dcol).Dispose();
				}
			}
			finally
			{
				restore();
			}
		}

		/// <summary>
		/// A builder on a fake receiver, brought to ready by the calls the handshake makes.
		/// </summary>
		private static InternetCorrectionOutputBuilder ReadyBuilder(FakeDcolReceiver receiver, InternetCorrectionEngine engine)
		{
			IConnection connection = receiver.Connect();
			Assert.True(connection.Open());
			var builder = new InternetCorrectionOutputBuilder(connection, engine, new IndexResolver());
			builder.SendVersionProbe(1, new VersionInfo(5, 0));
			builder.ApplyOutputOptions(new ReceiverFeatures(new FrameParser2.ExtendedFrame { Samples = new ReadOnlyCollection<uint>(new uint[3]) }));
			var capabilities = new ReceiverCapabilities { ReceiverPorts = new ReadOnlyCollection<ReceiverPort>(new ReceiverPort[] { new SerialReceiverPort(2, ReceiverPort.PortCapabilitiesType.NMEAOutput) }) };
			builder.ApplyReceiverInfo(new ReceiverInfo { DeviceID = "R1" }, capabilities);
			return builder;
		}

		[Fact]
		public void SettingsNmeaOutputAndOptionKeyBecomeCommandFrames()
		{
			using (var receiver = new FakeDcolReceiver())
			using (var engine = new InternetCorrectionEngine(new NetworkConnectionFactory()))
			{
				InternetCorrectionOutputBuilder builder = ReadyBuilder(receiver, engine);

				builder.Configure(new ReceiverSettings { ElevationMask = 15 });
				builder.Configure(new NMEAOutputSettings(new SerialReceiverPort(2), NMEAOutputVersion.V410,
					new List<NMEAOutputSettingsItem> { new NMEAOutputSettingsItem(NMEAOutputSettingsItem.NMEAOutputType.GGA, 1) }));
				builder.Configure(new InstallOption("KEY"));

				// Elevation mask, after the 16-bit header; the default settings sent at ready have 5.
				Assert.NotNull(receiver.WaitFor(0x4F, p => p[2] == 15));
				// NMEA output on serial port 2 after the output-on entry: GGA (38) every second (code
				// 3), marked NMEA 4.1 (128).
				byte[] output = receiver.WaitFor((int)ReceiverCommand.ChannelConfig, p => p.Length > 9 && p[9] == 255);
				Assert.Equal(new byte[] { 7, 5, 255, 2, 0, 0, 0, 7, 5, 38, 2, 3, 0, 128 }, output.Skip(7));
				Assert.Equal(new byte[] { 0, (byte)'K', (byte)'E', (byte)'Y' }, receiver.WaitFor(0xC1));
				builder.Dispose();
			}
		}

		[Fact]
		public void CorrectionBytesGoToTheReceiverInFrames()
		{
			var caster = new TcpListener(IPAddress.Loopback, 0);
			caster.Start();
			try
			{
				using (var receiver = new FakeDcolReceiver())
				using (var engine = new InternetCorrectionEngine(new NetworkConnectionFactory()))
				{
					InternetCorrectionOutputBuilder builder = ReadyBuilder(receiver, engine);
					engine.ConfigureDirect(new Uri("tcp://127.0.0.1:" + ((IPEndPoint)caster.LocalEndpoint).Port), SourceBaseType.Auto);
					var accepted = caster.AcceptTcpClientAsync();
					// The engine connects on a position the receiver reports once it has taken the
					// settings.
					for (int i = 0; i < 50 && !accepted.Wait(100); ++i)
						builder.ForwardPositionSolution(new PositionSolution
						{
							SolutionMode = PositionSolutionModeType.LatLonAlt,
							Position = new Position3D(0.6, -2.1, 40.0, true),
							WeekTime = new GPSDateTime(2200, 345600000u),
							DOPInfo = new DOPInfo(),
							Augmentation = new Augmentation(Augmentation.SolutionType.Uncorrected, Augmentation.EngineType.None, Augmentation.SourceType.None,
								Augmentation.OccupationType.None, Augmentation.FrequencyType.L1, Augmentation.NetworkType.None, Augmentation.RTXType.None),
						});
					using (TcpClient source = accepted.Result)
					{
						source.GetStream().Write(new byte[] { 1, 2, 3 });

						// Each byte goes inverted, after the flags byte 11.
						Assert.Equal(new byte[] { 11, 0xFE, 0xFD, 0xFC }, receiver.WaitFor(0x99));
					}
					builder.Dispose();
				}
			}
			finally
			{
				caster.Stop();
			}
		}
	}
}
