using System;
using Brimeto.Logging;

/// <summary>
/// Helper class containing helper functions which is used to process DCOLs in receivers.
/// </summary>
internal sealed class ReceiverCapabilityMapper
{
    /// <summary>
    /// Support tiers of a receiver.
    /// </summary>
    public enum SupportTier
    {
        Unknown,
        Basic,
        Advanced,
        Full,
    }

    /// <summary>
    /// Feature flags derived from the receiver features.
    /// </summary>
    [Flags]
    public enum FeatureFlags
    {
        None = 0x0,
        GpsL1 = 0x1,
        GpsL2 = 0x2,
        Tertiary = 0x4,
        GpsL2C = 0x8,
        GpsL5 = 0x10,
        GpsL1C = 0x20,
        Bit64 = 0x40,
        GlonassL1 = 0x80,
        GlonassL2 = 0x100,
        GlonassL3 = 0x200,
        GlonassCdma = 0x400,
        GalileoE1 = 0x800,
        GalileoE5a = 0x1000,
        GalileoE5b = 0x2000,
        GalileoE6 = 0x4000,
        BeiDouB1 = 0x8000,
        BeiDouB2 = 0x10000,
        QzssL1 = 0x20000,
        QzssL2 = 0x40000,
        QzssL5 = 0x80000,
    }

    /// <summary>
    /// Gets the support tier of a GNSS receiver.
    /// </summary>
    /// <param name="features">Instance of the <see cref="ReceiverFeatures"/> for which the tier needs to be calculated.</param>
    /// <returns>Value of <see cref="SupportTier"/> enum type representing the support tier.</returns>
    public static SupportTier GetSupportTier(ReceiverFeatures features)
    {
        // Unknown is returned only when reading the features throws, for example when the header
        // frame is absent.
        SupportTier value = SupportTier.Unknown;
        try
        {
            // Basic is the floor for any receiver whose features can be read.
            value = SupportTier.Basic;
            if (features.GenerationLevel == 2)
            {
                value = SupportTier.Advanced;
            }
            // The full-tier bit outranks the generation level, so a generation 2 receiver with
            // this bit set is reported as Full.
            if (features.SupportsFullTier)
            {
                value = SupportTier.Full;
            }
        }
        catch (Exception exception)
        {
            // Failures are logged and swallowed, so callers must treat Unknown as a possible
            // result rather than expect an exception.
            Log.Instance<ReceiverCapabilityMapper>().Error(exception.Message, exception);
        }
        return value;
    }

    /// <summary>
    /// Sets the supported GNSS and frequency bands of the receiver capabilities.
    /// </summary>
    /// <param name="features">Instance of the <see cref="ReceiverFeatures"/> to read from.</param>
    /// <param name="capabilities">The receiver capabilities to fill.</param>
    public static void ApplyCapabilities(ReceiverFeatures features, Brimeto.PacificBay.GNSS.System.GNSS.Data.ReceiverCapabilities capabilities)
    {
        try
        {
            // An Unknown tier compares below Basic, so the tier-gated band blocks below add
            // nothing.
            SupportTier baseStation = GetSupportTier(features);
            capabilities.SupportedGNSS = 1;
            capabilities.SupportedFrequencyBands = 1u;
            // The flag is inverted: this bit is set when the receiver does not report a lack of
            // multiple frequencies.
            if (features.LacksMultiFrequency)
            {
                capabilities.SupportedGNSS |= 2;
            }
            if (features.HasL2Band)
            {
                capabilities.SupportedGNSS |= 4;
                // Plain assignment, not OR, so the base band bit 1 set above is dropped whenever
                // L2 is present; L5 and L1C then OR onto 8.
                capabilities.SupportedFrequencyBands = 8;
            }
            if (features.HasL5Band)
            {
                capabilities.SupportedGNSS |= 8;
                capabilities.SupportedFrequencyBands |= 64;
            }
            if (features.HasL1cBand)
            {
                capabilities.SupportedGNSS |= 16;
                capabilities.SupportedFrequencyBands |= 1024;
            }
            if (features.HasSbasSupport)
            {
                capabilities.SupportedGNSS |= 32;
            }

            // Enum order matters here: Advanced and Full unlock extra bands, so reordering
            // SupportTier changes the result.
            if ((Int32)baseStation > (Int32)SupportTier.Basic)
            {
                capabilities.SupportedFrequencyBands |= 2;
                if (features.HasL2Band)
                {
                    capabilities.SupportedFrequencyBands |= (16 | 32);
                }
                if (features.HasL5Band)
                {
                    capabilities.SupportedFrequencyBands |= (256);
                }
                if (features.HasL1cBand)
                {
                    capabilities.SupportedFrequencyBands |= (2048);
                }
            }

            // Only Full passes this check; bits 4 and 4096 are never set for Advanced.
            if ((Int32)baseStation > (Int32)SupportTier.Advanced)
            {
                capabilities.SupportedFrequencyBands |= (4);
                if (features.HasL1cBand)
                {
                    capabilities.SupportedFrequencyBands |= (4096);
                }
            }
        }
        catch (Exception exception)
        {
            // On failure the capabilities keep whatever was assigned before the exception, so they
            // may be partly filled.
            Log.Instance<ReceiverCapabilityMapper>().Error(exception.Message, exception);
        }
    }

