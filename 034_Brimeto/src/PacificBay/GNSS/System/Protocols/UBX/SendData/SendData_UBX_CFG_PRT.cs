/*
 * Builds outgoing UBX port configuration frames in one of three forms chosen by the constructor:
 * an empty poll, a poll naming one port, or a full configuration. Each constructor records an
 * Action and the fields that form needs. BuildFrame later switches on that Action to write the
 * payload between Initialise and Complete. For Configure, the port ID selects the layout of the
 * middle section: UART ports get a combined mode word and a baud rate, while the other ports get
 * zeros there. Each listed port then has the input and output protocol masks and two zero words
 * appended.
 */
using System;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Core.Framing;

namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX.SendData
{
    // Poll Port Configuration                 : CFG-PRT - 0x06 0x00
    // Port Configuration for UART             : CFG-PRT - 0x06 0x00
    // Port Configuration for USB              : CFG-PRT - 0x06 0x00
    // Port Configuration for SPI              : CFG-PRT - 0x06 0x00
    // Port Configuration for DDC              : CFG-PRT - 0x06 0x00
    // Poll Port Configuration for one I/O PORT: CFG-PRT - 0x06 0x00

    internal sealed class SendData_UBX_CFG_PRT : UBXSendDataBase
    {
        /// <summary>
        /// None and DDC share the value zero, so a port byte of zero matches the case labelled
        /// PortID.None in BuildFrame, which therefore also serves DDC.
        /// </summary>
        public enum PortID : byte
        {
            None = 0x00,
            DDC = 0x00,
            UART1 = 0x01,
            UART2 = 0x02,
            USB = 0x03,
            SPI = 0x04
        }
        
        /// <summary>
        /// These values sit in bits 6 and 7 of the mode word, with Eight being 0x00C0. Five shares
        /// zero with None.
        /// </summary>
        [Flags]
        public enum DataSize : ushort
        {
            None = 0x0000,
            Five = 0x0000,
            Six = 0x0040,
            Seven = 0x0080,
            Eight = 0x00c0,
        }
        
        /// <summary>
        /// ParityEven is zero, so it cannot be told apart from None once it is in the mode word.
        /// </summary>
        [Flags]
        public enum Parity : ushort
        {
            None = 0x0000,
            ParityEven = 0x0000,
            ParityOdd = 0x0200,
            ParityNone = 0x0800
        }

        /// <summary>
        /// One is zero, which is why the defaults constructor can store a literal 0 for one stop
        /// bit.
        /// </summary>
        [Flags]
        public enum StopBits : ushort
        {
            None = 0x0000,
            One = 0x0000,
            OnePointFive = 0x1000,
            Two = 0x2000
        }

        /// <summary>
        /// These are masks for the protocol words. For example, UBX | NMEA is 0x03. The
        /// constructors take ushort, so cast the combined value before passing it.
        /// </summary>
        [Flags]
        public enum Protocols : byte
        {
            None = 0x00,
            UBX = 0x01,
            NMEA = 0x02,
            RTCM = 0x04
        }

        /// <summary>
        /// The constructor chooses the Action and BuildFrame reads it. The switch there has no case
        /// for None or PollPorts, so both produce an empty payload.
        /// </summary>
        enum Action
        {
            None,
            PollPorts,
            PollPortDetails,
            Configure
        }

        /// <summary>
        /// _portID is written as a single byte. The settings fields stay zero unless a Configure
        /// constructor assigns them.
        /// </summary>
        private Action _action = Action.None;
        private byte _portID;
        private uint _baudRate = 0;
        private ushort _parity = 0;
        private ushort _dataSize = 0;
        private ushort _stopBits = 0;
        private ushort _inputProtocols = 0;
        private ushort _outputProtocols = 0;


        /// <summary>
        /// Poll all ports
        /// </summary>
        public SendData_UBX_CFG_PRT()
            : base((UBXSendDataID)0x0600)
        {
            // No port ID is stored here, so BuildFrame writes no payload.
            _action = Action.PollPorts;
        }

        /// <summary>
        /// Poll a port directly
        /// Supported On I/O Ports: D, U, S, B
        /// </summary>
        public SendData_UBX_CFG_PRT(byte portID)
            : base((UBXSendDataID)0x0600)
        {
            _action = Action.PollPortDetails;
            _portID = portID;
        }

        /// <summary>
        /// Configure a port with reasonable defaults
        /// Supported On I/O Ports: B, U
        /// </summary>
        public SendData_UBX_CFG_PRT(byte portID, uint baudRate, ushort inputProtocols, ushort outputProtocols)
            : base((UBXSendDataID)0x0600)
        {
            _action = Action.Configure;
            _portID = portID;
            _baudRate = baudRate;
            // 8 data bits, no parity, one stop bit.
            _parity = (ushort)Parity.ParityNone;
            _dataSize = (ushort)DataSize.Eight;
            // Zero is the value of StopBits.One, so with these defaults the mode word in
            // BuildFrame is 0x0800 + 0x00C0 + 0 = 0x08C0.
            _stopBits = 0;
            _inputProtocols = inputProtocols;
            _outputProtocols = outputProtocols;
        }

        /// <summary>
        /// Configure a port specifically
        /// Supported On I/O Ports: B, U
        /// </summary>
        public SendData_UBX_CFG_PRT(byte portID, uint baudRate, ushort parity, ushort dataSize, ushort stopBits, ushort inputProtocols, ushort outputProtocols)
            : base((UBXSendDataID)0x0600)
        {
            _action = Action.Configure;
            _portID = portID;
            _baudRate = baudRate;
            // BuildFrame adds these three values rather than ORing them. Because each enum uses
            // separate bits, passing one value from each gives the same word, for example
            // ParityOdd 0x0200 + Seven 0x0080 + Two 0x2000 = 0x2280.
            _parity = parity;
            _dataSize = dataSize;
            _stopBits = stopBits;
            _inputProtocols = inputProtocols;
            _outputProtocols = outputProtocols;
        }

        /// <summary>
        /// Configure a port specifically
        /// Supported On I/O Ports: None, U, S, B, U
        /// </summary>
        public SendData_UBX_CFG_PRT(byte portID, ushort inputProtocols, ushort outputProtocols)
            : base((UBXSendDataID)0x0600)
        {
            // The baud rate and mode stay zero here. Only the UART layouts write those fields, and
            // they would send the zeros as they are.
            _action = Action.Configure;
            _portID = portID;
            _baudRate = 0;
            _parity = 0;
            _dataSize = 0;
            _stopBits = 0;
            _inputProtocols = inputProtocols;
            _outputProtocols = outputProtocols;
        }

        protected override void BuildFrame(IUBXSendFrame frame)
        {
            // Initialise comes before any Add, and Complete comes after the last Add; every action
            // path goes through both.
            frame.Initialise();

            switch (_action)
            {
                // The payload is just the single port byte.
                case Action.PollPortDetails:
                    FrameAccessor.Add(frame, _portID);
                    break;

                case Action.Configure:
                    // This prefix is written for every Configure layout: the port byte, a zero
                    // byte and a zero 16-bit word, four bytes in all.
                    FrameAccessor.Add(frame, _portID);
                    FrameAccessor.Add(frame, (byte)(0x00));
                    FrameAccessor.Add(frame, (ushort)(0x0000));

                    // The raw byte is cast to PortID. A value with no case below, such as 5,
                    // leaves the frame holding only the four-byte prefix.
                    switch ((PortID)_portID)
                    {
                        case PortID.None:
                            FrameAccessor.Add(frame, (uint)(0x00000000));
                            FrameAccessor.Add(frame, (uint)(0x00000000));
                            FrameAccessor.Add(frame, _inputProtocols);
                            FrameAccessor.Add(frame, _outputProtocols);
                            FrameAccessor.Add(frame, (ushort)(0x0000));
                            FrameAccessor.Add(frame, (ushort)(0x0000));
                            break;

                        case PortID.UART1:
                        case PortID.UART2:
                            // The three settings are widened to 32 bits and summed into one mode
                            // word.
                            FrameAccessor.Add(frame, (uint)((uint)_stopBits + (uint)_parity + (uint)_dataSize));
                            FrameAccessor.Add(frame, _baudRate);
                            FrameAccessor.Add(frame, _inputProtocols);
                            FrameAccessor.Add(frame, _outputProtocols);
                            FrameAccessor.Add(frame, (ushort)(0x0000));
                            FrameAccessor.Add(frame, (ushort)(0x0000));
                            break;

                        case PortID.USB:
                            // A single 64-bit zero takes the place of the two 32-bit zeros written
                            // in the DDC and SPI layouts.
                            FrameAccessor.Add(frame, (ulong)(0x0000000000000000));
                            FrameAccessor.Add(frame, _inputProtocols);
                            FrameAccessor.Add(frame, _outputProtocols);
                            FrameAccessor.Add(frame, (ushort)(0x0000));
                            FrameAccessor.Add(frame, (ushort)(0x0000));
                            break;

                        case PortID.SPI:
                            FrameAccessor.Add(frame, (uint)(0x00000000));
                            FrameAccessor.Add(frame, (uint)(0x00000000));
                            FrameAccessor.Add(frame, _inputProtocols);
                            FrameAccessor.Add(frame, _outputProtocols);
                            FrameAccessor.Add(frame, (ushort)(0x0000));
                            FrameAccessor.Add(frame, (ushort)(0x0000));
                            break;
                    }
                    break;
            }
            // Complete runs for every action, so a poll still produces a finished frame, one with
            // an empty payload.
            frame.Complete();
        }
    }
}
