using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using Brimeto.PacificBay.Connections.Replay;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Device.Framework.Basic;
using Brimeto.PacificBay.GNSS.Corrections;
using Brimeto.PacificBay.GNSS.System.Core;
using Brimeto.PacificBay.GNSS.System.DeviceDetection;
using Brimeto.PacificBay.GNSS.System.GNSS;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings;
using Brimeto.PacificBay.GNSS.System.GNSS.SendData;
using Xunit;

namespace Brimeto.Tests
{
	/// <summary>
	/// Recognises a device from a test frame: "unsupported" reports NotSupported, any other text
	/// is taken as the device ID.
	/// </summary>
	internal sealed class TestRecogniser : DeviceRecogniserBase
	{
		private readonly ReadOnlyCollection<IBasicInputConverter> _converters =
			new ReadOnlyCollection<IBasicInputConverter>(new IBasicInputConverter[] { TestFactory.CreateConverter() });

		public override event ProtectedEventHandler<IDeviceInfo> Recognised;
		public override event ProtectedEventHandler<IDeviceInfo> NotSupported;

		public override ReadOnlyCollection<IBasicInputConverter> InputConverters
		{
			get { return _converters; }
		}

		public override void OnStart()
		{
		}

		protected override void OnBasicDataReceived(IBasicReceivedData data)
		{
			string text = ((TestData)data).Text;
			if (text == "unsupported")
				NotSupported.Publish(new DeviceInfo());
			else
				Recognised.Publish(new DeviceInfo { DeviceID = text });
		}
	}

	[Collection("AuthorizationManager")]
	public class GNSSSystemTests
	{
		[Theory]
		[InlineData("R10", DeviceDetectionResult.Detected)]
		[InlineData("unsupported", DeviceDetectionResult.NotSupported)]
		[InlineData(null, DeviceDetectionResult.NotDetected)]
		public void DeviceDetectorReportsWhatItsRecogniserMakesOfTheData(string reply, DeviceDetectionResult expected)
		{
			// Setup: the framework refuses to run unauthorized; the manager is put back afterwards.
			Action restore = Ubx.Authorize();
			string path = Path.GetTempFileName();
			using (var writer = new GNSSReplayFileWriter(path))
			{
				writer.Write(new byte[] { 0x55, 0x66 });
				if (reply != null)
					writer.Write(TestFrame.Encode('V', reply));
			}
			var connection = new GNSSReplayConnection(path);
			var detector = new DeviceDetector();
			restore();
			var results = new BlockingCollection<Tuple<DeviceDetectionResult, IDeviceInfo>>();
			detector.DetectionCompleted += (result, info) => results.Add(Tuple.Create(result, info));
			detector.InstallRecogniser(new TestRecogniser());

			detector.Start(connection);

			Assert.True(results.TryTake(out var outcome, 10000));
			detector.Dispose();
			connection.Close();
			File.Delete(path);
			Assert.Equal(expected, outcome.Item1);
			if (expected == DeviceDetectionResult.Detected)
				Assert.Equal("R10", outcome.Item2.DeviceID);
			Assert.Empty(results);
		}

		[Fact]
		public void ReplayConnectionReadsBackWhatTheWriterWrote()
		{
			var stream = new MemoryStream();
			using (var writer = new GNSSReplayFileWriter(stream))
			{
				writer.Write(new byte[] { 1, 2, 3 });
				writer.Write(new byte[] { 4, 5 });
			}
			byte[] file = stream.ToArray();
			// A chunk is a little-endian length and millisecond stamp, then the data.
			Assert.Equal(new byte[] { 3, 0, 0, 0, 0, 0, 1, 2, 3, 2, 0 }, file.Take(11));

			var connection = new GNSSReplayConnection(new MemoryStream(file), true);
			var chunks = new ConcurrentQueue<byte[]>();
			var ended = new ManualResetEvent(false);
			connection.DataBufferReceived += data => chunks.Enqueue(data);
			connection.EndOfConnection += unexpected => ended.Set();
			Assert.True(connection.Open());
			Assert.True(ended.WaitOne(5000));
			connection.Close();

			Assert.Equal(new[] { new byte[] { 1, 2, 3 }, new byte[] { 4, 5 } }, chunks.ToArray());
		}

		[Fact]
		public void ReceiverConfigurationReportsWhichPartsDiffer()
		{
			var first = new ReceiverConfiguration();
			first.RealtimeSettings.InternetSettings = new RTCSettingsInternet(SourceBaseType.VRS, new Uri("tcp://127.0.0.1:2101"),
				new SettingsNTRIP(new NTRIPSourceTableEntry("MP"), "user", "pass"));
			var second = (ReceiverConfiguration)first.Clone();
			Assert.Equal(ReceiverConfigurationDifference.Equal, first.Differences(second));
			Assert.True(first == second);

			second.ReceiverSettings.ElevationMask = 10;
			Assert.Equal(ReceiverConfigurationDifference.ReceiverSettings, first.Differences(second));

			((RTCSettingsInternet)second.RealtimeSettings.InternetSettings).NTRIPSettings.Password = "other";
			Assert.Equal(ReceiverConfigurationDifference.All, first.Differences(second));
			Assert.False(first.RealtimeSettings.Equals(second.RealtimeSettings));
			Assert.Equal(ReceiverConfigurationDifference.All, first.Differences(null));
		}
	}
}
