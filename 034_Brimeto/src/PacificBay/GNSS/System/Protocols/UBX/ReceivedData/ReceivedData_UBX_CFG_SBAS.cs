/*
 * Decodes a received SBAS configuration frame into an SBASConfigData object holding four
 * single-byte fields followed by one 32-bit mask, read in that payload order. The nested enums
 * name the bits of those fields, but the stored values stay a raw byte or uint, so callers cast
 * them to test bits. Data is assigned and MarkValid called only when every read succeeds.
 * Otherwise the exception is logged and Data remains null.
 */
using System;
using Brimeto.Logging;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Core.Framing;

namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX.ReceivedData
{
    /// <summary>
    /// UBX-CFG-SBAS - SBAS configuration
    /// </summary>
    internal sealed class ReceivedData_UBX_CFG_SBAS : UBXReceivedDataBase
    {
        public ReceivedData_UBX_CFG_SBAS(IUBXReceivedFrame frame)
            : base(frame, (UBXReceivedDataID)0x0616)
        {
            try
            {
                byte modes = FrameAccessor.GetValue(frame);
                byte usage = FrameAccessor.GetValue(frame);
                byte maxSVs = FrameAccessor.GetValue(frame);
                // The byte mask comes before the 32-bit mask in the payload. Swapping these two
                // reads would misplace both masks and every field read after them.
                byte scanModes2 = FrameAccessor.GetValue(frame);
                uint scanModes1 = FrameAccessor.GetUInt32Value(frame);

                SBASConfigData data = new SBASConfigData(modes, usage, maxSVs, scanModes2, scanModes1);
                Data = data;

                MarkValid(frame.Timestamp);
            }
            catch (Exception ex)
            {
                // The exception is logged rather than rethrown, so a malformed frame still yields
                // an object, but one with a null Data.
                Log.Instance<ReceivedData_UBX_CFG_SBAS>(this).Error(ex.Message, ex);
            }
        }

        public SBASConfigData Data { get; private set; }

        /// <summary>
        /// Enabled and Test are separate bits, so Modes 0x03 has both set.
        /// </summary>
        [Flags]
        public enum Modes : byte
        {
            Disabled = 0x00,
            Enabled = 0x01,
            Test = 0x02
        }

        /// <summary>
        /// For example, Usage 0x05 means Range and Integrity without DiffCorr.
        /// </summary>
        [Flags]
        public enum Usage : byte
        {
            Disabled = 0x00,
            Range = 0x01,
            DiffCorr = 0x02,
            Integrity = 0x04
        }

        /// <summary>
        /// Duplicates the sender's masks, one bit for each PRN.
        /// </summary>
        [Flags]
        public enum ScanMode2 : byte
        {
            /// <summary>
            /// AutoScan is the all-zero value, so it means no PRN bit is set. It cannot be tested
            /// with HasFlag, because HasFlag returns true for zero on any value.
            /// </summary>
            AutoScan = 0x00,
            PRN152 = 0x01,
            PRN153 = 0x02,
            PRN154 = 0x04,
            PRN155 = 0x08,
            PRN156 = 0x10,
            PRN157 = 0x20,
            PRN158 = 0x40
        }

        /// <summary>
        /// There is one bit per PRN, from 120 at bit 0 to 151 at bit 31, so PRN n is bit n − 120.
        /// For example, PRN133 is 1 &lt;&lt; 13 = 0x2000. ScanMode2 continues the range from PRN152
        /// at its own bit 0.
        /// </summary>
        [Flags]
        public enum ScanMode1 : uint
        {
            AutoScan = 0x00000000,
            PRN120 = 0x00000001,
            PRN121 = 0x00000002,
            PRN122 = 0x00000004,
            PRN123 = 0x00000008,
            PRN124 = 0x00000010,
            PRN125 = 0x00000020,
            PRN126 = 0x00000040,
            PRN127 = 0x00000080,
            PRN128 = 0x00000100,
            PRN129 = 0x00000200,
            PRN130 = 0x00000400,
            PRN131 = 0x00000800,
            PRN132 = 0x00001000,
            PRN133 = 0x00002000,
            PRN134 = 0x00004000,
            PRN135 = 0x00008000,
            PRN136 = 0x00010000,
            PRN137 = 0x00020000,
            PRN138 = 0x00040000,
            PRN139 = 0x00080000,
            PRN140 = 0x00100000,
            PRN141 = 0x00200000,
            PRN142 = 0x00400000,
            PRN143 = 0x00800000,
            PRN144 = 0x01000000,
            PRN145 = 0x02000000,
            PRN146 = 0x04000000,
            PRN147 = 0x08000000,
            PRN148 = 0x10000000,
            PRN149 = 0x20000000,
            PRN150 = 0x40000000,
            PRN151 = 0x80000000,
        }

        /// <summary>
        /// The setters are private and assigned only here, so a decoded snapshot cannot be altered
        /// by callers.
        /// </summary>
        public class SBASConfigData
        {
            public SBASConfigData(byte modes, byte usage, byte maxSVs, byte scanModes2, uint scanModes1)
            {
                Modes = modes;
                Usage = usage;
                MaxSVs = maxSVs;
                ScanModes2 = scanModes2;
                ScanModes1 = scanModes1;
            }

            public byte Modes { get; private set; }
            public byte Usage { get; private set; }
            public byte MaxSVs { get; private set; }
            public byte ScanModes2 { get; private set; }
            public uint ScanModes1 { get; private set; }
        }
    }
}
