using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Brimeto.PacificBay.Authorization.Core;
using Brimeto.PacificBay.Connections.Network;
using Brimeto.PacificBay.GNSS.Core.Data;
using Brimeto.PacificBay.GNSS.Core.Data.Epoch;
using Brimeto.PacificBay.GNSS.System.Core;
using Brimeto.PacificBay.GNSS.System.DeviceDetection;
using Brimeto.PacificBay.GNSS.System.GNSS.Data;
using Brimeto.PacificBay.GNSS.System.GNSS.Device;
using Brimeto.PacificBay.GNSS.System.GNSS.ReceivedData.Status;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.ReceivedData;
using Brimeto.PacificBay.GNSS.System.Protocols.UBX;
using Brimeto.PacificBay.GNSS.System.Protocols.UBX.ReceivedData;
using Brimeto.PacificBay.GNSS.System.Protocols.UBX.SendData;
using Xunit;
using V2 = Brimeto.PacificBay.Authorization.v2;

namespace Brimeto.Tests
{
	/// <summary>
	/// Builds UBX frames: B5 62, class, id, little-endian length, payload, Fletcher checksum.
	/// </summary>
	internal static class Ubx
	{
		public static byte[] Frame(int cls, int id, params object[] fields)
		{
			var payload = new MemoryStream();
			var writer = new BinaryWriter(payload);
			foreach (object field in fields)
			{
				switch (field)
				{
					case byte b: writer.Write(b); break;
					case sbyte s: writer.Write(s); break;
					case short s: writer.Write(s); break;
					case ushort u: writer.Write(u); break;
					case int i: writer.Write(i); break;
					case uint u: writer.Write(u); break;
					case float f: writer.Write(f); break;
					case double d: writer.Write(d); break;
					case string text: writer.Write(Encoding.ASCII.GetBytes(text)); break;
				}
			}
			var frame = new List<byte> { 0xB5, 0x62, (byte)cls, (byte)id, (byte)payload.Length, (byte)(payload.Length >> 8) };
			frame.AddRange(payload.ToArray());
			byte a = 0, c = 0;
			for (int i = 2; i < frame.Count; i++)
			{
				a += frame[i];
				c += a;
			}
			frame.Add(a);
			frame.Add(c);
			return frame.ToArray();
		}

		/// <summary>
		/// One u-blox 6 epoch: NAV-SOL, -SVINFO, -STATUS, -POSLLH, -DOP, -VELNED, -TIMEGPS, -CLOCK,
		/// -SBAS, at 37.422 N 122.084 W, 30 m, GPS week 2200, with SV 5 used and SV 12 tracked.
		/// </summary>
		public static byte[][] Epoch(uint tow)
		{
			return new[]
			{
				Frame(1, 0x06, tow, 0, (short)2200, (byte)3, (byte)0x0D, 0, 0, 0, 150u, 0, 0, 0, 20u, (ushort)150, (byte)0, (byte)2, 0u),
				Frame(1, 0x30, tow, (byte)2, (byte)0, (ushort)0,
					(byte)0, (byte)5, (byte)0x0D, (byte)4, (byte)40, (sbyte)45, (short)120, 0,
					(byte)1, (byte)12, (byte)0x0C, (byte)4, (byte)30, (sbyte)20, (short)300, 0),
				Frame(1, 0x03, tow, (byte)3, (byte)0x0D, (byte)0, (byte)0, 1000u, 5000u),
				Frame(1, 0x02, tow, -1220840000, 374220000, 30000, 60000, 2000u, 3000u),
				Frame(1, 0x04, tow, (ushort)180, (ushort)150, (ushort)90, (ushort)120, (ushort)80, (ushort)60, (ushort)50),
				Frame(1, 0x12, tow, 300, 400, -10, 500u, 500u, 0, 10u, 10u),
				Frame(1, 0x20, tow, 0, (short)2200, (sbyte)18, (byte)0x07, 10u),
				Frame(1, 0x22, tow, 1000, 5, 10u, 10u),
				Frame(1, 0x32, tow, (byte)0, (byte)0, (sbyte)0, (byte)0, (byte)0, (byte)0, (ushort)0),
			};
		}

