/*
 * Reads the current display mode through the Win32 EnumDisplaySettings call and derives two
 * process-wide flags from it: whether the startup orientation is unrotated or turned 180 degrees,
 * and whether the panel's native shape is portrait. The static constructor computes both once, on
 * first use of the class, so later rotations are not reflected.
 */
using System.Runtime.InteropServices;

namespace Brimeto.GNSSDirectUIInvoker
{
    public static class DisplayDetails
    {
        private static bool _isStartupDisplayPortrait;

        private static bool _isDeviceNaturallyPortrait;

        /// <summary>
        /// A managed mirror of the Win32 ANSI DEVMODE structure. Field order and sizes must match
        /// the native layout for marshaling, so no field can be reordered or dropped.
        /// </summary>
        public struct DEVMODE
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmDeviceName;

            public short dmSpecVersion;

            public short dmDriverVersion;

            public short dmSize;

            public short dmDriverExtra;

            public int dmFields;

            public int dmPositionX;

            public int dmPositionY;

            public int dmDisplayOrientation;

            public int dmDisplayFixedOutput;

            public short dmColor;

            public short dmDuplex;

            public short dmYResolution;

            public short dmTTOption;

            public short dmCollate;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmFormName;

            public short dmLogPixels;

            public short dmBitsPerPel;

            public int dmPelsWidth;

            public int dmPelsHeight;

            public int dmDisplayFlags;

            public int dmDisplayFrequency;

            public int dmICMMethod;

            public int dmICMIntent;

            public int dmMediaType;

            public int dmDitherType;

            public int dmReserved1;

            public int dmReserved2;

            public int dmPanningWidth;

            public int dmPanningHeight;
        }

        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        public static extern int EnumDisplaySettings(string lpszDeviceName, int iModeNum, ref DEVMODE lpDevMode);

        static DisplayDetails()
        {
            DEVMODE devMode = GetCurrentDisplaySettings();
            // The default (0) and 180-degree (2) orientations count as a portrait startup.
            bool isStartupDisplayPortrait = devMode.dmDisplayOrientation == 2 || devMode.dmDisplayOrientation == 0;
            IsStartupDisplayPortrait = isStartupDisplayPortrait;
            bool isDeviceNaturallyPortrait;
            // Examples: 1080x1920 at orientation 0 gives true. 1920x1080 at orientation 1 also
            // gives true, since a rotated wide mode means a tall panel. 1920x1080 at orientation 0
            // gives false, and so does a square mode or a rotated tall mode.
            if (devMode.dmPelsHeight > devMode.dmPelsWidth && IsStartupDisplayPortrait)
            {
                isDeviceNaturallyPortrait = true;
            }
            else if (devMode.dmPelsHeight < devMode.dmPelsWidth)
            {
                isDeviceNaturallyPortrait = !IsStartupDisplayPortrait;
            }
            else
            {
                isDeviceNaturallyPortrait = false;
            }
            IsDeviceNaturallyPortrait = isDeviceNaturallyPortrait;
        }

        public static bool IsStartupDisplayPortrait
        {
            get
            {
                return _isStartupDisplayPortrait;
            }
            private set
            {
                _isStartupDisplayPortrait = value;
            }
        }

        public static bool IsDeviceNaturallyPortrait
        {
            get
            {
                return _isDeviceNaturallyPortrait;
            }
            private set
            {
                _isDeviceNaturallyPortrait = value;
            }
        }

        private static DEVMODE GetCurrentDisplaySettings()
        {
            DEVMODE result = default(DEVMODE);
            // The 32-character strings match the fixed-size fields. dmSize tells the API which
            // structure size it gets and must be set before the call.
            result.dmDeviceName = new string(new char[32]);
            result.dmFormName = new string(new char[32]);
            result.dmSize = (short)Marshal.SizeOf(result);
            // Mode -1 asks for the current settings of the current display device. The return
            // value is ignored: on failure the struct stays zeroed, which gives startup portrait
            // true and naturally portrait false.
            EnumDisplaySettings(null, -1, ref result);
            return result;
        }
    }
}
