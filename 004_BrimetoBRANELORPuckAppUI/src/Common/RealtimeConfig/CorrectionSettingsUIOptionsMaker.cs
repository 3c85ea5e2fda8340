using System;
using System.Collections.Generic;

using Brimeto.GNSSDirect;
using Brimeto.PacificBay.GNSS.Core.Constants;
using Vernacular;
using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;
using OmniSTARSatelliteType = Brimeto.GNSSDirect.OmniSTARSatelliteType;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.RealtimeConfig
{
    /// <summary>
    /// Class containing static methods for converting user selected values in
    /// the UI to their OmniSTAR enumerated type equivalent.
    /// </summary>
    public class CorrectionSettingsUIOptionsMaker
    {
        #region Static Variables

        /// <summary>
        /// All of the Correction Sources that match values defined in OmniSTARSatelliteType
        /// Ordering is significant. Name can change based on Solution Message or Solution Type.
        /// </summary>
        private static readonly List<PrimarySourceType> _primaryCorrectionSources = new List<PrimarySourceType>()
        {
            new PrimarySourceType(PrimarySourceType.CorrectionType.RTXAny, Catalog.GetString("RTX (Any)")),
            new PrimarySourceType(PrimarySourceType.CorrectionType.RTXInternet, Catalog.GetString("RTX (via Internet)")),
            new PrimarySourceType(PrimarySourceType.CorrectionType.RTXSatellite, Catalog.GetString("RTX (via Satellite)")),
            new PrimarySourceType(PrimarySourceType.CorrectionType.Internet, Catalog.GetString("Internet")),
            new PrimarySourceType(PrimarySourceType.CorrectionType.SBAS, Catalog.GetString("SBAS")),
            new PrimarySourceType(PrimarySourceType.CorrectionType.Uncorrected, Catalog.GetString("Uncorrected"))
        };

        /// <summary>
        /// The secondary sources.
        /// </summary>
        private static readonly List<SecondarySourceType> _secondaryCorrectionSources = new List<SecondarySourceType>()
        {
            new SecondarySourceType(Catalog.GetString("SBAS"), RTCBackupSourceType.SBAS),
            new SecondarySourceType(Catalog.GetString("Uncorrected"), RTCBackupSourceType.None)
        };

        /// <summary>
        /// All of the Correction Sources that are specific to Internet sources.
        /// </summary>
        private static readonly List<InternetSourceType> _internetSourceTypes = new List<InternetSourceType>()
        {
            new InternetSourceType(Catalog.GetString("Direct"),Brimeto.GNSSDirect.InternetServerType.Direct),
            new InternetSourceType(Catalog.GetString("NTRIP"),Brimeto.GNSSDirect.InternetServerType.NTRIP),
        };

        /// <summary>
        /// This entry is not part of _internetSourceTypes, so GetInternetServerTypes never returns
        /// it. Its name is not passed through the catalog.
        /// </summary>
        public static InternetSourceType RTXInternet = new InternetSourceType("RTX", InternetServerType.RTX);

        /// <summary>
        /// Gets all of the Correction Sources that are tied to OmniSTARSatelliteType
        /// Ordering is significant. Name can change based on Solution Message or Solution Type
        /// </summary>
        private static List<SatelliteSourceType> _satelliteSources = null;

        /// <summary>
        /// Gets all of the internet and satellite Correction Sources (RTX)
        /// Ordering is significant. Name can change based on Solution Message or Solution Type.
        /// </summary>
        private static List<SatelliteSourceType> SatelliteSources
        {
            get
            {
                // Each read walks the whole frequency table again, but the list is created only
                // once and then reused, so the same instance is returned every time.
                if (_satelliteSources == null)
                {
                    // The capacity is the table size, which is an upper bound because the Auto row
                    // and rows with no display name are never added.
                    _satelliteSources = new List<SatelliteSourceType>(GNSSConstants.OmniSTAR.RTXFrequencies.Count);
                }

                // These starting values never reach the list, because Auto rows are skipped and
                // every other row overwrites both values before it is used.
                string satelliteName = Catalog.GetString("Auto Select");
                OmniSTARSatelliteType type = OmniSTARSatelliteType.AutoSelect;

                foreach (GNSSConstants.OmniSTAR.SVFrequencyEntry rtxEntry in GNSSConstants.OmniSTAR.RTXFrequencies)
                {
                    // Don't want the duplicate "Auto Select" (first element)
                    if (rtxEntry.Satellite != Brimeto.PacificBay.GNSS.Core.Constants.OmniSTARSatelliteType.AutoSelect)
                    {
                        // The name is looked up in the core enum before conversion, because
                        // GetSatelliteSourceName takes the core type.
                        satelliteName = GetSatelliteSourceName(rtxEntry.Satellite);

                        // GetSatelliteSourceName returns an empty string for every value it has no
                        // case for. A row for a value such as Standard or NorthAmerica_Existing is
                        // therefore left out of the list, while rows for Custom and the five
                        // regional satellites are kept.
                        if (!String.IsNullOrEmpty(satelliteName))
                        {
                            // The value is converted by name and not cast, because the numbering
                            // of the two enums differs.
                            type = ConvertSatelliteSource(rtxEntry.Satellite);

                            // The data rate from the table is cast to int for the settings
                            // constructor. The frequency is passed through in hertz.
                            SatelliteSourceType tempSatelliteSource = new SatelliteSourceType(satelliteName,
                                new RTCSettingsOmniSTAR(Brimeto.GNSSDirect.OmniSTARServiceType.RTX, type, rtxEntry.FrequencyHz, (int)rtxEntry.DataRate));

                            // Only the Contains check stops a repeated read from adding the same
                            // source again. It depends on SatelliteSourceType.Equals, which
                            // compares Source alone and ignores the name.
                            if (!_satelliteSources.Contains(tempSatelliteSource))
                            {
                                _satelliteSources.Add(tempSatelliteSource);
                            }
                        }
                    }
                }

                // The shared cached list is returned, not a copy. Changes a caller makes to it are
                // seen by every later caller of GetSatelliteSourceTypes.
                return _satelliteSources;
            }
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Gets the name associated with a satellite source.
        /// </summary>
        /// <param name="satelliteSource">The satellite source.</param>
        /// <returns></returns>
        public static string GetSatelliteSourceName(Brimeto.PacificBay.GNSS.Core.Constants.OmniSTARSatelliteType satelliteSource)
        {
            string sourceString = String.Empty;

            // Only the values listed here produce a name. Any other value leaves sourceString
            // empty, and SatelliteSources reads an empty name as "do not show".
            switch (satelliteSource)
            {
                case Brimeto.PacificBay.GNSS.Core.Constants.OmniSTARSatelliteType.AutoSelect:
                    sourceString = Catalog.GetString("Auto Select");
                    break;

                case Brimeto.PacificBay.GNSS.Core.Constants.OmniSTARSatelliteType.Custom:
                    sourceString = Catalog.GetString("Custom");
                    break;

                case Brimeto.PacificBay.GNSS.Core.Constants.OmniSTARSatelliteType.RTXNA:
                    sourceString = Catalog.GetString("North America (RTXNA)", "Satellite name");
                    break;

                case Brimeto.PacificBay.GNSS.Core.Constants.OmniSTARSatelliteType.RTXSA:
                    sourceString = Catalog.GetString("Latin America (RTXSA)", "Satellite name");
                    break;

                case Brimeto.PacificBay.GNSS.Core.Constants.OmniSTARSatelliteType.RTXEA:
                    sourceString = Catalog.GetString("Europe/Africa (RTXEA)", "Satellite name");
                    break;

                case Brimeto.PacificBay.GNSS.Core.Constants.OmniSTARSatelliteType.RTXAP:
                    sourceString = Catalog.GetString("Asia/Pacific (RTXAP)", "Satellite name");
                    break;

                case Brimeto.PacificBay.GNSS.Core.Constants.OmniSTARSatelliteType.RTXIO:
                    sourceString = Catalog.GetString("Central Asia (RTXIO)", "Satellite name");
                    break;
            }

            // An empty string means "no display name" and never null.
            return sourceString;
        }

        /// <summary>
        /// Public interface to convert a custom satellite source type back into a GNSSDirect type.
        /// Not a perfect translation as the number values don't match from GNSS_Core to GNSSDirect.
        /// </summary>
        /// <param name="satelliteSource"></param>
        /// <returns></returns>
        public static OmniSTARSatelliteType ConvertSatelliteSource(Brimeto.PacificBay.GNSS.Core.Constants.OmniSTARSatelliteType satelliteSource)
        {
            // A value with no case here falls back to Auto, so a new core value is silently sent
            // as Auto until a case is added.
            OmniSTARSatelliteType satelliteType = OmniSTARSatelliteType.AutoSelect;

            // Each case maps a core value to the GNSSDirect value with the same name. The values
            // cannot be cast, because their numbers differ between the two enums.
            switch (satelliteSource)
            {

                case Brimeto.PacificBay.GNSS.Core.Constants.OmniSTARSatelliteType.AutoSelect:
                    satelliteType = OmniSTARSatelliteType.AutoSelect;

                    break;
                case Brimeto.PacificBay.GNSS.Core.Constants.OmniSTARSatelliteType.Custom:
                    satelliteType = OmniSTARSatelliteType.Custom;
                    break;

                case Brimeto.PacificBay.GNSS.Core.Constants.OmniSTARSatelliteType.NorthAmerica_Existing:
                    satelliteType = OmniSTARSatelliteType.NorthAmerica_Existing;
                    break;

                case Brimeto.PacificBay.GNSS.Core.Constants.OmniSTARSatelliteType.EuropeAfrica_Existing:
                    satelliteType = OmniSTARSatelliteType.EuropeAfrica_Existing;
                    break;

                case Brimeto.PacificBay.GNSS.Core.Constants.OmniSTARSatelliteType.AsiaPacific_Existing:
                    satelliteType = OmniSTARSatelliteType.AsiaPacific_Existing;
                    break;

                case Brimeto.PacificBay.GNSS.Core.Constants.OmniSTARSatelliteType.SouthAmerica_Existing:
                    satelliteType = OmniSTARSatelliteType.SouthAmerica_Existing;
                    break;

                case Brimeto.PacificBay.GNSS.Core.Constants.OmniSTARSatelliteType.Extended_new:
                    satelliteType = OmniSTARSatelliteType.Extended_new;
                    break;

                case Brimeto.PacificBay.GNSS.Core.Constants.OmniSTARSatelliteType.Precise_new:
                    satelliteType = OmniSTARSatelliteType.Precise_new;
                    break;

                case Brimeto.PacificBay.GNSS.Core.Constants.OmniSTARSatelliteType.Standard:
                    satelliteType = OmniSTARSatelliteType.Standard;
                    break;

                case Brimeto.PacificBay.GNSS.Core.Constants.OmniSTARSatelliteType.Integrated:
                    satelliteType = OmniSTARSatelliteType.Integrated;
                    break;

                case Brimeto.PacificBay.GNSS.Core.Constants.OmniSTARSatelliteType.Trial:
                    satelliteType = OmniSTARSatelliteType.Trial;
                    break;

                case Brimeto.PacificBay.GNSS.Core.Constants.OmniSTARSatelliteType.RTXNA:
                    satelliteType = OmniSTARSatelliteType.RTXNA;
                    break;

                case Brimeto.PacificBay.GNSS.Core.Constants.OmniSTARSatelliteType.RTXAP:
                    satelliteType = OmniSTARSatelliteType.RTXAP;
                    break;

                case Brimeto.PacificBay.GNSS.Core.Constants.OmniSTARSatelliteType.RTXIO:
                    satelliteType = OmniSTARSatelliteType.RTXIO;
                    break;

                case Brimeto.PacificBay.GNSS.Core.Constants.OmniSTARSatelliteType.RTXEA:
                    satelliteType = OmniSTARSatelliteType.RTXEA;
                    break;

                case Brimeto.PacificBay.GNSS.Core.Constants.OmniSTARSatelliteType.RTXSA:
                    satelliteType = OmniSTARSatelliteType.RTXSA;
                    break;
            }

            // The result is always a defined GNSSDirect value, and Auto is returned for unknown
            // input.
            return satelliteType;
        }

        /// <summary>
        /// Create a list of primary source types for the receiver, based on its capabilities.
        /// </summary>
        /// <param name="capabilities">The receiver capabilities.</param>
        /// <returns></returns>
        public static List<PrimarySourceType> GetPrimarySourceTypes(Brimeto.GNSSDirect.ReceiverCapabilities capabilities)
        {
            // default to all possibilities
            if (capabilities == null)
            {
                // With no capabilities every primary source is offered. A copy is returned, so the
                // caller can change it without touching the static list.
                return new List<PrimarySourceType>(_primaryCorrectionSources);
            }

            // Filtering keeps the order of _primaryCorrectionSources, so the screen lists RTX
            // (Any), RTX (via Internet), RTX (via Satellite), Internet, SBAS and Uncorrected in
            // that order, minus any unsupported entries.
            List<PrimarySourceType> sourceTypes = new List<PrimarySourceType>();

            // sort through all available types
            foreach (PrimarySourceType sourceType in CorrectionSettingsUIOptionsMaker._primaryCorrectionSources)
            {
                // Every CorrectionType present in _primaryCorrectionSources must have a case here,
                // otherwise the default branch throws.
                switch (sourceType.UniqueType)
                {
                    case PrimarySourceType.CorrectionType.RTXAny:
                        // RTX (Any) is offered only when the receiver reports DualRTXCapable, even
                        // if it supports RTX over one of the two paths.
                        if (capabilities.DualRTXCapable)
                        {
                            sourceTypes.Add(sourceType);
                        }
                        break;
                    case PrimarySourceType.CorrectionType.RTXSatellite:
                        if (capabilities.RTXSatelliteCapable)
                        {
                            sourceTypes.Add(sourceType);
                        }
                        break;
                    case PrimarySourceType.CorrectionType.RTXInternet:
                        if (capabilities.RTXInternetCapable)
                        {
                            sourceTypes.Add(sourceType);
                        }
                        break;
                    case PrimarySourceType.CorrectionType.Internet:
                        // Internet is offered when either server kind works.
                        // GetInternetServerTypes then lists only the kinds that are supported, so
                        // with non-null capabilities choosing Internet always leaves at least one
                        // server.
                        if (capabilities.DirectInternetCapable ||
                            capabilities.NTRIPInternetCapable)
                        {
                            sourceTypes.Add(sourceType);
                        }
                        break;
                    case PrimarySourceType.CorrectionType.SBAS:
                        // to allow uncorrected to be changed to SBAS again
                        if (capabilities.ConfigurationCapable)
                        {
                            sourceTypes.Add(sourceType);
                        }
                        break;
                    case PrimarySourceType.CorrectionType.Uncorrected:
                        // always supported
                        sourceTypes.Add(sourceType);
                        break;
                    default:

                        // This is reached only when an entry is added to _primaryCorrectionSources
                        // without a matching case, and then the whole list fails to build.
                        throw new ArgumentException();
                }
            }

            // Uncorrected is added unconditionally, so for non-null capabilities the list is never
            // empty.
            return sourceTypes;
        }

        /// <summary>
        /// Create a list of secondary source types for the receiver, based on its capabilities.
        /// Not subject to change at this time.
        /// </summary>
        /// <param name="capabilities">The receiver capabilities.</param>
        /// <returns></returns>
        public static List<SecondarySourceType> GetSecondarySourceTypes(Brimeto.GNSSDirect.ReceiverCapabilities capabilities)
        {
            // coded this way for completeness in allowing capabilities to be checked.
            return new List<SecondarySourceType>(_secondaryCorrectionSources);
        }

        /// <summary>
        /// Creates a list of internet server types for the receiver, based on its capabilities.
        /// </summary>
        /// <param name="capabilities">The receiver capabilities.</param>
        /// <returns></returns>
        public static List<InternetSourceType> GetInternetServerTypes(Brimeto.GNSSDirect.ReceiverCapabilities capabilities)
        {
            // default to all possibilities
            if (capabilities == null)
            {
                // With no capabilities both Direct and NTRIP are offered. A copy is returned, so
                // the static list cannot be changed by callers.
                return new List<InternetSourceType>(_internetSourceTypes);
            }

            List<InternetSourceType> serverTypes = new List<InternetSourceType>();

            // sort through all available types
            foreach (InternetSourceType sourceType in _internetSourceTypes)
            {
                // The switch tests the server type, not the display name, so translated names do
                // not affect the filtering.
                switch (sourceType.SourceType)
                {
                    case InternetServerType.Direct:
                        if (capabilities.DirectInternetCapable)
                        {
                            serverTypes.Add(sourceType);
                        }
                        break;
                    case InternetServerType.NTRIP:
                        if (capabilities.NTRIPInternetCapable)
                        {
                            serverTypes.Add(sourceType);
                        }
                        break;
                    // Any other server type is skipped quietly, unlike the primary list, which
                    // throws.
                    default:
                        break;
                }
            }

            // This list can be empty when the receiver supports neither Direct nor NTRIP. In that
            // case GetPrimarySourceTypes also leaves out Internet.
            return serverTypes;
        }

        /// <summary>
        /// Gets the satellite server types.
        /// </summary>
        /// <param name="capabilities">The receiver capabilities.</param>
        /// <returns></returns>
        public static List<SatelliteSourceType> GetSatelliteSourceTypes(Brimeto.GNSSDirect.ReceiverCapabilities capabilities)
        {
            // Currently, don't cull based on capabilities... 
            return CorrectionSettingsUIOptionsMaker.SatelliteSources;
        }

        #endregion

        /// <summary>
        /// Internal opaque class for storing primary correction sources.
        /// </summary>
        public class PrimarySourceType
        {
            /// <summary>
            /// The numeric order of these values is not the display order. The display order comes
            /// from _primaryCorrectionSources, and values are matched by name in
            /// GetPrimarySourceTypes.
            /// </summary>
            public enum CorrectionType
            {
                Uncorrected,
                SBAS,
                Internet,
                RTXInternet,
                RTXSatellite,
                RTXAny
            }

            #region Properties

            /// <summary>
            /// Gets the name of the channel.
            /// </summary>
            /// <value>
            /// The name of the channel.
            /// </value>
            public string Name { get; private set; }

            /// <summary>
            /// Gets the type of the primary correction type.
            /// </summary>
            /// <value>
            /// The type of the primary correction type.
            /// </value>
            public CorrectionType UniqueType { get; private set; }

            /// <summary>
            /// Gets the prompt.
            /// </summary>
            /// <value>
            /// The prompt.
            /// </value>
            public string Prompt
            {
                // The prompt is looked up on every read, so it follows the current language. Names
                // in the static lists are looked up once, when the class is first initialized.
                get
                {
                    return Catalog.GetString("Primary");
                }
            }

            #endregion

            /// <summary>
            /// The display name is stored as given, and only uniqueType takes part in equality.
            /// </summary>
            public PrimarySourceType(CorrectionType uniqueType, string displayName)
            {
                this.Name = displayName;
                this.UniqueType = uniqueType;
            }

            #region Overrides

            /// <summary>
            /// Determines whether the specified <see cref="object" />, is equal to this instance.
            /// </summary>
            /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
            /// <returns>
            ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
            /// </returns>
            public override bool Equals(object obj)
            {
                PrimarySourceType sourceObj = obj as PrimarySourceType;

                if (sourceObj == null)
                {
                    return false;
                }

                // Two entries are equal when their correction type matches, whatever their names,
                // so an entry built with a name in another language still matches the one in the
                // list.
                return (sourceObj.UniqueType == this.UniqueType);
            }

            /// <summary>
            /// Returns a hash code for this instance.
            /// </summary>
            /// <returns>
            /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
            /// </returns>
            public override int GetHashCode()
            {
                // The hash uses only the field that Equals compares, which keeps lookups
                // consistent with equality.
                return this.UniqueType.GetHashCode();
            }

            #endregion
        }

        /// <summary>
        /// Internal opaque class for storing secondary correction sources.
        /// </summary>
        public class SecondarySourceType
        {
            #region Properties

            /// <summary>
            /// Gets the name.
            /// </summary>
            /// <value>
            /// The name.
            /// </value>
            public string Name { get; private set; }

            /// <summary>
            /// Gets the type of the source (internal GNSSDirect RTCBackupSourceType)
            /// </summary>
            /// <value>
            /// The type of the source.
            /// </value>
            public RTCBackupSourceType SourceType { get; private set; }

            /// <summary>
            /// Gets the prompt.
            /// </summary>
            /// <value>
            /// The prompt.
            /// </value>
            public string Prompt
            {
                get
                {
                    return Catalog.GetString("Secondary");
                }
            }

            #endregion

            public SecondarySourceType(string displayName, RTCBackupSourceType sourceType)
            {
                this.Name = displayName;
                this.SourceType = sourceType;
            }

            #region Overrides

            /// <summary>
            /// Determines whether the specified <see cref="object" />, is equal to this instance.
            /// </summary>
            /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
            /// <returns>
            ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
            /// </returns>
            public override bool Equals(object obj)
            {
                SecondarySourceType sourceObj = obj as SecondarySourceType;

                if (sourceObj == null)
                {
                    return false;
                }

                // Equality uses only the backup source type, and the display name is ignored.
                return (sourceObj.SourceType == this.SourceType);
            }

            /// <summary>
            /// Returns a hash code for this instance.
            /// </summary>
            /// <returns>
            /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
            /// </returns>
            public override int GetHashCode()
            {
                return this.SourceType.GetHashCode();
            }

            #endregion
        }

        /// <summary>
        /// Internal opaque class for storing internet server types. 
        /// </summary>
        public class InternetSourceType
        {
            #region Properties

            /// <summary>
            /// Gets the name.
            /// </summary>
            /// <value>
            /// The name.
            /// </value>
            public string Name { get; private set; }

            /// <summary>
            /// Gets the type of the source. (internal GNSSDirect InternetServerType)
            /// </summary>
            /// <value>
            /// The type of the source.
            /// </value>
            public InternetServerType SourceType { get; private set; }

            /// <summary>
            /// Gets the prompt.
            /// </summary>
            /// <value>
            /// The prompt.
            /// </value>
            public string Prompt
            {
                get
                {
                    return Catalog.GetString("Server");
                }
            }

            #endregion

            public InternetSourceType(string displayName, InternetServerType sourceType)
            {
                this.Name = displayName;
                this.SourceType = sourceType;
            }

            #region Overrides

            /// <summary>
            /// Determines whether the specified <see cref="object" />, is equal to this instance.
            /// </summary>
            /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
            /// <returns>
            ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
            /// </returns>
            public override bool Equals(object obj)
            {
                InternetSourceType sourceObj = obj as InternetSourceType;

                if (sourceObj == null)
                {
                    return false;
                }

                // Equality uses only the server type, and the display name is ignored.
                return (sourceObj.SourceType == this.SourceType);
            }

            /// <summary>
            /// Returns a hash code for this instance.
            /// </summary>
            /// <returns>
            /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
            /// </returns>
            public override int GetHashCode()
            {
                return this.SourceType.GetHashCode();
            }

            #endregion

        }

        /// <summary>
        /// Internal opaque class for storing satellite server types.
        /// </summary>
        public class SatelliteSourceType
        {
            #region Properties

            /// <summary>
            /// Gets the name.
            /// </summary>
            /// <value>
            /// The name.
            /// </value>
            public string Name { get; private set; }

            /// <summary>
            /// Gets the source. (internal GNSSDirect RTCSettingsOmniSTAR, not the server type)
            /// </summary>
            /// <value>
            /// The source.
            /// </value>
            public RTCSettingsOmniSTAR Source { get; private set; }

            /// <summary>
            /// Gets the prompt.
            /// </summary>
            /// <value>
            /// The prompt.
            /// </value>
            public string Prompt
            {
                get
                {
                    return Catalog.GetString("Satellite Source");
                }
            }

            #endregion

            public SatelliteSourceType(string displayName, RTCSettingsOmniSTAR source)
            {
                this.Name = displayName;
                this.Source = source;
            }

            #region Overrides

            /// <summary>
            /// Determines whether the specified <see cref="object" />, is equal to this instance.
            /// </summary>
            /// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
            /// <returns>
            ///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
            /// </returns>
            public override bool Equals(object obj)
            {
                SatelliteSourceType sourceObj = obj as SatelliteSourceType;

                if (sourceObj == null)
                {
                    return false;
                }

                // The settings objects are compared with ==. This decides whether SatelliteSources
                // treats two rows as duplicates.
                return (sourceObj.Source == this.Source);
            }

            /// <summary>
            /// Returns a hash code for this instance.
            /// </summary>
            /// <returns>
            /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
            /// </returns>
            public override int GetHashCode()
            {
                // The hash comes from Source alone, to match Equals. A null Source would throw
                // here.
                return this.Source.GetHashCode();
            }

            #endregion
        }

        /// <summary>
        /// RTX Configuration scheme
        /// </summary>
        public class SatelliteSelectionType
        {
            /// <summary>
            /// Gets or sets the type.
            /// </summary>
            /// <value>
            /// The type.
            /// </value>
            public UserSettingsValues.SatelliteSelectionMethodType Type { get; set; }

            /// <summary>
            /// Gets or sets the name.
            /// </summary>
            /// <value>
            /// The name.
            /// </value>
            public string Name { get; set; }
        }

        /// <summary>
        /// RTX Data Rate Choices
        /// </summary>
        public class SatelliteDataRateType
        {
            /// <summary>
            /// Gets or sets the name.
            /// </summary>
            /// <value>
            /// The name.
            /// </value>
            public string Name
            {
                get;
                set;
            }
        }
    }
}
