/*
 * Builds and parses the framed packets exchanged with the service. A frame is the STX bytes 0xA0
 * 0xAF, a version byte that must be 2, a ushort payload length, a ushort packet ID, the payload,
 * then the ETX bytes 0xE0 0xEF, with multi-byte values in BitConverter's machine byte order.
 * ReadPacket is fed one received byte at a time and keeps its partial frame in instance fields, so
 * one instance serves one byte stream; the static CreatePacket builds outgoing frames. The static
 * Get helpers read fields from a payload while advancing a shared index, and the Write helpers
 * append the matching encodings to a stream.
 */
using System;
using System.IO;
using System.Text;
using Brimeto.Logging;
using System.Runtime.InteropServices;

namespace Brimeto.GNSSDirect.Internal
{
    /// <summary>
    /// Parses and frames messages.
    /// </summary>
    internal class PacketFramer : IDisposable
    {
        /// <summary>
        /// Byte offsets of the frame fields: the two STX bytes at 0, version at 2, length at 3 and
        /// 4, ID at 5 and 6, and payload from 7.
        /// </summary>
        private const int HeaderStartIndex = 0;
        private const int VersionStartIndex = 2;
        private const int LengthStartIndex = 3;
        private const int IDStartIndex = 5;
        private const int PayloadStartIndex = 7;
        private const byte FRAME_PACKET_STX1 = 0xA0;
        private const byte FRAME_PACKET_STX2 = 0xAF;
        private const byte FRAME_PACKET_ETX1 = 0xE0;
        private const byte FRAME_PACKET_ETX2 = 0xEF;

        /// <summary>
        /// Each state names the next byte ReadPacket expects; a mismatch in STX2, Version, ETX1 or
        /// ETX2 drops the frame and returns to STX1.
        /// </summary>
        private enum ParseState
        {
            STX1 = 0,
            STX2,
            Version,
            Length1,
            Length2,
            ID1,
            ID2,
            Payload,
            ETX1,
            ETX2,
        }

        private const byte CLIENT_PACKET_VERSION = 2;

        private ParseState _parseState;
        /// <summary>
        /// Holds the two bytes of the length or ID field until both have arrived; BitConverter then
        /// joins them, so 0xE8 followed by 0x03 gives 1000 on a little-endian machine.
        /// </summary>
        private byte[] _pendingBytes = new byte[2];
        private MemoryStream _payload = new MemoryStream();

        private byte _packetVersion;
        private ushort _expectedLength;
        private ushort _packetID;

        public PacketFramer()
        {
        }

        public ushort PacketID
        {
            get { return _packetID; }
        }

        public byte PacketVersion
        {
            get { return _packetVersion; }
        }

