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
        Primary = 0x1,
        Secondary = 0x2,
        Tertiary = 0x4,
        Bit8 = 0x8,
        Bit16 = 0x10,
        Bit32 = 0x20,
        Bit64 = 0x40,
        Bit128 = 0x80,
        Bit256 = 0x100,
        Bit512 = 0x200,
        Bit1024 = 0x400,
        Bit2048 = 0x800,
        Bit4096 = 0x1000,
        Bit8192 = 0x2000,
        Bit16384 = 0x4000,
        Bit32768 = 0x8000,
        Bit65536 = 0x10000,
        Bit131072 = 0x20000,
        Bit262144 = 0x40000,
        Bit524288 = 0x80000,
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
            // Primary is always set unless reading the features throws before this point; on
            // failure the result is None.
            returnValue |= FeatureFlags.Primary;

            if (features.HasSbasSupport)
            {
                returnValue |= FeatureFlags.Bit128 | FeatureFlags.Bit256;
            }
            if (features.HasL2Band)
            {
                returnValue |= FeatureFlags.Bit2048 | FeatureFlags.Bit4096;
            }
            if (features.HasL5Band)
            {
                returnValue |= FeatureFlags.Bit32768;
            }
            if (features.HasL1cBand)
            {
                returnValue |= FeatureFlags.Bit131072;
            }
            // Unlike GetSupportTier, these checks use the generation level directly and ignore the
            // full-tier bit.
            if (features.GenerationLevel > 1)
            {
                returnValue |= FeatureFlags.Secondary;

                if (features.HasSbasSupport)
                {
                    returnValue |= FeatureFlags.Bit512;
                }
                if (features.HasL2Band)
                {
                    returnValue |= FeatureFlags.Bit8192;
                }
                if (features.HasL5Band)
                {
                    returnValue |= FeatureFlags.Bit65536;
                }
                if (features.HasL1cBand)
                {
                    returnValue |= FeatureFlags.Bit262144;
                }
            }
            // Level 3 and above also pass the level 1 check, so flags accumulate; for example
            // level 3 with L2 sets Bit2048, Bit4096, Bit8192 and Bit16384.
            if (features.GenerationLevel > 2)
            {
                returnValue |= FeatureFlags.Bit8 | FeatureFlags.Bit16 | FeatureFlags.Bit32;

                if (features.HasSbasSupport)
                {
                    returnValue |= FeatureFlags.Bit1024;
                }
                // There is no L5 flag at this level, so L5 stops at Bit65536.
                if (features.HasL2Band)
                {
                    returnValue |= FeatureFlags.Bit16384;
                }
                if (features.HasL1cBand)
                {
                    returnValue |= FeatureFlags.Bit524288;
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
