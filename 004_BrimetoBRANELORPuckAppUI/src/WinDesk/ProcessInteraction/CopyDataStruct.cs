namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.ProcessInteraction
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The copy data struct.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct CopyDataStruct
    {
        /// <summary>
        /// The dw data.
        /// </summary>
        public IntPtr dwData;

        /// <summary>
        /// The cb data.
        /// </summary>
        public int cbData;

        /// <summary>
        /// The lp data.
        /// </summary>
        public IntPtr lpData;
    }
}
