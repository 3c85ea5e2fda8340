using System;

namespace Brimeto.GNSSDirect
{
    /// <summary>
    /// Combination of <see cref="SourceBaseType"/> and integer,
    /// </summary>
    [CLSCompliantEx(true)]
    public enum SourceBaseType : int
    {
        /// <summary>
        /// A nearby base is selected automatically. If the semi-automatic type is selected and no base is found,
        /// then <see cref="OmniSTARStatusType"/> will turn off.
        /// </summary>
        Auto = 0,

        /// <summary>
        /// The user specifies the base (with a unique number). The base station may be active or not.
        /// </summary>
        SingleBase = 1,

        /// <summary>
        /// Two-dimensional grids to apply region-specific patterns.
        /// </summary>
        VRS = 2
    }

    /// <summary>
    /// Allows partial updating of the current corrector receiver settings.
    /// </summary>
    [CLSCompliantEx(true)]
    [Flags]
    public enum ApplyFlagType
    {
        /// <summary>
        /// No flags.
        /// </summary>
        None = 0x00,
        /// <summary>
        /// RTK corrections.
        /// </summary>
        RTX = 0x01,
        /// <summary>
        /// All settings
        /// </summary>
        All = 0xFFFF
    }

    /// <summary>
    /// The parts of the receiver configuration that are changed.
    /// </summary>
    [CLSCompliantEx(true)]
    [Flags]
    public enum ReceiverConfigurationChangeset : int
    {
        /// <summary>
        /// No changes.
        /// </summary>
        None = 0x00,
        /// <summary>
        /// Receiver settings.
        /// </summary>
        ReceiverSettings = 0x01,
        /// <summary>
        /// Realtime settings.
        /// </summary>
        RealtimeSettings = 0x02
    }

    /// <summary>
    /// The type of satellite constellation.
    /// </summary>
    [CLSCompliantEx(true)]
    public enum GNSSType : int
    {
        /// <summary>
        /// Invalid
        /// </summary>
        Invalid = 0,
        /// <summary>
        /// GPS
        /// </summary>
        GPS = 1,
        /// <summary>
        /// SBAS
        /// </summary>
        SBAS = 2,
        /// <summary>
        /// Glonass
        /// </summary>
        GLONASS = 3,
        /// <summary>
        /// Galileo
        /// </summary>
        Galileo = 4,
        /// <summary>
        /// QZSS
        /// </summary>
        QZSS = 5,
        /// <summary>
        /// Beidou
        /// </summary>
        BeiDou = 6,
        /// <summary>
        /// Omnistar
        /// </summary>
        OmniSTAR = 7,
        /// <summary>
        /// Any other system
        /// </summary>
        Other = 8
    }

    /// <summary>
    /// The source of corrections.
    /// </summary>
    /// <seealso cref="RTCStatus.Source"/>
    [CLSCompliantEx(true)]
    public enum RTCSourceType : int
    {
        /// <summary>
        /// No corrector.
        /// </summary>
        None = 0,
        /// <summary>
        /// Unknown corrector.
        /// </summary>
        Unknown = 1,
        /// <summary>
        /// Internet corrector.
        /// </summary>
        Internet = 2,
        /// <summary>
        /// OmniSTAR corrector.
        /// </summary>
        OmniSTAR = 3,
        /// <summary>
        /// SBAS corrector.
        /// </summary>
        SBAS = 4,
        /// <summary>
        /// Internet and OmniSTAR corrector.
        /// </summary>
        OmniSTAR_and_Internet = 5
    }

    /// <summary>
    /// The status of OmniSTAR corrections.
    /// </summary>
    [CLSCompliantEx(true)]
    public enum OmniSTARStatusType : int
    {
        /// <summary>
        /// No corrections.
        /// </summary>
        None = 0,
        /// <summary>
        /// Corrections are not being used, either due to user configuration (i.e. this correction source is disabled), or
        /// no satellite visibility.
        /// </summary>
        Off = 1,
        /// <summary>
        /// Searching for a satellite from the list of satellites. If a satellite is acquired, convergence
        /// speed may be increased via a spot-beam satellite. If the real-time corrections are only useful
        /// if theyhave acquired a spot-beam satellite, the semi-auto track type is selected.
        /// </summary>
        Searching = 2,
        /// <summary>
        /// This type of signal provides convergence in the order of 1 to 3 minutes, but there is a slight
        /// degradation in accuracy compared to proper differential positioning. It uses real-time differential
        /// corrections from one base station, selected from a list of unique base station numbers. The user can
        /// force an acquisition on a slave station. A slave station is equipped with a special cable that
        /// receives differential corrections and forwards them to a radio. A link connects the receiver to the
        /// master station. The slave station can be close to the master station (within 200 m). If
        /// corrections are used at the master station, these corrections are sent to the slave station before
        /// starting the RTK algorithm to provide centimeter-level accuracy. The auto track type searches for a satellite
        /// but no spot-beam satellite. Convergence speed and accuracy are lower than that of the semi-
        /// auto track type. 
        /// </summary>
        Acquired = 3
    }

