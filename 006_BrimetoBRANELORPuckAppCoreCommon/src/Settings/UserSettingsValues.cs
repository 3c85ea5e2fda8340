using System;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.Settings
{
    /// <summary>
    /// Container for the user display, unit, satellite selection, startup and correction source
    /// preference enums. It holds no state of its own. The explicit numeric values of these enums
    /// may be persisted or compared as integers, so renumbering a member changes what stored values
    /// mean.
    /// </summary>
    public class UserSettingsValues

    {       

        /// <summary>
        /// Position display format
        /// </summary>
        public enum PositionDisplayFormatType : int
        {
            /// <summary>
            /// Degrees
            /// </summary>
            Degrees = 0,
            /// <summary>
            /// Decimal degrees
            /// </summary>
            DecimalDegrees = 1
        }

        /// <summary>
        /// Unit system enum
        /// </summary>
        public enum UnitSystemType
        {
            /// <summary>
            /// Metric
            /// </summary>
            Metric = 0,
            /// <summary>
            /// US
            /// </summary>
            US = 1
        }

        /// <summary>
        /// Satellite Selection enum for Satellite Search/Selection
        /// </summary>
        public enum SatelliteSelectionMethodType
        {
            /// <summary>
            /// Auto
            /// </summary>
            Auto = 0,
            /// <summary>
            /// ID type
            /// </summary>
            ID = 1,
            /// <summary>
            /// Custom type
            /// </summary>
            Custom = 2,
        }

        /// <summary>
        /// Startup connection enum
        /// </summary>
        public enum StartUpConnectionType
        {
            /// <summary>
            /// Last used
            /// </summary>
            LastUsed = 0,
            /// <summary>
            /// Location services
            /// </summary>
            LocationServices = 1
        }

        /// <summary>
        /// Correction sources types
        /// </summary>
        public enum CorrectionSourceInUse
        {
            /// <summary>
            /// None
            /// </summary>
            None = 0,
            /// <summary>
            /// RTX
            /// </summary>
            RTX = 1,
            /// <summary>
            /// NTRIP
            /// </summary>
            NTRIP = 2,
            /// <summary>
            /// Direct
            /// </summary>
            Direct = 3,
            /// <summary>
            /// SBAS
            /// </summary>
            SBAS = 4,
            /// <summary>
            /// The home screen's finer kinds: xFill, FlexPos, RTK from a virtual reference station
            /// and other RTK.
            /// </summary>
            CorrectionsFromXFill = 5,
            CorrectionsFromFlexPos = 6,
            CorrectionsFromVRS = 7,
            CorrectionsFromRTK = 8
        }


    }
}