		/// <summary>
		/// Puts the authorization manager into the authorized state; returns what to put back.
		/// </summary>
		public static Action Authorize()
		{
			FieldInfo manager = typeof(V2.AuthorizationManager).GetField("m_authorizationInfo", BindingFlags.NonPublic | BindingFlags.Static);
			object before = manager.GetValue(null);
			manager.SetValue(null, new AuthorizationInfo(Guid.NewGuid(), "test", Convert.ToBase64String(new byte[512])));
			return () => manager.SetValue(null, before);
		}
	}

	/// <summary>
	/// Plays a u-blox 6 receiver on a local TCP socket: answers the CFG-PRT, MON-VER and CFG-SBAS
	/// polls, and streams an epoch every 100 ms once a CFG-MSG has turned messages on. Every frame
	/// it is sent is kept in <see cref="History"/> as class, id, payload.
	/// </summary>
	internal sealed class FakeUbxReceiver : IDisposable
	{
		private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
		private readonly string _software;
		private bool _portIncompatible;
		private volatile bool _streaming;
		private volatile bool _stopped;
		private TcpClient _client;

		private readonly BlockingCollection<byte[]> _received = new BlockingCollection<byte[]>();

		public readonly ConcurrentQueue<byte[]> History = new ConcurrentQueue<byte[]>();

		public FakeUbxReceiver(string software = "6.02 (36023)", bool portIncompatible = false)
		{
			_software = software;
			_portIncompatible = portIncompatible;
			_listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		public int Port
		{
			get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
		}

		/// <summary>
		/// The next frame received that matches, within a few seconds; null if none came.
		/// </summary>
		public byte[] WaitFor(Func<byte[], bool> match)
		{
			byte[] frame;
			while (_received.TryTake(out frame, 5000))
			{
				if (match(frame))
					return frame;
			}
			return null;
		}

		public void Dispose()
		{
			_stopped = true;
			_listener.Stop();
			_client?.Close();
		}

		private void Serve()
		{
			try
			{
				_client = _listener.AcceptTcpClient();
				NetworkStream stream = _client.GetStream();
				new Thread(() => Stream(stream)) { IsBackground = true }.Start();
				while (!_stopped)
				{
					int sync = stream.ReadByte();
					if (sync < 0)
						return;
					if (sync != 0xB5 || stream.ReadByte() != 0x62)
						continue;
					var header = new byte[4];
					stream.ReadExactly(header);
					var body = new byte[header[2] + (header[3] << 8) + 2];
					stream.ReadExactly(body);
					byte[] frame = header.Take(2).Concat(body.Take(body.Length - 2)).ToArray();
					History.Enqueue(frame);
					_received.Add(frame);
					Answer(stream, frame);
				}
			}
			catch (Exception)
			{
				// The socket was closed.
			}
		}

		private void Answer(NetworkStream stream, byte[] frame)
		{
			int length = frame.Length - 2;
			if (frame[0] == 0x06 && frame[1] == 0x00 && length == 0)
				Send(stream, Ubx.Frame(6, 0x00, (byte)3, (byte)0, (ushort)0, 0u, 0u, (ushort)(_portIncompatible ? 1 : 7), (ushort)3, (ushort)0, (ushort)0));
			else if (frame[0] == 0x06 && frame[1] == 0x00)
				_portIncompatible = false;
			else if (frame[0] == 0x0A && frame[1] == 0x04)
				Send(stream, Ubx.Frame(0x0A, 0x04, _software.PadRight(30, '\0'), "00040007\0\0", _software.PadRight(30, '\0')));
			else if (frame[0] == 0x06 && frame[1] == 0x16 && length == 0)
				Send(stream, Ubx.Frame(6, 0x16, (byte)1, (byte)3, (byte)3, (byte)0, 0u));
			else if (frame[0] == 0x06 && frame[1] == 0x01)
				_streaming = true;
		}

		private void Stream(NetworkStream stream)
		{
			for (uint tow = 100000; !_stopped; tow += 1000)
			{
				if (_streaming)
					Send(stream, Ubx.Epoch(tow).SelectMany(f => f).ToArray());
				Thread.Sleep(100);
			}
		}

		private void Send(NetworkStream stream, byte[] data)
		{
			try
			{
				lock (this)
					stream.Write(data, 0, data.Length);
			}
			catch (Exception)
			{
				_stopped = true;
			}
		}
	}