    /// <summary>
    /// The type of OmniSTAR correction being used
    /// </summary>
    [CLSCompliantEx(true)]
    public enum OmniSTARServiceType : int
    {
        /// <summary>
        /// The current OmniSTAR is off.
        /// </summary>
        Off = 0,
        /// <summary>
        /// See "auto track type" (refer to OmniSTARStatusType).
        /// </summary>
        AutoTrack = 1,
        /// <summary>
        /// User specifies the satellite number. The receiver cannot search for OmniSTAR satellites.
        /// </summary>
        VBS = 2,
        /// <summary>
        /// OmniSTAR XP correction
        /// </summary>
        XP = 3,
        /// <summary>
        /// OmniSTAR HP correction
        /// </summary>
        HP = 4,
        /// <summary>
        /// Combination of XP and HP workin together.
        /// </summary>
        HPXP = 5,
        /// <summary>
        /// OmniSTAR G2 correction
        /// </summary>
        G2 = 6,
        /// <summary>
        /// Combination of G2 and HP working together
        /// </summary>
        HPG2 = 7,
        /// <summary>
        /// OmniSTAR RTX correction
        /// </summary>
        RTX = 8
    }

    /// <summary>
    /// The satellite type for OmniSTAR.
    /// </summary>
    [CLSCompliantEx(true)]
    public enum OmniSTARSatelliteType : int
    {
        /// <summary>
        /// No satellites
        /// </summary>
        AutoSelect = 0,
        /// <summary>
        /// User-specified satellite ID
        /// </summary>
        Custom = 1,
        /// <summary>
        /// Inmasat IOR
        /// </summary>
        IOR = 3,
        /// <summary>
        /// Inmasat POR
        /// </summary>
        POR = 4,
        /// <summary>
        /// Inmasat EAST
        /// </summary>
        ESAT = 5,
        /// <summary>
        /// Inmasat WEST
        /// </summary>
        AORW = 7,
        /// <summary>
        /// Inmasat ASAT
        /// </summary>
        ASAT = 8,
        /// <summary>
        /// Inmasat AUSTRALIA
        /// </summary>
        AUSAT = 9,
        /// <summary>
        /// Inmasat MSVWEST
        /// </summary>
        MSVW = 10,
        /// <summary>
        /// Inmasat MSVCENT
        /// </summary>
        MSVC = 11,
        /// <summary>
        /// Inmasat MSVEAST
        /// </summary>
        MSVE = 12,
        /// <summary>
        /// Inmasat AMER
        /// </summary>
        RTXAP = 15,
        /// <summary>
        /// Inmasat AFRICA
        /// </summary>
        RTXSA = 17,
        /// <summary>
        /// Inmasat INDIAN OCEAN
        /// </summary>
        RTXIO = 19,
        /// <summary>
        /// Inmasat NORTH ATL.
        /// </summary>
        RTXNA = 20,
        /// <summary>
        /// Inmasat EAST ATL.
        /// </summary>
        RTXEA = 21,
        /// <summary>
        /// Service satellites the app's option lists name; the service reports none of them.
        /// </summary>
        NorthAmerica_Existing = 22,
        EuropeAfrica_Existing = 23,
        AsiaPacific_Existing = 24,
        SouthAmerica_Existing = 25,
        Extended_new = 26,
        Precise_new = 27,
        Standard = 28,
        Integrated = 29,
        Trial = 30
    }

    /// <summary>
    /// Exemption types that can be applied to an existing OmniSTAR subscription.
    /// </summary>
    [CLSCompliantEx(true)]
    public enum RTXExemptionType : int
    {
        /// <summary>
        /// No exemption.
        /// </summary>
        None = 0,
        /// <summary>
        /// E1 exemption.
        /// </summary>
        E1 = 1,
        /// <summary>
        /// E2 exemption.
        /// </summary>
        E2 = 2,
        /// <summary>
        /// E3 exemption.
        /// </summary>
        E3 = 3
    }

    /// <summary>
    /// Subscription types for OmniSTAR RTX corrections.
    /// </summary>
    [CLSCompliantEx(true)]
    public enum RTXSubscriptionType : int
    {
        /// <summary>
        /// No subscription.
        /// </summary>
        None = 0,
        /// <summary>
        /// This center-point subscription provides the best performance for static applications because it provides the
        /// smallest positioning errors for a given duration or fee. Disruptions can still occur in obstructed conditions and
        /// when sitting still.
        /// </summary>
        CenterPoint = 1,
        /// <summary>
        /// This range-basedsubscription provides the best performance for semi-static use in obstructed and light motion
        /// conditions at a compromisecost and performance between center-point and field versions of the subscription.
        /// Outages will occur when the diameter of the motion envelope is exceeded. Disruptions can be minimized by using
        /// the smallest range possible and combined with RTK. The default range is 5 km.
        /// </summary>
        RangePoint = 2,
        /// <summary>
        /// This field subscription provides the best performance for at higher cost compared to other subscription types.
        /// Use this subscription when disruptions are not permitted at any location within the coverage area 
        /// whether the receiver is static, moving, or experiencing tree-top multipath.
        /// </summary>
        FieldPoint = 3,
        /// <summary>
        /// ViewPoint subscription.
        /// </summary>
        ViewPoint = 4,
    }
}
