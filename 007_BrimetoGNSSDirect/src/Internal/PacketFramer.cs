/*
 * Encodes packets into frames and decodes a byte stream back into them one byte at a time. A frame
 * is STX1, STX2, a version byte that must equal CLIENT_PACKET_VERSION, a two-byte payload length,
 * a two-byte packet id, the payload, then ETX1 and ETX2, with multi-byte fields in BitConverter's
 * machine byte order. ReadPacket keeps its progress in instance fields between calls, so one
 * instance serves one byte stream. The static Get helpers decode payload fields by advancing a
 * shared index, and the Write helpers encode fields in the matching layout.
 */
using System;
using System.IO;
using System.Text;

namespace Brimeto.GNSSDirect.Internal
{
    internal class PacketFramer : IDisposable
    {
        // Frame Parse State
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
            ETX2
        }

        // Constants
        private const int HeaderStartIndex = 0;
        /// <summary>
        /// Frame offsets: markers at 0 and 1, version at 2, length at 3 and 4, id at 5 and 6,
        /// payload from 7, so a frame is 9 bytes plus the payload.
        /// </summary>
        private const int VersionStartIndex = 2;
        private const int LengthStartIndex = 3;
        private const int IDStartIndex = 5;
        private const int PayloadStartIndex = 7;

        private const byte FRAME_PACKET_STX1 = 0xA0;
        private const byte FRAME_PACKET_STX2 = 0xAF;
        private const byte FRAME_PACKET_ETX1 = 0xE0;
        private const byte FRAME_PACKET_ETX2 = 0xEF;
        /// <summary>
        /// CreatePacket always writes this version and ReadPacket accepts no other; a frame with a
        /// different version byte is discarded.
        /// </summary>
        private const byte CLIENT_PACKET_VERSION = 2;

        // Locals
        private ParseState _parseState = ParseState.STX1;
        /// <summary>
        /// Assigned before the version check, so PacketVersion also reports a rejected version byte
        /// until the next version byte arrives.
        /// </summary>
        private byte _packetVersion = 0;
        private ushort _expectedLength = 0;
        /// <summary>
        /// Kept after a frame completes or is dropped, so PacketID shows the last id parsed, which
        /// may belong to a discarded frame.
        /// </summary>
        private ushort _packetID = 0;
        /// <summary>
        /// Scratch pair reused for the length and id fields; this works because the length is
        /// converted at Length2 before ID1 overwrites the first byte.
        /// </summary>
        private byte[] _pendingBytes = new byte[2];
        /// <summary>
        /// Collects payload bytes across calls; Dispose nulls it, so ReadPacket must not be called
        /// after Dispose.
        /// </summary>
        private MemoryStream _payload = new MemoryStream();

        // Properties
        public ushort PacketID
        {
            get
            {
                return _packetID;
            }
        }

        public byte PacketVersion
        {
            get
            {
                return _packetVersion;
            }
        }

        /// <summary>
        /// Feeds one received byte to the parser and returns true only when that byte is the ETX2
        /// ending a valid frame; only then are packetID, packetVersion and packetData assigned, and
        /// otherwise the ref arguments keep their values. Example on a little-endian machine: STX1,
        /// STX2, 2, 3, 0, two id bytes, three payload bytes, ETX1, ETX2 return false for the first
        /// eleven bytes and true on the twelfth, with a 3-byte packetData.
        /// </summary>
        public bool ReadPacket(byte data, ref ushort packetID, ref byte packetVersion, ref byte[] packetData)
        {
            bool retVal = false;
            switch (_parseState)
            {
                case ParseState.STX1:
                    // Cleared on every byte while waiting for a start marker, dropping leftovers
                    // from an aborted frame; bytes other than STX1 are skipped without logging.
                    _payload.SetLength(0);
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
                        _parseState = ParseState.STX1;
                        Brimeto.Logging.Log.Instance(typeof(ParseState)).Debug("[PacketFrame] Missing STX2.");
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
                        // After a rejection the rest of that frame is skipped byte by byte in STX1
                        // until a start marker pair appears, and that pair can come from bytes
                        // inside its payload.
                        _payload.SetLength(0);
                        _parseState = ParseState.STX1;
                        Brimeto.Logging.Log.Instance(typeof(ParseState)).Debug("[PacketFrame] Packet frame version does not match client packet frame version - packet rejected.");
                    }
                    break;
                case ParseState.Length1:
                    _pendingBytes[0] = data;
                    _parseState = ParseState.Length2;
                    break;
                case ParseState.Length2:
                    _pendingBytes[1] = data;
                    // BitConverter reads in machine byte order; on a little-endian machine length
                    // bytes 16, 0 give 16, and 0, 1 give 256.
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
                    // With a zero length no payload bytes are expected, so the very next byte must
                    // be ETX1.
                    if (_expectedLength > 0)
                    {
                        _payload.SetLength(0);
                        _parseState = ParseState.Payload;
                    }
                    else
                    {
                        _parseState = ParseState.ETX1;
                    }
                    break;
                case ParseState.Payload:
                    _payload.WriteByte(data);
                    // Checked after every write, so Payload consumes exactly _expectedLength
                    // bytes; bytes equal to marker values are taken as data here.
                    if (_payload.Length == _expectedLength)
                    {
                        _parseState = ParseState.ETX1;
                    }
                    break;
                case ParseState.ETX1:
                    if (FRAME_PACKET_ETX1 == data)
                    {
                        _parseState = ParseState.ETX2;
                    }
                    else
                    {
                        // A wrong footer byte drops the whole frame, and its payload is cleared,
                        // so nothing is returned for it.
                        _payload.SetLength(0);
                        _parseState = ParseState.STX1;
                        Brimeto.Logging.Log.Instance(typeof(ParseState)).Debug("[PacketFrame] Missing ETX1.");
                    }
                    break;
                case ParseState.ETX2:
                    if (FRAME_PACKET_ETX2 == data)
                    {
                        // ToArray returns a new array, so packetData stays intact when the buffer
                        // is reused for the next frame.
                        packetData = _payload == null ? null : _payload.ToArray();
                        packetID = PacketID;
                        packetVersion = _packetVersion;
                        retVal = true;
                        _parseState = ParseState.STX1;
                    }
                    else
                    {
                        _payload.SetLength(0);
                        _parseState = ParseState.STX1;
                        Brimeto.Logging.Log.Instance(typeof(ParseState)).Debug("[PacketFrame] Missing ETX2.");
                    }
                    break;
            }

