/*
 * Decodes a port configuration payload into a PortConfigData object, but only when the port ID is
 * one of the values named in PortID. The constructor reads fields in sequence and picks which two
 * 32-bit words follow by port type. It then reads the two protocol masks, sets Data and calls
 * MarkValid with the frame timestamp. An unknown port ID or any exception leaves Data null and the
 * object not marked valid.
 */
using System;
using Brimeto.Logging;
using Brimeto.PacificBay.Core.Framing;

namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX.ReceivedData
{
    internal sealed class ReceivedData_UBX_CFG_PRT : UBXReceivedDataBase
    {
        #region Properties - Public

        /// <summary>The data from the frame</summary>
        public PortConfigData Data { get; private set; }
        #endregion

        #region Constructors

        public ReceivedData_UBX_CFG_PRT(IUBXReceivedFrame frame)
            : base(frame, UBXReceivedDataID.CFG_PRT)
        {
            try
            {
                // Only the default branch clears this flag, and it decides whether the protocol
                // masks are read at all.
                bool isValidUartPortID = true;
                    
                // The reads take no offset, so their order must match the payload: port ID, a
                // reserved byte, then the 16-bit transmit-ready field.
                byte portID = frame.GetValue();
                byte reserved = frame.GetValue();
                ushort txReady = frame.GetUInt16Value();
                // Both start at zero because not every branch reads them; a USB port, for example,
                // keeps Mode and BaudRate at 0 in the result.
                uint mode = 0;
                uint baudRate = 0;

                // Validate the port ID
                switch ((PortID)portID)
                {
                    // None and DDC share the value 0, so this label also catches port 0; its
                    // second word is read and discarded, so BaudRate stays 0.
                    case PortID.None: // DDC
                    case PortID.SPI: 
                    {
                        mode = frame.GetUInt32Value();

                        // reserved5
                        frame.GetUInt32Value();
                        break;
                    }
                    case PortID.UART1: 
                    case PortID.UART2: 
                    {
                        mode = frame.GetUInt32Value();
                        baudRate = frame.GetUInt32Value();
                        break;
                    }
                    // USB has no mode or baud rate, so both words are read only to move the read
                    // position on to the protocol masks.
                    case PortID.USB:
                    {
                        // reserved3
                        frame.GetUInt32Value();

                        // reserved4
                        frame.GetUInt32Value();
                        break;
                    }
                    default:
                    {
                        isValidUartPortID = false;
                                
                        break;
                    }
                }

                // If the port is not valid, return
                if (!isValidUartPortID)
                {
                    // Returning here skips MarkValid; port ID 7, for example, reaches this point
                    // with Data still null.
                    return;
                }

                ushort inputProtocols = frame.GetUInt16Value();
                ushort outputProtocols = frame.GetUInt16Value();

                // Create a data object to return information back
                PortConfigData dataForUBXProtocol = new PortConfigData(portID, txReady, mode, baudRate, inputProtocols, outputProtocols);

                Data = dataForUBXProtocol;

                MarkValid(frame.Timestamp);
            }
            catch (Exception ex)
            {
                Log.Instance<ReceivedData_UBX_CFG_PRT>(this).Error(ex.Message, ex);
            }
        }

        #endregion

        #region Data Members

        public class PortConfigData
        {
            #region Properties - Public

            public byte PortID { get; private set; }
            public ushort TXReady { get; private set; }
            public uint Mode { get; private set; }
            public uint BaudRate { get; private set; }
            public ushort InputProtocols { get; private set; }
            public ushort OutputProtocols { get; private set; }

            #endregion

            #region Constructors

            public PortConfigData(
                byte portID, 
                ushort txReady, 
                uint mode, 
                uint baudRate, 
                ushort inputProtocols, 
                ushort outputProtocols)
            {
                PortID = portID;
                TXReady = txReady;
                Mode = mode;
                BaudRate = baudRate;
                InputProtocols = inputProtocols;
                OutputProtocols = outputProtocols;
            }

            #endregion
        }

        /// <summary>
        /// Each value is a single bit, so values combine in one mask; UBX plus NMEA is 1 | 2 = 3.
        /// </summary>
        [Flags]
        public enum Protocols: byte
        {
            None = 0,
            UBX = 1,
            NMEA = 2,
            RTCM = 4,
        }

        /// <summary>
        /// Several names here and in the next two enums share the value 0, so a zero field matches
        /// all of them, and Enum.HasFlag with a zero argument returns true for any value.
        /// </summary>
        [Flags]
        public enum DataSize : ushort
        {
            None = 0,
            Five = 0,
            Six = 4,
            Seven = 8,
            Eight = 192
        }

        [Flags]
        public enum StopBits : ushort
        {
            None = 0,
            One = 0,
            OnePointFive = 4096,
            Two = 8192
        }

        [Flags]
        public enum Parity : ushort
        {
            None = 0,
            ParityEven = 0,
            ParityOdd = 512,
            ParityNone = 2048
        }

        public enum PortID : byte
        {
            None = 0,
            DDC = 0,
            UART1 = 1,
            UART2 = 2,
            USB = 3,
            SPI = 4
        }
        #endregion
    }
}
