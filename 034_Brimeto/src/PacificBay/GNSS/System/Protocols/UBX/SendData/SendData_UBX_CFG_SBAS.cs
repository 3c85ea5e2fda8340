/*
 * Builds outgoing UBX SBAS configuration frames in two forms. The parameterless constructor sets
 * _requestOnly, so BuildFrame writes an empty payload as a poll. The five-argument constructor
 * stores values that BuildFrame writes as four bytes followed by a 32-bit mask. The nested enums
 * name the bits that callers combine into those arguments, but the constructor takes raw numbers,
 * so values outside the enums pass through unchanged.
 */
using System;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Core.Framing;

namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX.SendData
{
    /// <summary>
    /// UBX-CFG-SBAS - Poll SBAS configuration
    /// UBX-CFG-SBAS - SBAS configuration
    /// </summary>
    internal sealed class SendData_UBX_CFG_SBAS : UBXSendDataBase
    {
        [Flags]
        public enum Modes : byte
        {
            Disabled = 0x00,
            Enabled = 0x01,
            Test = 0x02
        }

        [Flags]
        public enum Usage : byte
        {
            Disabled = 0x00,
            Range = 0x01,
            DiffCorr = 0x02,
            Integrity = 0x04
        }

        public static readonly byte MaxSVs = 3;

        /// <summary>
        /// Bit masks for the scanModes2 byte. PRN155 is 0x08, a bit of its own, as for the other
        /// PRNs.
        /// </summary>
        [Flags]
        public enum ScanMode2 : byte
        {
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
        /// PRN n maps to bit n − 120, so PRN140 is 1 &lt;&lt; 20 = 0x00100000. Combine the values
        /// with OR and pass the result as scanModes1.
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
        /// _requestOnly selects the payload in BuildFrame, and the other fields are read only when
        /// it is false.
        /// </summary>
        private bool _requestOnly;
        private byte _modes;
        private byte _usage;
        private byte _maxSVs;
        private byte _scanModes2;
        private uint _scanModes1;

        public SendData_UBX_CFG_SBAS()
            : base((UBXSendDataID)0x0616)
        {
            _requestOnly = true;
        }

        /// <summary>
        /// The argument order matches the SBASConfigData constructor on the receive side, so
        /// decoded values can be passed straight back in the same order.
        /// </summary>
        public SendData_UBX_CFG_SBAS(byte modes, byte usage, byte maxSVs, byte scanModes2, uint scanModes1)
            : base((UBXSendDataID)0x0616)
        {
            _requestOnly = false;

            _modes = modes;
            _usage = usage;
            _maxSVs = maxSVs;
            _scanModes2 = scanModes2;
            _scanModes1 = scanModes1;
        }

        protected override void BuildFrame(IUBXSendFrame frame)
        {
            frame.Initialise();

            // Field order must match the payload layout: the byte mask before the 32-bit mask, the
            // same order the receive side reads them.
            if (!_requestOnly)
            {
                FrameAccessor.Add(frame, _modes);
                FrameAccessor.Add(frame, _usage);
                FrameAccessor.Add(frame, _maxSVs);
                FrameAccessor.Add(frame, _scanModes2);
                FrameAccessor.Add(frame, _scanModes1);
            }

            // Complete is called on both paths, so a poll frame is finished with an empty payload.
            frame.Complete();
        }
    }
}