	[Collection("AuthorizationManager")]
	public class UBXTests
	{
		/// <summary>
		/// Ends the factory's boot as a NEO-6P does, with its handlers already attached.
		/// </summary>
		private static void Boot(UBXGNSSReceivedDataFactory factory)
		{
			factory.OnBootComplete(new ReceiverInfo { DeviceID = "NEO-6P", Chipset = "u-blox 6", Protocol = "UBX", ProductVersion = new VersionInfo(6, 2) },
				new UBXReceiverCapabilities());
		}

		[Fact]
		public void ConverterAndFactoryDecodeAnEpochAndDropABadChecksum()
		{
			var factory = new UBXGNSSReceivedDataFactory(new GNSSDataFactoryStateData());
			var converter = new UBXInputConverter(new UBXBasicReceivedDataFactory());
			var ids = new List<int>();
			var positions = new List<IPositionSolution>();
			converter.UBXDataReceived += data => ids.Add((int)data.ID);
			converter.UBXDataReceived += factory.OnDataReceived;
			factory.PositionSolutionReceived += positions.Add;
			Boot(factory);

			// A NAV-SOL with a broken checksum inside the epoch would end it early if it got through.
			byte[] corrupt = Ubx.Epoch(100000)[0];
			corrupt[corrupt.Length - 1] ^= 0xFF;
			var frames = Ubx.Epoch(100000).ToList();
			frames.Insert(3, corrupt);
			// The next epoch's NAV-SOL closes this one.
			frames.Add(Ubx.Epoch(101000)[0]);
			foreach (byte b in frames.SelectMany(f => f))
				converter.Process(b);

			Assert.Equal(new[] { 0x0106, 0x0130, 0x0103, 0x0102, 0x0104, 0x0112, 0x0120, 0x0122, 0x0132, 0x0106 }, ids);
			// The first NAV-SOL closes an empty epoch before it.
			Assert.Equal(2, positions.Count);
			Assert.Null(positions[0].Position);
			IPositionSolution position = positions[1];
			Assert.Equal(37.422, position.Position.Latitude * 180 / Math.PI, 6);
			Assert.Equal(-122.084, position.Position.Longitude * 180 / Math.PI, 6);
			Assert.Equal(30.0, position.Position.Altitude, 6);
			Assert.Equal(PositionSolutionModeType.LatLonAlt, position.SolutionMode);
			Assert.Equal(new[] { 1.5, 0.8, 1.2, 0.9 }, new[] { position.DOPInfo.PDOP, position.DOPInfo.HDOP, position.DOPInfo.VDOP, position.DOPInfo.TDOP });
			Assert.Equal(new[] { new SVID(5, GNSSType.GPS) }, position.Satellites);
			Assert.Equal(2200, position.WeekTime.Week);
			Assert.Equal(100000u, position.WeekTime.TimeOfWeekMS);
		}

		[Fact]
		public void StoppingTheBootManagerFinishesItsCurrentState()
		{
			var manager = new UBXBootManager();
			manager.Start(true);

			manager.Stop();

			// The start state had subscribed to the manager's data; finishing it unsubscribes it.
			Assert.Null(typeof(UBXBootManager).GetField("DataReceived", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager));
			// The dropped context's finalizer still reads its state.
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}

		[Fact]
		public void BootCompletePublishesTheHardwareStatus()
		{
			var factory = new UBXGNSSReceivedDataFactory(new GNSSDataFactoryStateData());
			var statuses = new List<IHardwareStatus>();
			factory.HardwareStatusReceived += statuses.Add;

			Boot(factory);

			Assert.True(Assert.Single(statuses).AntennaConnected);
		}