            return retVal;
        }

        public static void AddHeader(Stream stream)
        {
            Write( stream, FRAME_PACKET_STX1 );
            Write( stream, FRAME_PACKET_STX2 );
        }

        public static void AddFooter(Stream stream)
        {
            Write( stream, FRAME_PACKET_ETX1 );
            Write( stream, FRAME_PACKET_ETX2 );
        }

        /// <summary>
        /// Builds a whole frame for id and payload, or logs and returns null if writing throws, so
        /// callers must check for null. A null or empty payload writes length 0 and yields a 9-byte
        /// frame. Example: id 1000 with a 4-byte payload gives 13 bytes: two markers, version,
        /// length 4, id, the 4 payload bytes, two markers. For payloads over 65535 bytes the length
        /// field keeps only the low 16 bits of the size, while every payload byte is still written.
        /// </summary>
        public static byte[] CreatePacket(ushort id, byte[] payload)
        {
            byte[] retVal = null;
            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    //
                    // Header
                    //
                    AddHeader(stream);

                    //
                    // Version
                    //
                    Write(stream, CLIENT_PACKET_VERSION);

                    //
                    // Length of the payload
                    //
                    Write(stream, BitConverter.GetBytes((ushort)( payload == null ? 0 : payload.Length ) ));

                    //
                    // Packet ID
                    //
                    Write(stream, BitConverter.GetBytes(id));

                    //
                    // Payload
                    //
                    if (null != payload && payload.Length > 0)
                    {
                            Write(stream, payload);
                    }

                    //
                    // Footer
                    //
                    AddFooter(stream);
                    retVal = stream.ToArray();
                }
            }
            catch (Exception e)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketFramer)).Error(e.Message, e);
            }

            return retVal;
        }

        //
        // Read data helper
        //
        public static byte GetByte(byte[] data, ref int index)
        {
            // Each Get helper reads at index and advances it by the bytes it consumed, so a
            // payload is decoded by calling them in the order its fields were written, sharing one
            // index variable. On a short array they throw and leave index unchanged, except
            // GetString and GetGuid, which log and return a default.
            byte retVal = data[index];
            index += (int)sizeof(byte);
            return retVal;
        }
        //
        // Read data helper
        //
        public static byte[] GetBytes(byte[] data, ref int index, int length)
        {
            // A negative length, or one that runs past the end, throws before index moves.
            byte[] retVal = new byte[length];
            Array.Copy(data, index, retVal, 0, length);
            index += (int)length;
            return retVal;
        }

        //
        // Read data helper
        //
        public static bool GetBool(byte[] data, ref int index)
        {
            // Consumes one byte; BitConverter.ToBoolean returns true for any nonzero byte.
            bool retVal = BitConverter.ToBoolean(data, index);
            index += (int)sizeof(bool);
            return retVal;
        }

        //
        // Read data helper
        //
        public static short GetInt16(byte[] data, ref int index)
        {
            short retVal = BitConverter.ToInt16(data, index);
            index += (int)sizeof(short);
            return retVal;
        }


        //
        // Read data helper
        //
        public static ushort GetUInt16(byte[] data, ref int index)
        {
            ushort retVal = BitConverter.ToUInt16(data, index);
            index += (int)sizeof(ushort);
            return retVal;
        }


        //
        // Read data helper
        //
        public static int GetInt32(byte[] data, ref int index)
        {
            // Example: at index 4 this reads bytes 4 to 7 and leaves index at 8.
            int retVal = BitConverter.ToInt32(data, index);
            index += (int)sizeof(int);
            return retVal;
        }

        //
        // Read data helper
        //
        public static uint GetUInt32(byte[] data, ref int index)
        {
            uint retVal = BitConverter.ToUInt32(data, index);
            index += (int)sizeof(uint);
            return retVal;
        }

        //
        // Read data helper
        //
        public static long GetInt64(byte[] data, ref int index)
        {
            long retVal = BitConverter.ToInt64(data, index);
            index += (int)sizeof(long);
            return retVal;
        }

        //
        // Read data helper
        //
        public static ulong GetUInt64(byte[] data, ref int index)
        {
            ulong retVal = BitConverter.ToUInt64(data, index);
            index += (int)sizeof(ulong);
            return retVal;
        }

        //
        // Read data helper
        //
        public static float GetFloat(byte[] data, ref int index)
        {
            float retVal = BitConverter.ToSingle(data, index);
            index += (int)sizeof(float);
            return retVal;
        }

        //
        // Read data helper
        //
        public static double GetDouble(byte[] data, ref int index)
        {
            double retVal = BitConverter.ToDouble(data, index);
            index += (int)sizeof(double);
            return retVal;
        }

        //
        // Read data helper
        //
        public static string GetString(byte[] data, ref int index)
        {
            // Reads a two-byte length followed by that many UTF-8 bytes, the layout Write(string)
            // produces. A zero length returns null, not an empty string. Example on a
            // little-endian machine: bytes 3, 0 and the UTF-8 bytes of abc, read from index 0,
            // give abc and leave index at 5.
            string retVal = null;
            try
            {
                ushort length = System.BitConverter.ToUInt16(data, index);
                index += sizeof(ushort);

                if (length > 0)
                {
                    //
                    // Data
                    //
                    retVal = System.Text.Encoding.UTF8.GetString(data, index, length);
                }

                // Reached only if decoding succeeded; if decoding throws, index has moved past the
                // length field but not past the string, and null is returned.
                index += length;
            }
            catch (Exception e)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketFramer)).Error(e.Message, e);
            }
            return retVal;
        }


        //
        // Read data helper
        //
        public static System.Guid GetGuid(byte[] data, ref int index)
        {
            // With fewer than 16 bytes left, Array.Copy throws before index moves, so this logs
            // and returns Guid.Empty.
            System.Guid retVal = System.Guid.Empty;
            try
            {
                //
                // Data
                //
                var bytes = new byte[16];
                Array.Copy(data, index, bytes, 0, 16);
                retVal = new Guid(bytes);
                index += bytes.Length;
                bytes = null;
            }
            catch (Exception e)
            {
                Brimeto.Logging.Log.Instance(typeof(PacketFramer)).Error(e.Message, e);
            }
            return retVal;
        }



        //
        // Write data helper
        //
        public static void Write(Stream stream, byte data)
        {
            // A null stream makes each Write helper return without writing.
            if (stream == null)
                return;

            byte[] bytes = new byte[] { data };
            stream.Write(bytes, 0, bytes.Length);
        }
        //
        // Write data helper
        //
        public static void Write(Stream stream, string data)
        {
            // Writes a two-byte length and then the UTF-8 bytes, which GetString reads back. Null
            // and empty strings both write only a zero length, so both read back as null. The
            // length counts encoded bytes, not characters, and above 65535 only its low 16 bits
            // are kept.
            if (stream == null)
                return;

            int length = 0;
            byte[] bytes = null;
            byte[] l = null;

            //
            // Length
            //
            if (!string.IsNullOrEmpty(data))
            {
                bytes = Encoding.UTF8.GetBytes(data);
                length = bytes.Length;
            }

            l = BitConverter.GetBytes((ushort)length);
            stream.Write(l, 0, l.Length);

            //
            // Data
            //
            if (length != 0)
            {
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        //
        // Write data helper
        //
        public static void Write(Stream stream, byte[] data)
        {
            // Writes raw bytes with no length prefix, unlike Write(string); null or empty data
            // writes nothing.
            if (stream == null || data == null || data.Length == 0)
                return;

            stream.Write(data, 0, data.Length);
        }

        public void Dispose()
        {
            Dispose( true );
        }

        protected virtual void Dispose( bool disposing )
        {
            if( disposing && _payload != null )
            {
                _payload.Dispose();
                _payload = null;
            }
        }
    }
}
