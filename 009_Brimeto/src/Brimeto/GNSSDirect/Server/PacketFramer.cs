/*
 * Frames and unframes packets on a byte stream, where a frame is a two-byte start marker, a
 * version byte, a two-byte payload length, a two-byte id, the payload and a two-byte end marker.
 * CreatePacket builds a whole frame in memory. ReadPacket is fed received bytes one at a time and
 * runs a state machine that keeps the partial frame in instance fields between calls.
 */
using System;
using System.IO;
using Brimeto.Logging;
using Brimeto.PacificBay.Core;
using System.Diagnostics;

namespace Brimeto.GNSSDirect.Server
{
    #region PacketFramer
    public class PacketFramer : IDisposable
    {
        /// <summary>
        /// Each state names the byte ReadPacket expects next, in the same order as the fields on
        /// the wire.
        /// </summary>
        enum ParseState
        {
            STX1,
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

        private ParseState m_State;
        /// <summary>
        /// Latched from the first version byte seen, with zero meaning nothing is latched yet; any
        /// later frame with a different version is dropped.
        /// </summary>
        private byte m_Version;
        /// <summary>
        /// Scratch pair reused for both the length bytes and the id bytes, so each field is
        /// converted before the next one overwrites it.
        /// </summary>
        private byte[] m_ParseLength = new byte[2];
        private ushort m_Length;
        /// <summary>
        /// Holds the payload of the frame in progress and is cleared whenever a frame starts or is
        /// rejected.
        /// </summary>
        private MemoryStream m_textBuffer = new MemoryStream();
        private ushort m_id;

        private const byte STX1 = 0xA0;
        private const byte STX2 = 0xAF;
        private const byte ETX1 = 0xE0;
        private const byte ETX2 = 0xEF;

        public ushort PacketID
        {
            get { return m_id; }
        }

        public byte PacketVersion
        {
            get { return m_Version; }
        }

        /// <summary>
        /// Call once per received byte, in order. Returns true only on the byte that completes a
        /// valid frame, and only then writes packetID, packetVersion and packetData; every other
        /// call leaves them untouched. A bad marker or version drops the partial frame and goes
        /// back to waiting for STX1.
        /// </summary>
        public bool ReadPacket(byte data, ref ushort packetID, ref byte packetVersion, ref byte[] packetData)
        {
            bool result = false;

            switch (m_State)
            {
                case ParseState.STX1:
                    // Any byte other than STX1 is discarded here, which is how the parser
                    // resynchronises after noise.
                    m_textBuffer.SetLength(0);
                    if (data == STX1)
                    {
                        m_State = ParseState.STX2;
                    }
                    break;
                case ParseState.STX2:
                    if (data == STX2)
                    {
                        m_State = ParseState.Version;
                    }
                    else
                    {
                        m_State = ParseState.STX1;
                        Log.Instance(typeof(ParseState)).Debug("No header in packet");
                    }
                    break;
                case ParseState.Version:
                    // For example, if the first frame carries version 2, a later frame carrying
                    // version 3 is rejected at this byte.
                    if (m_Version == 0)
                    {
                        m_Version = data;
                    }
                    if (m_Version != data)
                    {
                        m_textBuffer.SetLength(0);
                        m_State = ParseState.STX1;
                        Log.Instance(typeof(ParseState)).Debug("Wrong protocol version");
                    }
                    else
                    {
                        m_State = ParseState.Length1;
                    }
                    break;
                case ParseState.Length1:
                    m_ParseLength[0] = data;
                    m_State = ParseState.Length2;
                    break;
                case ParseState.Length2:
                    m_ParseLength[1] = data;
                    // BitConverter uses the host's byte order, so on a little-endian host the
                    // bytes 0x05, 0x00 give a length of 5.
                    m_Length = BitConverter.ToUInt16(m_ParseLength, 0);
                    m_State = ParseState.ID1;
                    break;
                case ParseState.ID1:
                    m_ParseLength[0] = data;
                    m_State = ParseState.ID2;
                    break;
                case ParseState.ID2:
                    m_ParseLength[1] = data;
                    m_id = BitConverter.ToUInt16(m_ParseLength, 0);

                    // A zero length goes straight to ETX1, because Payload appends a byte before
                    // checking and could never match a length of 0.
                    if (m_Length > 0)
                    {
                        m_textBuffer.SetLength(0);
                        m_State = ParseState.Payload;
                    }
                    else
                    {
                        m_State = ParseState.ETX1;
                    }
                    break;
                case ParseState.Payload:
                    m_textBuffer.WriteByte(data);
                    // The payload ends by count alone, so marker byte values inside it are taken
                    // as data.
                    if (m_textBuffer.Length == m_Length)
                    {
                        m_State = ParseState.ETX1;
                    }
                    break;
                case ParseState.ETX1:
                    if (data == ETX1)
                    {
                        m_State = ParseState.ETX2;
                    }
                    else
                    {
                        m_textBuffer.SetLength(0);
                        m_State = ParseState.STX1;
                        Log.Instance(typeof(ParseState)).Debug("No message terminator");
                    }
                    break;
                case ParseState.ETX2:
                    if (data == ETX2)
                    {
                        // ToArray returns a copy, so the caller's array stays valid when the
                        // buffer is cleared for the next frame.
                        packetData = (m_textBuffer != null) ? m_textBuffer.ToArray() : null;
                        packetID   = PacketID;
                        packetVersion = m_Version;
                        result = true;
                        m_State = ParseState.STX1;
                    }
                    else
                    {
                        m_textBuffer.SetLength(0);
                        m_State = ParseState.STX1;
                        Log.Instance(typeof(ParseState)).Debug("No message terminator");
                    }
                    break;

                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Writes the two start-marker bytes that ReadPacket waits for.
        /// </summary>
        public static void AddHeader(Stream stream)
        {
            stream.Write(STX1);
            stream.Write(STX2);
        }

        public static void AddFooter(Stream stream)
        {
            stream.Write(ETX1);
            stream.Write(ETX2);
        }

        /// <summary>
        /// Writes the fields in the order ReadPacket reads them, sending a null payload as length 0
        /// with no payload bytes. An exception while writing is logged and null is returned
        /// instead.
        /// </summary>
        public static byte[] CreatePacket(ushort id, byte packetVersion, byte[] payload)
        {
            // Zero is rejected because the parser treats version zero as not yet latched.
            if (packetVersion == 0)
            {
                throw new ArgumentException("Packet version cannot be 0");
            }

            byte[] packet = null;

            try
            {
                MemoryStream memStream = new System.IO.MemoryStream();

                AddHeader(memStream);

                memStream.Write(packetVersion);
                memStream.Write((payload == null) ? (ushort)0 : (ushort)payload.Length);
                memStream.Write(id);

                if ((payload != null) && (payload.Length > 0))
                {
                    memStream.Write(payload);
                }

                AddFooter(memStream);

                packet = memStream.ToArray();
            }
            catch (Exception ex)
            {
                Log.Instance(typeof(PacketFramer)).Error(ex.Message, ex);
            }
            return packet;
        }

        public static byte[] CreatePacket(ushort id, byte packetVersion)
        {
            return CreatePacket(id, packetVersion, null);
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Releases and nulls the payload buffer, which ReadPacket uses on every frame, so
        /// ReadPacket should not be called afterwards.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_textBuffer != null)
                {
                    m_textBuffer.Dispose();
                    m_textBuffer = null;
                }
            }
        }

        #endregion
    }
    #endregion
}
