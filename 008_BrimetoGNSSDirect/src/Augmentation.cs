/*
 * Bundles seven independent enum values; the setters are internal, so code outside this assembly
 * can read them but not change them after construction. The copy constructor copies each value one
 * at a time, and since every member is an enum, the copy shares nothing with its source.
 */
using System;

namespace Brimeto.GNSSDirect
{
    [CLSCompliantEx(true)]
    public sealed class Augmentation
    {
        public SolutionType Solution { get; internal set; }
        public EngineType Engine { get; internal set; }
        public SourceType Source { get; internal set; }
        public OccupationType Occupation { get; internal set; }
        public FrequencyType Frequency { get; internal set; }
        public RTXType RTX { get; internal set; }
        public NetworkType Network { get; internal set; }

        public enum EngineType
        {
            None,
            Unknown,
            RTX,
            SBAS,
            RTK
        };

        /// <summary>
        /// Flags, so members combine bitwise: L1 | L2 gives 3. Unknown sits apart at 128, so it can
        /// be set alongside either band bit.
        /// </summary>
        [Flags]
        public enum FrequencyType
        {
            None = 0,
            L1 = 1,
            L2 = 2,
            Unknown = 128
        };

        public enum NetworkType
        {
            None,
            Local,
            Regional,
            Global
        };

        public enum OccupationType
        {
            None,
            Unknown,
            Static,
            Kinematic
        };

        public enum RTXType
        {
            None,
            CenterPoint,
            xFill,
            RangePoint,
            FieldPoint,
            ViewPoint,
            GVBS
        };

        /// <summary>
        /// Uncorrected is the zero member, so a default SolutionType reads as Uncorrected, whereas
        /// every other enum here defaults to None.
        /// </summary>
        public enum SolutionType
        {
            Uncorrected,
            Unknown,
            CodeCorrected,
            CarrierFloat,
            CarrierFixed
        };

        public enum SourceType
        {
            None,
            Unknown,
            SBAS,
            Internet,
            FlexPos
        };

        /// <summary>
        /// Argument order differs from property order: networkType comes before rtxType, while the
        /// properties declare RTX before Network.
        /// </summary>
        public Augmentation(SolutionType solution, EngineType engine, SourceType source, OccupationType occupation, FrequencyType frequency, NetworkType networkType, RTXType rtxType)
        {
            Solution = solution;
            Engine = engine;
            Source = source;
            Occupation = occupation;
            Frequency = frequency;
            Network = networkType;
            RTX = rtxType;
        }

        /// <summary>
        /// A null other throws NullReferenceException at the first read.
        /// </summary>
        public Augmentation(Augmentation other)
        {
            Solution = other.Solution;
            Engine = other.Engine;
            Source = other.Source;
            Occupation = other.Occupation;
            Frequency = other.Frequency;
            Network = other.Network;
            RTX = other.RTX;
        }
    }
}
