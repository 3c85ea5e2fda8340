using System;
using System.Globalization;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types;

namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings
{
    /// <summary>
    /// 
    /// Represents a settings instance for RTKRadio settings.
    /// 
    /// </summary>
    public class RTCSettingsRTKRadio : IRTCSettingsRTKRadio
    {
        #region Properties

        /// <summary>
        /// 
        /// The behavior of the rover receiver when the base station parameters change.
        /// 
        /// </summary>
        public RTKRadioFlagType RTKFlags { get; set; }

        /// <summary>
        /// 
        /// The RTK mode of the receiver.
        /// 
        /// </summary>
        public RTKRadioModeType RTKMode { get; set; }

        /// <summary>
        /// 
        /// The type of RTK operation.
        /// 
        /// </summary>
        public RTKRadioApplicationType RTKApplication { get; set; }

        /// <summary>
        /// 
        /// The mode used for INS aiding.
        /// 
        /// </summary>
        public RTKRadioINSModeType INSMode { get; set; }

        /// <summary>
        /// 
        /// The base station ID. Range 0-255.
        /// 
        /// </summary>
        public int StationID { get; set; }

        /// <summary>
        /// 
        /// Should the RTK Radio be activated or not
        /// 
        /// </summary>
        public bool EnableRTKRadio { get; set; }

        /// <summary>
        /// 
        /// The channel ID of the RTK Radio. Range 1-16 for 450S, 451 for all others
        /// 
        /// </summary>
        public int RTKRadioChannelID { get; set; }

        /// <summary>
        /// 
        /// The base mode of the RTK Radio
        /// 
        /// </summary>
        public RTKRadioBaseModeType RTKRadioBaseMode { get; set; }
       
        #endregion

        #region string implementation
        /// <summary>
        /// 
        /// Gets a string representing the current instance.
        /// 
        /// </summary>
        /// <returns>
        /// 
        /// A description of the current instance.
        /// 
        /// </returns>
        public override string ToString()
        {
            // Placeholder indices must line up with the argument order. A reordered argument
            // prints under the wrong label without any error.
            return string.Format(CultureInfo.InvariantCulture,
                "[RTKFlags: {0}, RTKMode: {1}, RTKApplication: {2}, INSMode: {3}, StationID: {4}, EnableRTKRadio: {5}, RTKRadioChannelID: {6}, RTKRadioBaseMode: {7}]",
                RTKFlags, RTKMode, RTKApplication, INSMode, StationID, EnableRTKRadio, RTKRadioChannelID, RTKRadioBaseMode);
        }

        #endregion

        #region ctor
        /// <summary>
        /// 
        /// Initializes a new instance of the RTCSettingsRTKRadio class.
        /// 
        /// </summary>
        public RTCSettingsRTKRadio()
        {
            RTKFlags = RTKRadioFlagType.DontRestartRoverRTK;
            RTKMode = RTKRadioModeType.Roving;
            RTKApplication = RTKRadioApplicationType.RTK1;
            INSMode = RTKRadioINSModeType.RTK;
            // 255 is the top of the documented 0-255 range. No setter enforces that range.
            StationID = 255;
            EnableRTKRadio = true;
            RTKRadioChannelID = 0;
            RTKRadioBaseMode = RTKRadioBaseModeType.TT450s_9600;
        }

        /// <summary>
        /// 
        /// Deep copy constructor
        /// 
        /// </summary>
        private RTCSettingsRTKRadio(
            RTKRadioFlagType rtkFlags,
            RTKRadioModeType rtkMode,
            RTKRadioApplicationType rtkApplication,
            RTKRadioINSModeType insMode,
            int stationID,
            bool enableRTKRadio,
            int rtkRadioChannelID,
            RTKRadioBaseModeType rtkRadioBaseMode)
        {
            // Arguments are positional. stationID and rtkRadioChannelID are both int, so passing
            // them in the wrong order compiles without error.
            RTKFlags = rtkFlags;
            RTKMode = rtkMode;
            RTKApplication = rtkApplication;
            INSMode = insMode;
            StationID = stationID;
            EnableRTKRadio = enableRTKRadio;
            RTKRadioChannelID = rtkRadioChannelID;
            RTKRadioBaseMode = rtkRadioBaseMode;
        }

        #endregion

        #region Clone

        #region Public Methods

        /// <summary>
        /// 
        /// Creates a deep copy of the <see cref="RTCSettingsRTKRadio">RTK radio settings</see>.
        /// 
        /// </summary>
        /// <returns>
        /// 
        /// An copy of the <see cref="RTCSettingsRTKRadio">RTK radio settings</see>.
        /// 
        /// </returns>
        public virtual IRTCSettingsRTKRadio Clone()
        {
            // The argument order must match the private constructor exactly. A new property needs
            // adding here, in that constructor, in Equals and in ToString.
            return new RTCSettingsRTKRadio(RTKFlags, RTKMode,
                RTKApplication, INSMode, StationID, EnableRTKRadio, RTKRadioChannelID, RTKRadioBaseMode);
        }

        #endregion

        #endregion

        #region Equality

        #region Public operators

        /// <summary>
        /// 
        /// Indicates whether the two instances are equal.
        /// 
        /// </summary>
        /// <param name="first">
        /// 
        /// Left hand operand.
        /// 
        /// </param>
        /// <param name="second">
        /// 
        /// Right hand operand.
        /// 
        /// </param>
        /// <returns>
        /// 
        /// True if values are equivalent; false otherwise.
        /// 
        /// </returns>
        public static bool operator ==(
            RTCSettingsRTKRadio first, IRTCSettingsRTKRadio second)
        {
            // object.Equals settles same-reference and null operands, then calls Equals(object).
            return object.Equals(first, second);
        }

        /// <summary>
        /// 
        /// Indicates whether the two instances are not equal.
        /// 
        /// </summary>
        /// <param name="first">
        /// 
        /// Left hand operand.
        /// 
        /// </param>
        /// <param name="second">
        /// 
        /// Right hand operand.
        /// 
        /// </param>
        /// <returns>
        /// 
        /// False if values are equivalent; true otherwise.
        /// 
        /// </returns>
        public static bool operator !=(
            RTCSettingsRTKRadio first, IRTCSettingsRTKRadio second)
        {
            return !(first == second);
        }

        #endregion

        #region object implementations

        /// <summary>
        /// 
        /// Indicates whether an instance is equal to another.
        /// 
        /// </summary>
        /// <param name="other">
        /// 
        /// An object to compare to this instance.
        /// 
        /// </param>
        /// <returns>
        /// 
        /// True if <paramref name="other" /> is an instance of 
        /// RTCSettingsRTKRadio and has the same value as the instance; 
        /// false otherwise.
        /// 
        /// </returns>
        public override bool Equals(object other)
        {
            // Any IRTCSettingsRTKRadio passes this cast, but the GetType check in Equals still
            // rejects other classes.
            return Equals(other as IRTCSettingsRTKRadio);
        }

        #endregion

        #region IEquatable implementations

        /// <summary>
        /// 
        /// Returns a value indicating whether the current instance is equal to another 
        /// object of the same type.
        /// 
        /// </summary>
        /// <param name="other">
        /// 
        /// The object to compare with the current object.
        /// 
        /// </param>
        /// <returns>
        /// 
        /// True if the current object is equal to the other parameter; otherwise, false.
        /// 
        /// </returns>
        public bool Equals(
            IRTCSettingsRTKRadio other)
        {
            // other is typed as the interface, so this is a reference comparison, not the
            // overloaded operator.
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Only the exact same runtime type can be equal.
            if (GetType() != other.GetType())
                return false;

            // Every property copied by Clone must also be compared here. Otherwise two instances
            // could differ while still comparing equal.
            return RTKFlags == other.RTKFlags
                && RTKMode == other.RTKMode
                && RTKApplication == other.RTKApplication
                && INSMode == other.INSMode
                && StationID == other.StationID
                && EnableRTKRadio == other.EnableRTKRadio
                && RTKRadioChannelID == other.RTKRadioChannelID
                && RTKRadioBaseMode == other.RTKRadioBaseMode;
        }

        /// <summary>
        /// 
        /// Fetches unique hashcode associated with the instance.
        /// 
        /// <para>
        /// 
        /// Two equal objects return the same value, however the value
        /// is not guaranteed to be unique if values in the instance change.
        /// 
        /// </para>
        /// </summary>
        /// <returns>
        /// 
        /// A hashcode for this instance suitable for use in hashing algorithms 
        /// and data structures such as a hash table.
        /// 
        /// <para>
        /// 
        /// Due to the mutable nature of the type this method always returns a 
        /// constant value of 0.
        /// 
        /// </para>
        /// </returns>
        public override int GetHashCode()
        {
            // Only rely on the immutable instances.  
            // This is less than ideal, but has to be done due to 
            // the mutable nature of this type.
            return 0;
        }

        #endregion

        #endregion
    }
}