		[Theory]
		// Satellite 122 gives the corrections but is not tracked; NAV-SBAS lists no satellites, or the tracked ones.
		[InlineData(122, new[] { 5, 124 }, new[] { 45, 40 }, false, new[] { 124 })]
		[InlineData(122, new[] { 5, 124 }, new[] { 45, 40 }, true, new[] { 124 })]
		// Satellite 120 has no signal, so it has no band to sort on.
		[InlineData(124, new[] { 5, 120, 124, 126 }, new[] { 45, 0, 40, 30 }, false, new[] { 124, 126, 120 })]
		public void SBASStatusPutsTheCorrectionSatelliteFirstAndTheRestBySignal(int geo, int[] prns, int[] snrs, bool listed, int[] expected)
		{
			var factory = new UBXGNSSReceivedDataFactory(new GNSSDataFactoryStateData());
			var converter = new UBXInputConverter(new UBXBasicReceivedDataFactory());
			var statuses = new List<IRTCStatusSBAS>();
			converter.UBXDataReceived += factory.OnDataReceived;
			factory.SBASStatusReceived += statuses.Add;
			Boot(factory);

			byte[][] epoch = Ubx.Epoch(100000);
			var channels = new List<object> { 100000u, (byte)prns.Length, (byte)0, (ushort)0 };
			for (int i = 0; i < prns.Length; i++)
				channels.AddRange(new object[] { (byte)i, (byte)prns[i], (byte)0x0D, (byte)4, (byte)snrs[i], (sbyte)45, (short)120, 0 });
			epoch[1] = Ubx.Frame(1, 0x30, channels.ToArray());
			int[] sbas = listed ? prns.Where(prn => prn >= 120).ToArray() : new int[0];
			var corrections = new List<object> { 100000u, (byte)geo, (byte)1, (sbyte)0, (byte)3, (byte)sbas.Length, (byte)0, (byte)0, (byte)0 };
			foreach (int prn in sbas)
				corrections.AddRange(new object[] { (byte)prn, (byte)0, (byte)0, (sbyte)0, (byte)0, (byte)0, (short)0, (ushort)0, (short)0 });
			epoch[8] = Ubx.Frame(1, 0x32, corrections.ToArray());
			// A NAV-DGPS with no channels ends the epoch, and the next epoch's NAV-SOL closes it.
			byte[] dgps = Ubx.Frame(1, 0x31, 100000u, 0, (short)0, (short)0, (byte)0, (byte)0, (ushort)0);
			foreach (byte b in epoch.Append(dgps).Append(Ubx.Epoch(101000)[0]).SelectMany(f => f))
				converter.Process(b);

			Assert.Equal(expected, Assert.Single(statuses).Satellites.Select(sv => (int)sv.ID.PRN));
		}

		[Fact]
		public void RawMeasurementsKeepPseudorangeAndCarrierPhaseApart()
		{
			var converter = new UBXInputConverter(new UBXBasicReceivedDataFactory());
			var received = new List<IUBXReceivedData>();
			converter.UBXDataReceived += received.Add;

			// RXM-RAWX with one block: pseudorange 21000000.25 m, carrier phase 110000000.5 cycles.
			foreach (byte b in Ubx.Frame(2, 0x15, 100000.5, (ushort)2200, (sbyte)18, (byte)1, (byte)1, (byte)0, (byte)0, (byte)0,
				21000000.25, 110000000.5, -1200.5f, (byte)0, (byte)5, (byte)0, (byte)0, (ushort)1000, (byte)45, (byte)2, (byte)3, (byte)4, (byte)3, (byte)0))
				converter.Process(b);

			var entry = ((ReceivedData_UBX_RXM_RAWX)Assert.Single(received)).Data.RawDataEntries.Single();
			Assert.Equal(21000000.25, entry.PseudoRange);
			Assert.Equal(110000000.5, entry.CarrierPhase);
		}

