/*
 * Decodes one received UBX frame into an immutable AIDData snapshot holding a health word, UTC
 * parameters, eight single-precision coefficients and a flags word. The constructor reads the
 * fields strictly in payload order through FrameAccessor, and each read takes the next field, so
 * the order of the calls fixes the layout. Data is published and MarkValid is called with the
 * frame's timestamp only when every read succeeds. On any exception the error is logged, MarkValid
 * is not called and Data stays null, so callers should check validity before reading Data.
 */
using System;
using Brimeto.Logging;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Core.Framing;

namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX.ReceivedData
{
    internal sealed class ReceivedData_UBX_AID_HUI : UBXReceivedDataBase
    {
        /// <summary>
        /// Bits combine with OR, and None means no bit is set. The decoder keeps Flags as a raw
        /// uint rather than this type, so callers mask it themselves: for example, Flags 0x05 has
        /// the Health and Ionosphere bits set but not UTC.
        /// </summary>
        [Flags]
        public enum AIDFlags : byte
        {
            None = 0x00,
            Health = 0x01,
            UTC = 0x02,
            Ionosphere = 0x04
        }

        public ReceivedData_UBX_AID_HUI(IUBXReceivedFrame frame)
            : base(frame, (UBXReceivedDataID)0x0B02)
        {
            // If any read throws, none of the later fields is read, Data is never assigned and
            // control goes to the catch below.
            try
            {
                uint health = FrameAccessor.GetUInt32Value(frame);
                double utcA0 = FrameAccessor.GetDoubleValue(frame);
                double utcA1 = FrameAccessor.GetDoubleValue(frame);
                uint utcTimeOfWeekMS = FrameAccessor.GetUInt32Value(frame);
                short utcWeek = FrameAccessor.GetInt16Value(frame);
                short utcLS = FrameAccessor.GetInt16Value(frame);
                short utcWNF = FrameAccessor.GetInt16Value(frame);
                short utcDN = FrameAccessor.GetInt16Value(frame);
                short utcLSF = FrameAccessor.GetInt16Value(frame);
                // The reserved 16-bit field is read and discarded only to move past it. Without
                // this call every following float would be taken from two bytes too early.
                FrameAccessor.GetInt16Value(frame); // reserved
                float klobA0 = FrameAccessor.GetSingleValue(frame);
                float klobA1 = FrameAccessor.GetSingleValue(frame);
                float klobA2 = FrameAccessor.GetSingleValue(frame);
                float klobA3 = FrameAccessor.GetSingleValue(frame);
                float klobB0 = FrameAccessor.GetSingleValue(frame);
                float klobB1 = FrameAccessor.GetSingleValue(frame);
                float klobB2 = FrameAccessor.GetSingleValue(frame);
                float klobB3 = FrameAccessor.GetSingleValue(frame);
                uint flags = FrameAccessor.GetUInt32Value(frame);

                AIDData data = new AIDData(health, utcA0, utcA1, utcTimeOfWeekMS, utcWeek, utcLS, utcWNF, utcDN, utcLSF, klobA0, klobA1, klobA2, klobA3, klobB0, klobB1, klobB2, klobB3, flags);
                Data = data;

                // Validity is marked only after Data is assigned, so a valid object always carries
                // Data.
                MarkValid(frame.Timestamp);
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so construction always returns, but
                // Data stays null.
                Log.Instance<ReceivedData_UBX_AID_HUI>(this).Error(ex.Message, ex);
            }
        }

        public AIDData Data { get; private set; }

        /// <summary>
        /// The properties have private setters that are assigned only in this constructor, so the
        /// values cannot change after decoding.
        /// </summary>
        public class AIDData
        {
            public AIDData(uint health, double utcA0, double utcA1, uint utcTimeOfWeekMS, short utcWeek, short utcLS, short utcWNF, short utcDN, short utcLSF, float klobA0, float klobA1, float klobA2, float klobA3, float klobB0, float klobB1, float klobB2, float klobB3, uint flags)
            {
                Health = health;
                UTCA0 = utcA0;
                UTCA1 = utcA1;
                UTCTimeOfWeekMS = utcTimeOfWeekMS;
                UTCWeek = utcWeek;
                UTCLS = utcLS;
                UTCWNF = utcWNF;
                UTCDN = utcDN;
                UTCLSF = utcLSF;
                KlobA0 = klobA0;
                KlobA1 = klobA1;
                KlobA2 = klobA2;
                KlobA3 = klobA3;
                KlobB0 = klobB0;
                KlobB1 = klobB1;
                KlobB2 = klobB2;
                KlobB3 = klobB3;
                Flags = flags;
            }

            public uint Health { get; private set; }
            public double UTCA0 { get; private set; }
            public double UTCA1 { get; private set; }
            /// <summary>
            /// The raw unsigned value from the frame is kept, and no unit conversion is applied
            /// here.
            /// </summary>
            public uint UTCTimeOfWeekMS { get; private set; }
            public short UTCWeek { get; private set; }
            public short UTCLS { get; private set; }
            public short UTCWNF { get; private set; }
            public short UTCDN { get; private set; }
            public short UTCLSF { get; private set; }
            public float KlobA0 { get; private set; }
            public float KlobA1 { get; private set; }
            public float KlobA2 { get; private set; }
            public float KlobA3 { get; private set; }
            public float KlobB0 { get; private set; }
            public float KlobB1 { get; private set; }
            public float KlobB2 { get; private set; }
            public float KlobB3 { get; private set; }
            public uint Flags { get; private set; }
        }
    }
}
