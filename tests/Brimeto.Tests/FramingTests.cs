using System;
using System.IO;
using System.Text;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Core.Framing;
using Xunit;

namespace Brimeto.Tests
{
	public class FramingTests
	{
		[Fact]
		public void ChecksumsMatchKnownUbxAndNmeaValues()
		{
			// UBX CFG-MSG B5 62 06 01 03 00 F0 01 00 carries the checksum FB 11 (from class on).
			byte[] ubx = { 0xB5, 0x62, 0x06, 0x01, 0x03, 0x00, 0xF0, 0x01, 0x00 };
			Assert.Equal(0xFB11, Checksums.RFC1145(ubx, 2, ubx.Length - 2));

			byte[] gga = Encoding.ASCII.GetBytes("GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,");
			Assert.Equal(0x47, Checksums.SimpleXORByte(gga));
		}

		[Theory]
		[InlineData(ByteOrderType.LittleEndian, new byte[] { 0x02, 0x01 })]
		[InlineData(ByteOrderType.BigEndian, new byte[] { 0x01, 0x02 })]
		public void FrameAccessorWritesAndReadsBackInTheFrameOrder(ByteOrderType order, byte[] first)
		{
			var frame = new FrameData(order);
			frame.Add((UInt16)0x0102);
			frame.Add((UInt32)0xDEADBEEF);
			frame.Add((Int16)(-2));
			frame.Add(12.5);
			// A 6-byte signed value, -3, in the other order.
			frame.Add(order == ByteOrderType.BigEndian ? new byte[] { 0xFD, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF } : new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFD }, 0, 6);

			Assert.Equal(first, new[] { frame.Store[0], frame.Store[1] });
			Assert.Equal(2 + 4 + 2 + 8 + 6, frame.Count);

			frame.Index = 0;
			Assert.Equal(0x0102, frame.GetUInt16Value());
			Assert.Equal(0xDEADBEEF, frame.GetUInt32Value());
			Assert.Equal(-2, frame.GetInt16Value());
			Assert.Equal(12.5, frame.GetDoubleValue());
			frame.GetValue(out long six, 6, order == ByteOrderType.BigEndian ? ByteOrderType.LittleEndian : ByteOrderType.BigEndian);
			Assert.Equal(-3, six);
			Assert.Equal(frame.Count, frame.Index);
		}

		[Fact]
		public void ByteAccessorReadsWhatStreamAccessorWroteMovingTheIndex()
		{
			var stream = new MemoryStream();
			stream.Write((byte)7);
			stream.WriteTwoByteCount("tcp://127.0.0.1:0");
			stream.WriteTwoByteCount("");
			stream.Write(-42L);
			stream.Write(new Guid("0f8fad5b-d9cb-469f-a165-70867728950e"));
			byte[] data = stream.ToArray();

			int index = 0;
			Assert.Equal(7, data.GetByte(ref index));
			Assert.Equal("tcp://127.0.0.1:0", ByteAccessor.GetStringTwoByteCount(data, ref index));
			Assert.Null(ByteAccessor.GetStringTwoByteCount(data, ref index));
			Assert.Equal(-42L, ByteAccessor.GetInt64(data, ref index));
			Assert.Equal(new Guid("0f8fad5b-d9cb-469f-a165-70867728950e"), ByteAccessor.GetGuid(data, ref index));
			Assert.Equal(data.Length, index);
			Assert.ThrowsAny<ArgumentException>(() => ByteAccessor.GetUInt16(data, ref index));
		}
	}
}