		[Fact]
		public void SendFramesAreLittleEndianWithTheirChecksum()
		{
			byte[] store = new SendData_UBX_CFG_NAV5(0x0147, 0, 3, 15, 240).ConstructFrame().Store;

			// 0x40 is the static-hold bit; without the DGPS bit 0x80 the DGPS timeout goes as 0.
			Assert.Equal(Ubx.Frame(6, 0x24, (ushort)0x0147, (byte)0, (byte)3, 0, 0u, (byte)15, (byte)0,
				(ushort)10000, (ushort)10000, (ushort)100, (ushort)100, (byte)0, (byte)0, 0u, 0u, 0u), store);
		}

		private sealed class DerivedSendFrame : UBXSendFrame
		{
		}

		[Fact]
		public void GenericFrameBuilderFillsAFrameOfTheTypeAsked()
		{
			var data = new SendData_UBX_CFG_NAV5(0x0147, 0, 3, 15, 240);

			DerivedSendFrame frame = data.ConstructFrame<DerivedSendFrame>();

			Assert.Equal(data.ConstructFrame().Store, frame.Store);
		}

		[Fact]
		public void UartPortSetupWritesTheDataBitsParityAndStopBitsOfTheModeWord()
		{
			// The defaults are 8 data bits (0x0C0), no parity (0x800) and one stop bit.
			Assert.Equal(Ubx.Frame(6, 0x00, (byte)1, (byte)0, (ushort)0, 0x08C0u, 38400u, (ushort)7, (ushort)3, (ushort)0, (ushort)0),
				new SendData_UBX_CFG_PRT(1, 38400, 7, 3).ConstructFrame().Store);
			// 7 data bits are 0x080.
			Assert.Equal(Ubx.Frame(6, 0x00, (byte)1, (byte)0, (ushort)0, 0x0880u, 9600u, (ushort)7, (ushort)3, (ushort)0, (ushort)0),
				new SendData_UBX_CFG_PRT(1, 9600, (ushort)SendData_UBX_CFG_PRT.Parity.ParityNone, (ushort)SendData_UBX_CFG_PRT.DataSize.Seven,
					(ushort)SendData_UBX_CFG_PRT.StopBits.One, 7, 3).ConstructFrame().Store);
		}

		[Theory]
		[InlineData("6.02 (36023)", false, DeviceDetectionResult.Detected, "NEO-6P")]
		[InlineData("7.03 (45969)", true, DeviceDetectionResult.Detected, "NEO-7T")]
		[InlineData("5.00 (30000)", false, DeviceDetectionResult.NotSupported, null)]
		public void RecogniserPollsTheReceiverOverTcp(string software, bool portIncompatible, DeviceDetectionResult expected, string deviceID)
		{
			Action restore = Ubx.Authorize();
			try
			{
				using (var receiver = new FakeUbxReceiver(software, portIncompatible))
				{
					var connection = new NetworkConnectionFactory().Create(new Uri("tcp://127.0.0.1:" + receiver.Port));
					var detector = new DeviceDetector();
					var results = new BlockingCollection<Tuple<DeviceDetectionResult, IDeviceInfo>>();
					detector.DetectionCompleted += (result, info) => results.Add(Tuple.Create(result, info));
					detector.InstallRecogniser(new UBXProtocol().CreateRecogniser());

					detector.Start(connection);

					Assert.True(results.TryTake(out var outcome, 10000));
					detector.Dispose();
					connection.Close();
					Assert.Equal(expected, outcome.Item1);
					if (deviceID != null)
						Assert.Equal(deviceID, outcome.Item2.DeviceID);
					// An incompatible port is set to UBX, NMEA and RTCM in, UBX and NMEA out, and polled again.
					byte[] setPort = receiver.History.FirstOrDefault(f => f[0] == 6 && f[1] == 0 && f.Length > 2);
					Assert.Equal(portIncompatible, setPort != null);
					if (portIncompatible)
						Assert.Equal(new byte[] { 7, 0, 3, 0 }, setPort.Skip(2 + 12).Take(4));
				}
			}
			finally
			{
				restore();
			}
		}
	}
}