        /// <summary>
        /// Returns true only for the byte that completes ETX2, and only then writes packetID,
        /// packetVersion and packetData; on every other byte the ref arguments are left as they
        /// were.
        /// </summary>
        public bool ReadPacket(byte data, ref ushort packetID, ref byte packetVersion, ref byte[] packetData)
        {
            var isPacketAvailable = false;

            switch (_parseState)
            {
                case ParseState.STX1:
                    // Cleared on every byte seen while hunting for STX1, so leftovers of a dropped
                    // frame never reach the next one.
                    _payload.SetLength(0); // Reset on invalid packet
                    if (FRAME_PACKET_STX1 == data)
                    {
                        _parseState = ParseState.STX2;
                    }
                    break;
                case ParseState.STX2:
                    if (FRAME_PACKET_STX2 == data)
                    {
                        _parseState = ParseState.Version;
                    }
                    else
                    {
                        // The byte that failed as STX2 is not retested as STX1; hunting resumes
                        // with the next byte.
                        _parseState = ParseState.STX1;
                        Log.Instance(typeof(ParseState)).Debug("[PacketFrame] Missing STX2.");
                    }
                    break;
                case ParseState.Version:
                    _packetVersion = data;
                    if (_packetVersion == CLIENT_PACKET_VERSION)
                    {
                        _parseState = ParseState.Length1;
                    }
                    else
                    {
                        _payload.SetLength(0); // Reset on invalid packet
                        _parseState = ParseState.STX1;
                        Log.Instance(typeof(ParseState)).Debug("[PacketFrame] Packet frame version does not match client packet frame version - packet rejected.");
                    }
                    break;
                case ParseState.Length1:
                    _pendingBytes[0] = data;
                    _parseState = ParseState.Length2;
                    break;
                case ParseState.Length2:
                    _pendingBytes[1] = data;
                    _expectedLength = BitConverter.ToUInt16(_pendingBytes, 0);
                    _parseState = ParseState.ID1;
                    break;
                case ParseState.ID1:
                    _pendingBytes[0] = data;
                    _parseState = ParseState.ID2;
                    break;
                case ParseState.ID2:
                    _pendingBytes[1] = data;
                    _packetID = BitConverter.ToUInt16(_pendingBytes, 0);
                    // A zero length skips the Payload state; the payload stream was already
                    // emptied in STX1, so the packet is delivered with an empty array.
                    if (_expectedLength > 0) 
                    { 
                        _payload.SetLength(0); // Reset prior payload
                        _parseState = ParseState.Payload; 
                    }
                    else 
                    { 
                        _parseState = ParseState.ETX1; 
                    }
                    break;
                case ParseState.Payload:
                    _payload.WriteByte(data);
                    // The payload ends by count alone, so bytes equal to the STX or ETX markers
                    // inside it are stored as data; with a length of 3, the third stored byte
                    // moves on to ETX1.
                    if (_payload.Length == _expectedLength) { _parseState = ParseState.ETX1; }
                    break;
                case ParseState.ETX1:
                    if (FRAME_PACKET_ETX1 == data) { _parseState = ParseState.ETX2; }
                    else
                    {
                        _payload.SetLength(0); // Reset on invalid packet
                        _parseState = ParseState.STX1;
                        Log.Instance(typeof(ParseState)).Debug("[PacketFrame] Missing ETX1.");
                    }
                    break;
                case ParseState.ETX2:
                    // On a matching ETX2, ToArray gives the caller its own copy of the payload, so
                    // clearing _payload for the next frame leaves the delivered array intact.
                    if (FRAME_PACKET_ETX2 == data)
                    {
                        // Packet framed, check payload.
                        packetData = (_payload != null) ? _payload.ToArray() : null;
                        packetID = PacketID;
                        packetVersion = _packetVersion;
                        isPacketAvailable = true;
                        _parseState = ParseState.STX1;
                    }
                    else
                    {
                        _payload.SetLength(0); // Reset on invalid packet
                        _parseState = ParseState.STX1;
                        Log.Instance(typeof(ParseState)).Debug("[PacketFrame] Missing ETX2.");
                    }
                    break;
            }

            return isPacketAvailable;
        }

        public static void AddHeader(Stream stream)
        {
            Write(stream, FRAME_PACKET_STX1);
            Write(stream, FRAME_PACKET_STX2);
        }

        public static void AddFooter(Stream stream)
        {
            Write(stream, FRAME_PACKET_ETX1);
            Write(stream, FRAME_PACKET_ETX2);
        }

        /// <summary>
        /// Builds one complete frame: for id 1000 and payload {0x01, 0x02} on a little-endian
        /// machine the result is A0 AF 02 02 00 E8 03 01 02 E0 EF, and a null or empty payload
        /// gives the 9 bytes A0 AF 02 00 00 E8 03 E0 EF. Any exception is logged and null is
        /// returned, so callers must check for null.
        /// </summary>
        public static byte[] CreatePacket(ushort id, byte[] payload)
        {
            byte[] packet = null;
            try
            {
                using (var packetStream = new MemoryStream())
                {
                    AddHeader(packetStream);
                    Write(packetStream, CLIENT_PACKET_VERSION);
                    // The length field is the payload's byte count cast to ushort, or 0 when
                    // payload is null.
                    Write(packetStream, BitConverter.GetBytes((ushort)((null == payload) ? 0 : payload.Length)));
                    Write(packetStream, BitConverter.GetBytes(id));
                    if (null != payload && payload.Length > 0)
                    {
                        Write(packetStream, payload);
                    }
                    AddFooter(packetStream);
                    packet = packetStream.ToArray();
                }
            }
            catch (Exception ex)
            {
                Log.Instance(typeof(PacketFramer)).Error(ex.Message, ex);
            }

            return packet;
        }

        #region Conversion

        /// <summary>
        /// Each Get helper reads at index and advances it by the field's size, so successive calls
        /// walk a payload in the order the sender wrote it; GetByte, GetBytes and the
        /// BitConverter-based reads throw if data is too short, leaving index unchanged.
        /// </summary>
        public static byte GetByte(byte[] data, ref int index)
        {
            byte value = data[index];
            index += 1;

            return value;
        }

        public static byte[] GetBytes(byte[] data, ref int index, int length)
        {
            byte[] value = new byte[length];
            Array.Copy(data, index, value, 0, length);

            index += length;

            return value;
        }

        public static bool GetBool(byte[] data, ref int index)
        {
            bool value = BitConverter.ToBoolean(data, index);
            index += BitConverter.GetBytes(value).Length;

            return value;
        }

