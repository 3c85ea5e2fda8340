using System;

namespace Brimeto.GNSSDirect
{
    /// <summary>
    /// The augmentation type currently tracked, and or requested.
    /// </summary>
    [CLSCompliantEx(true)]
    public sealed class Augmentation
    {
        /// <summary>
        /// The different solution types
        /// </summary>
        public enum SolutionType
        {
            /// <summary>
            /// Not yet determined, not machine state compatible.
            /// </summary>
            Uncorrected,

            /// <summary>
            /// Not yet determined.
            /// </summary>
            Unknown,

            /// <summary>
            /// Machine state compatible, accuracy is just GPS (or GPS plus correction corrections).
            /// </summary>
            CodeCorrected,

            /// <summary>
            /// Machine state compatible, accuracy is ie 2-4 cm. A float solution is a correction 
            /// solution where the receiver has not yet established a 'fixed' data set but is 
            /// working with its best estimates of the values so far.
            /// </summary>
            CarrierFloat,

            /// <summary>
            /// Machine state compatible, accuracy is ie 1-2 cm. A fixed solution is a correction 
            /// solution where all biases in the correction data have been resolved and the receiver 
            /// is working with its most accurate estimates.
            /// </summary>
            CarrierFixed,
        };

        /// <summary>
        /// The different augment engines used currently
        /// </summary>
        public enum EngineType
        {
            /// <summary>
            /// No correction data.
            /// </summary>
            None,
            /// <summary>
            /// Hasn't been determined yet, or is unknown
            /// </summary>
            Unknown,
            /// <summary>
            /// Using RTX.
            /// </summary>
            RTX,
            /// <summary>
            /// Using SBAS.
            /// </summary>
            SBAS,
            /// <summary>
            /// Using RTK.
            /// </summary>
            RTK,
        };

        /// <summary>
        /// The different augment source types
        /// </summary>
        public enum SourceType
        {
            /// <summary>
            /// No correction data.
            /// </summary>
            None,
            /// <summary>
            /// Haven't determined, or unknown.
            /// </summary>
            Unknown,
            /// <summary>
            /// From one of the SBAS satellites.
            /// </summary>
            SBAS,
            /// <summary>
            /// From the Internet or cellular service.
            /// </summary>
            Internet
        };

        /// <summary>
        /// The different augment occupation types.
        /// </summary>
        public enum OccupationType
        {
            /// <summary>
            /// For None correction data.
            /// </summary>
            None,
            /// <summary>
            /// For None correction data, or haven't determined.
            /// </summary>
            Unknown,
            /// <summary>
            /// Static occupation.
            /// </summary>
            Static,
            /// <summary>
            /// Kinematic occupation.
            /// </summary>
            Kinematic
        };

        /// <summary>
        /// The different augment occupation frequencies used.
        /// </summary>
        [Flags]
        public enum FrequencyType
        {
            /// <summary>
            /// For None correction data.
            /// </summary>
            None = 0,
            /// <summary>
            /// Single frequency
            /// </summary>
            L1,
            /// <summary>
            /// Dual frequencies
            /// </summary>
            L2,
            /// <summary>
            /// For None correction data, or haven't determined.
            /// </summary>
            Unknown = 128
        };

        /// <summary>
        /// The different NTRIP network types connected to provide the corrections.
        /// </summary>
        public enum NetworkType
        {
            /// <summary>
            /// Correction Data is not subscribed.
            /// </summary>
            None,
            /// <summary>
            /// Correction Data comes from a zero-based network structure.
            /// </summary>
            Local,
            /// <summary>
            /// Correction Data comes from a one-based network structure.
            /// </summary>
            Regional,
            /// <summary>
            /// Correction Data comes from a multi-based network structure.
            /// </summary>
            Global
        };

        /// <summary>
        /// RTX subscription information, if used....
        /// </summary>
        public enum RTXType
        {
            /// <summary>
            /// No RTX Correction.
            /// </summary>
            None,
            /// <summary>
            /// RTX Correction Type.
            /// </summary>
            CenterPoint,
            /// <summary>
            /// RTX Correction Type.
            /// </summary>
            xFill,
            /// <summary>
            /// RTX Correction Type.
            /// </summary>
            RangePoint,
            /// <summary>
            /// RTX Correction Type.
            /// </summary>
            FieldPoint,
            /// <summary>
            /// RTX Correction Type.
            /// </summary>
            ViewPoint,
            /// <summary>
            /// RTX Correction Type.
            /// </summary>
            GVBS,
        };

        /// <summary>
        /// The solution type supported
        /// </summary>
        public SolutionType Solution { get; internal set; }

        /// <summary>
        /// The engine type used to determine the solution
        /// </summary>
        public EngineType Engine { get; internal set; }

        /// <summary>
        /// The source type used to get the corrections
        /// </summary>
        public SourceType Source { get; internal set; }

        /// <summary>
        /// The occupation type supported
        /// </summary>
        public OccupationType Occupation { get; internal set; }

        /// <summary>
        /// The frequencies being used
        /// </summary>
        public FrequencyType Frequency { get; internal set; }

        /// <summary>
        /// The RTX Type being used, if applicable
        /// </summary>
        public RTXType RTX { get; internal set; }

        /// <summary>
        /// The Network Type being used, if applicable
        /// </summary>
        public NetworkType Network { get; internal set; }

        /// <summary>
        /// The Augmentation constructor.
        /// </summary>
        public Augmentation(SolutionType solution, EngineType engine, SourceType source, OccupationType occupation, FrequencyType frequency, NetworkType networkType, RTXType rtxType)
        {
            // Values are stored as given, without range checks, so undefined enum values pass
            // through.
            this.Solution = solution;
            this.Engine = engine;
            this.Source = source;
            this.Occupation = occupation;
            this.Frequency = frequency;
            this.Network = networkType;
            this.RTX = rtxType;
        }

        /// <summary>
        /// A field-by-field copy; a null argument throws NullReferenceException rather than
        /// ArgumentNullException.
        /// </summary>
        public Augmentation(Augmentation other)
        {
            this.Solution = other.Solution;
            this.Engine = other.Engine;
            this.Source = other.Source;
            this.Occupation = other.Occupation;
            this.Frequency = other.Frequency;
            this.Network = other.Network;
            this.RTX = other.RTX;
        }
    }
}
