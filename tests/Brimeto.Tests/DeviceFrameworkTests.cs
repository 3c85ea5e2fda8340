using System;
using System.Collections.Generic;
using System.Reflection;
using Brimeto.PacificBay.Authorization.Core;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Core.Framing;
using Brimeto.PacificBay.Device.Framework.Basic;
using Brimeto.PacificBay.Device.Framework.Frame;
using Brimeto.PacificBay.GNSS.System.DeviceDetection;
using Xunit;
using V2 = Brimeto.PacificBay.Authorization.v2;

namespace Brimeto.Tests
{
	/// <summary>
	/// Test protocol: STX, id, payload length, payload, ETX.
	/// </summary>
	internal sealed class TestFrame : FrameReceivedDataBase
	{
		public TestFrame() : base(ByteOrderType.BigEndian)
		{
		}

		public TestFrame(ByteOrderType order) : base(order)
		{
		}

		public TestFrame(TestFrame other) : base(other)
		{
		}

		public override FrameReceivedState Build(byte data)
		{
			if (Count == 0 && data != 0x02)
				return FrameReceivedState.InvalidData;

			Add(data);
			if (Count == 2)
				ID = data;
			else if (Count == 3)
			{
				PayloadLength = data;
				PayloadStartIndex = 3;
			}
			else if (Count == PayloadLength + 4)
			{
				if (data != 0x03)
				{
					Reset();
					return FrameReceivedState.MissingTerminator;
				}
				Complete();
			}
			return FrameReceivedState.ValidData;
		}

		public static byte[] Encode(char id, string text)
		{
			var bytes = new List<byte> { 0x02, (byte)id, (byte)text.Length };
			bytes.AddRange(System.Text.Encoding.ASCII.GetBytes(text));
			bytes.Add(0x03);
			return bytes.ToArray();
		}
	}

	internal sealed class TestData : PublishableBase, IBasicReceivedData<TestFrame>
	{
		public TestData(TestFrame frame)
		{
			frame.Index = frame.PayloadStartIndex;
			Text = frame.GetStringValue(frame.PayloadLength);
			IsValid = frame.IsValid;
		}

		public string Text { get; private set; }
	}

	internal sealed class TestFactory : BasicReceivedDataFactoryBase<TestFrame, TestData>
	{
		public override event ProtectedEventHandler<TestData> DataReceived;

		public override void OnDataReceived(TestFrame data)
		{
			DataReceived.Publish(new TestData(data));
		}

		public override void Reset()
		{
		}

		public static BasicInputConverter<TestFrame, TestData> CreateConverter()
		{
			return new BasicInputConverter<TestFrame, TestData>(new TestFactory());
		}
	}

	[Collection("AuthorizationManager")]
	public class DeviceFrameworkTests
	{
		[Theory]
		[InlineData(ByteOrderType.BigEndian, 0x0102, 0x01020304)]
		[InlineData(ByteOrderType.LittleEndian, 0x0201, 0x04030201)]
		public void FrameReceivedDataReadsValuesInTheFrameOrder(ByteOrderType order, int expected16, int expected32)
		{
			var frame = new TestFrame(order);
			foreach (byte b in new byte[] { 1, 2, 1, 2, 3, 4 })
				frame.Add(b);
			frame.Index = 0;

			Assert.Equal((UInt16)expected16, frame.GetUInt16Value());
			Assert.Equal(expected32, frame.GetInt32Value());
			Assert.Equal(6, frame.Index);
		}

		[Fact]
		public void CopiedFrameKeepsItsIdAndPayload()
		{
			var frame = new TestFrame();
			foreach (byte b in TestFrame.Encode('A', "hi"))
				frame.Build(b);

			var copy = new TestFrame(frame);

			Assert.Equal((int)'A', copy.ID);
			Assert.Equal("hi", new TestData(copy).Text);
		}

		[Fact]
		public void InputHandlerBuildsFramesAndCountsUnknownBytes()
		{
			var converter = TestFactory.CreateConverter();
			var handler = new FrameInputHandler();
			var texts = new List<string>();
			var ids = new List<int>();
			int unknown = 0;
			converter.BasicDataReceived += data => texts.Add(((TestData)data).Text);
			converter.FrameDataReceived += frame => ids.Add(frame.ID);
			handler.UnknownDataReceived += count => unknown += count;
			handler.InstallConverter(converter);

			// Bytes are dropped until the handler is started.
			handler.OnConnectionDataReceived(0x55);
			handler.Start();
			var input = new List<byte> { 0x55, 0x66 };
			input.AddRange(TestFrame.Encode('A', "hi"));
			input.AddRange(new byte[] { 0x02, (byte)'B', 1, (byte)'x', 0x00 });
			input.AddRange(TestFrame.Encode('C', "ok"));
			foreach (byte b in input)
				handler.OnConnectionDataReceived(b);
			handler.Dispose();

			Assert.Equal(new[] { "hi", "ok" }, texts);
			Assert.Equal(new[] { (int)'A', (int)'C' }, ids);
			// The two leading bytes and the bad terminator are not part of any frame.
			Assert.Equal(3, unknown);
			Assert.Throws<InvalidOperationException>(() => { var h = new FrameInputHandler(); h.Start(); h.InstallConverter(converter); });
		}

		[Fact]
		public void FrameDeviceRefusesCreationUnlessAuthorized()
		{
			typeof(V2.AuthorizationManager).GetField("m_authorizationInfo", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

			Assert.Throws<AuthorizationException>(() => new DeviceDetector());
		}
	}
}