        public static short GetInt16(byte[] data, ref int index)
        {
            short value = BitConverter.ToInt16(data, index);
            index += BitConverter.GetBytes(value).Length;

            return value;
        }

        public static ushort GetUInt16(byte[] data, ref int index)
        {
            ushort value = BitConverter.ToUInt16(data, index);
            index += BitConverter.GetBytes(value).Length;

            return value;
        }

        public static int GetInt32(byte[] data, ref int index)
        {
            int value = BitConverter.ToInt32(data, index);
            index += BitConverter.GetBytes(value).Length;

            return value;
        }

        public static uint GetUInt32(byte[] data, ref int index)
        {
            uint value = BitConverter.ToUInt32(data, index);
            index += BitConverter.GetBytes(value).Length;

            return value;
        }

        public static long GetInt64(byte[] data, ref int index)
        {
            long value = BitConverter.ToInt64(data, index);
            index += BitConverter.GetBytes(value).Length;

            return value;
        }

        public static ulong GetUInt64(byte[] data, ref int index)
        {
            ulong value = BitConverter.ToUInt64(data, index);
            index += BitConverter.GetBytes(value).Length;

            return value;
        }

        public static float GetFloat(byte[] data, ref int index)
        {
            float value = BitConverter.ToSingle(data, index);
            index += BitConverter.GetBytes(value).Length;

            return value;
        }

        public static double GetDouble(byte[] data, ref int index)
        {
            double value = BitConverter.ToDouble(data, index);
            index += BitConverter.GetBytes(value).Length;

            return value;
        }

        /// <summary>
        /// Reads a ushort byte count, then that many UTF-8 bytes: 03 00 61 62 63 gives "abc" and
        /// advances index by 5. A count of 0 yields null, not an empty string. Exceptions are
        /// logged and null is returned; if the count was read but the text ran past the data, index
        /// has already moved past the count.
        /// </summary>
        public static string GetString(byte[] data, ref int index)
        {
            string value = null;

            try
            {
                ushort length = BitConverter.ToUInt16(data, index);
                index += BitConverter.GetBytes(length).Length;

                if (length > 0)
                {
                    value = Encoding.UTF8.GetString(data, index, length);
                }
                index += length;
            }
            catch (Exception ex)
            {
                Log.Instance(typeof(PacketFramer)).Error(ex.Message, ex);
            }

            return value;
        }

        /// <summary>
        /// Copies 16 bytes into the Guid constructor, which takes its first three groups in
        /// little-endian order; when there are too few bytes the error is logged, index is not
        /// advanced and the initial value is returned.
        /// </summary>
        public static Guid GetGuid(byte[] data, ref int index)
        {
            Guid value = Guid.Empty;

            try
            {
                byte[] bytes = new byte[16];
                Array.Copy(data, index, bytes, 0, 16);
                value = new Guid(bytes);

                index += bytes.Length;
                bytes = null;
            }
            catch (Exception ex)
            {
                Log.Instance(typeof(PacketFramer)).Error(ex.Message, ex);
            }

            return value;
        }

        public static void Write(Stream stream, byte data)
        {
            if (null == stream) { return; }

            byte[] bytes = new byte[1];
            bytes[0] = data;
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Writes the ushort UTF-8 byte count before the bytes, matching GetString: "é" is written
        /// as 02 00 C3 A9. Null and empty both produce only 00 00, which GetString reads back as
        /// null.
        /// </summary>
        public static void Write(Stream stream, string data)
        {
            if (null == stream) { return; }

            int length = 0;
            byte[] bytes = null;
            byte[] lengthBytes = null;
            if (!string.IsNullOrEmpty(data))
            {
                bytes = Encoding.UTF8.GetBytes(data);
                length = bytes.Length;
            }
            lengthBytes = BitConverter.GetBytes((ushort)length);

            stream.Write(lengthBytes, 0, lengthBytes.Length);
            if (0 != length) { stream.Write(bytes, 0, bytes.Length); }
        }

        /// <summary>
        /// Writes the raw bytes with no length prefix; null or empty data writes nothing.
        /// </summary>
        public static void Write(Stream stream, byte[] data)
        {
            if (null == stream || null == data || 0 == data.Length) { return; }
            stream.Write(data, 0, data.Length);
        }

        #endregion Conversion

        #region IDisposable Members

        /// <summary>
        /// Releases resources before the connection is recycled.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Releases resources before the connection is recycled.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Disposes the payload stream and nulls it; ReadPacket writes into that stream, so the
            // instance should not be fed bytes after Dispose.
            if (disposing)
            {
                if (null != _payload)
                {
                    _payload.Dispose();
                    _payload = null;
                }
            }
        }

        #endregion IDisposable Members
    }
}
