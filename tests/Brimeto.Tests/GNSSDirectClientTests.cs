using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using Brimeto.GNSSDirect;
using Brimeto.GNSSDirect.Internal;
using OSLocationService;
using Xunit;

namespace Brimeto.Tests
{
	[Collection("LocationService")]
	public class GNSSDirectClientTests
	{
		private static AuthorizationInfo Authorization()
		{
			return new AuthorizationInfo(Guid.NewGuid(), "Brimeto.Tests", "key");
		}

		private static int ReadAll(PacketFramer framer, byte[] bytes, out ushort id, out byte[] data)
		{
			id = 0;
			data = null;
			byte version = 0;
			int packets = 0;
			foreach (byte b in bytes)
			{
				if (framer.ReadPacket(b, ref id, ref version, ref data))
					packets++;
			}
			return packets;
		}

		[Fact]
		public void PacketFramerFramesAndUnframesAPacketSplitAcrossReads()
		{
			// A0 AF | version 2 | length 0 | id 1 (Ping) | E0 EF
			Assert.Equal(new byte[] { 0xA0, 0xAF, 2, 0, 0, 1, 0, 0xE0, 0xEF }, PacketConverter.ToPacket(SystemPacketID.Ping));

			byte[] packet = PacketConverter.ToPacket(new InstallOptionRequest("OPTIONKEY"));
			byte[] received = new byte[] { 0x55, 0xE0 }.Concat(packet).ToArray();
			var framer = new PacketFramer();
			ushort id;
			byte[] data;
			Assert.Equal(0, ReadAll(framer, received.Take(9).ToArray(), out id, out data));
			Assert.Equal(1, ReadAll(framer, received.Skip(9).ToArray(), out id, out data));

			// 5002 is the id the service answers to for an option key.
			Assert.Equal(5002, id);
			int index = 0;
			Assert.Equal("OPTIONKEY", PacketFramer.GetString(data, ref index));
		}

		[Theory]
		[InlineData(2, 1)]    // another frame version
		[InlineData(7, 0x00)] // no ETX1
		[InlineData(8, 0xE0)] // no ETX2
		public void PacketFramerDropsABadFrameAndReadsTheNext(int index, byte value)
		{
			byte[] bad = PacketConverter.ToPacket(SystemPacketID.Ping);
			bad[index] = value;
			byte[] good = PacketConverter.ToPacket(SystemPacketID.PingResponse);
			ushort id;
			byte[] data;
			Assert.Equal(1, ReadAll(new PacketFramer(), bad.Concat(good).ToArray(), out id, out data));
			Assert.Equal((ushort)SystemPacketID.PingResponse, id);
		}

		[Fact]
		public void LocationConnectRaisesConnectedAndPositionsKeepsTheLastAndDisconnects()
		{
			string file = Path.GetTempFileName();
			File.WriteAllLines(file, new[] { "47.5,-122.25,100,3.5,1.5,90", "47.6,north,100", "47.75,-122.5,101,2.5,1.0,180" });
			LocationWatcher.PositionsFile = file;
			LocationWatcher.Interval = TimeSpan.FromMilliseconds(20);
			try
			{
				var engine = new GNSSEngine(Authorization());
				try
				{
					ReceiverDetails details = null;
					ReceiverDisconnect disconnect = null;
					var positions = new BlockingCollection<PositionSolution>();
					engine.Connected += d => details = d;
					engine.PositionSolutionReceived += positions.Add;
					engine.Disconnected += d => disconnect = d;

					engine.Connect(new Uri("loc://position"));

					Assert.NotNull(details);
					Assert.True(engine.IsConnected);
					Assert.Throws<InvalidOperationException>(() => engine.Connect(new Uri("loc://position")));
					PositionSolution first, last;
					Assert.True(positions.TryTake(out first, 5000));
					Assert.True(positions.TryTake(out last, 5000));
					// The engine's positions are in radians; the location service gives degrees.
					Assert.Equal(47.5 * Math.PI / 180, first.Position.Latitude, 12);
					Assert.Equal(-122.5 * Math.PI / 180, last.Position.Longitude, 12);
					Assert.Equal(2.5, last.CEA.Horizontal);
					Assert.Same(last, engine.PositionSolution);
					Assert.Same(last.WeekTime, engine.WeekTime);

					engine.Disconnect();

					Assert.Equal(DisconnectedReason.Normal, disconnect.Reason);
					Assert.False(engine.IsConnected);
					Assert.Null(engine.PositionSolution);
				}
				finally
				{
					engine.Dispose();
				}
			}
			finally
			{
				LocationWatcher.PositionsFile = null;
				File.Delete(file);
			}
		}

		[Fact]
		public void OtherUriGoesToServiceDiscoveryAndFailsWithServiceNotLocated()
		{
			var engine = new GNSSEngine(Authorization());
			try
			{
				ReceiverConnectFailed failed = null;
				engine.ConnectFailed += f => failed = f;

				engine.Connect(new Uri("replay:///name:receiver.bin"));

				Assert.Equal(ConnectFailedReason.ServiceNotLocated, failed.Reason);
				Assert.False(engine.IsConnected);
			}
			finally
			{
				engine.Dispose();
			}
		}
	}
}
