/*
 * Decodes a dilution-of-precision payload into a DOPData object by reading a 32-bit time of week
 * and seven 16-bit values in order. The result is stored in Data, and the object is marked valid
 * with the frame timestamp. Any exception during the reads is logged and leaves Data null and the
 * object unmarked.
 */
using System;
using Brimeto.Logging;
using Brimeto.PacificBay.Core.Framing;

namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX.ReceivedData
{
    internal sealed class ReceivedData_UBX_NAV_DOP : UBXReceivedDataBase
    {
        #region Properties

        /// <summary>The data from the frame</summary>
        public DOPData Data { get; private set; }

        #endregion

        #region Constructors

        public ReceivedData_UBX_NAV_DOP(IUBXReceivedFrame frame)
            : base(frame, UBXReceivedDataID.NAV_DOP)
        {
            try
            {
                // No offsets are passed, so the read order fixes each value's meaning: time first,
                // then G, P, T, V, H, N and E at 2 bytes each, 18 bytes in total.
                uint iTOW = frame.GetUInt32Value();
                // The values stay as the raw unsigned integers from the frame; no scaling is
                // applied here, so consumers receive the encoded numbers.
                ushort gDOP = frame.GetUInt16Value();
                ushort pDOP = frame.GetUInt16Value();
                ushort tDOP = frame.GetUInt16Value();
                ushort vDOP = frame.GetUInt16Value();
                ushort hDOP = frame.GetUInt16Value();
                ushort nDOP = frame.GetUInt16Value();
                ushort eDOP = frame.GetUInt16Value();

                // Create a data object to return information back
                DOPData dataForUBXProtocol = new DOPData(iTOW, gDOP, pDOP, tDOP, vDOP, hDOP, nDOP, eDOP);

                Data = dataForUBXProtocol;

                // MarkValid runs after Data is assigned, so a valid object never exposes a null
                // DOPData.
                MarkValid(frame.Timestamp);
            }
            catch (Exception ex)
            {
                // The exception is swallowed after logging, so construction completes and the
                // failure shows only as a null Data.
                Log.Instance<ReceivedData_UBX_NAV_DOP>(this).Error(ex.Message, ex);
            }

        }
  
        #endregion

        #region Data Members

        public class DOPData
        {
            #region Properties - Public

            /// <summary>
            /// Time of week
            /// </summary>
            public uint TimeOfWeekMS { get; private set; }

            /// <summary>
            /// Overall geometric dilution of precision
            /// </summary>
            public ushort GDOP { get; private set; }

            /// <summary>
            ///  Position dilution of precision
            /// </summary>
            public ushort PDOP { get; private set; }

            /// <summary>
            /// Time dilution of precision
            /// </summary>
            public ushort TDOP { get; private set; }

            /// <summary>
            /// Vertical dilution of precision
            /// </summary>
            public ushort VDOP { get; private set; }

            /// <summary>
            /// Horizontal dilution of precision
            /// </summary>
            public ushort HDOP { get; private set; }

            /// <summary>
            /// Northing dilution of precision
            /// </summary>
            public ushort NDOP { get; private set; }

            /// <summary>
            /// Easting dilution of precision
            /// </summary>
            public ushort EDOP { get; private set; }
            #endregion

            #region Constructors

            /// <summary>
            /// The argument order mirrors the read order above; swapping two ushort arguments would
            /// still compile but would mislabel the values.
            /// </summary>
            public DOPData(uint timeOfWeekMS,
                ushort gdop,
                ushort pdop,
                ushort tdop,
                ushort vdop,
                ushort hdop,
                ushort ndop,
                ushort edop)
            {
                TimeOfWeekMS = timeOfWeekMS;
                GDOP = gdop;
                PDOP = pdop;
                TDOP = tdop;
                VDOP = vdop;
                HDOP = hdop;
                NDOP = ndop;
                EDOP = edop;
            }

            #endregion
        }

        #endregion
    }
}