    /// <summary>
    /// Gets the feature flags.
    /// </summary>
    /// <param name="features">Instance of the <see cref="ReceiverFeatures"/> for which the flags need to be calculated.</param>
    public static FeatureFlags BuildFeatureFlags(ReceiverFeatures features)
    {
        FeatureFlags returnValue = 0;
        try
        {
            // GpsL1 is always set unless reading the features throws before this point; on
            // failure the result is None.
            returnValue |= FeatureFlags.GpsL1;

            if (features.HasSbasSupport)
            {
                returnValue |= FeatureFlags.GlonassL1 | FeatureFlags.GlonassL2;
            }
            if (features.HasL2Band)
            {
                returnValue |= FeatureFlags.GalileoE1 | FeatureFlags.GalileoE5a;
            }
            if (features.HasL5Band)
            {
                returnValue |= FeatureFlags.BeiDouB1;
            }
            if (features.HasL1cBand)
            {
                returnValue |= FeatureFlags.QzssL1;
            }
            // Unlike GetSupportTier, these checks use the generation level directly and ignore the
            // full-tier bit.
            if (features.GenerationLevel > 1)
            {
                returnValue |= FeatureFlags.GpsL2;

                if (features.HasSbasSupport)
                {
                    returnValue |= FeatureFlags.GlonassL3;
                }
                if (features.HasL2Band)
                {
                    returnValue |= FeatureFlags.GalileoE5b;
                }
                if (features.HasL5Band)
                {
                    returnValue |= FeatureFlags.BeiDouB2;
                }
                if (features.HasL1cBand)
                {
                    returnValue |= FeatureFlags.QzssL2;
                }
            }
            // Level 3 and above also pass the level 1 check, so flags accumulate; for example
            // level 3 with L2 sets GalileoE1, GalileoE5a, GalileoE5b and GalileoE6.
            if (features.GenerationLevel > 2)
            {
                returnValue |= FeatureFlags.GpsL2C | FeatureFlags.GpsL5 | FeatureFlags.GpsL1C;

                if (features.HasSbasSupport)
                {
                    returnValue |= FeatureFlags.GlonassCdma;
                }
                // There is no L5 flag at this level, so L5 stops at BeiDouB2.
                if (features.HasL2Band)
                {
                    returnValue |= FeatureFlags.GalileoE6;
                }
                if (features.HasL1cBand)
                {
                    returnValue |= FeatureFlags.QzssL5;
                }
            }
        }
        catch (Exception exception)
        {
            Log.Instance<ReceiverCapabilityMapper>().Error(exception.Message, exception);
        }
        return returnValue;
    }
}
