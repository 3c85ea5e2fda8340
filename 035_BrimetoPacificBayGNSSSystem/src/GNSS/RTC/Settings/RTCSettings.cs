using System;
using System.Globalization;
using Brimeto.PacificBay.GNSS.System.GNSS.RTC.Types;

namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings
{
    /// <summary>
    /// 
    /// Represents the general RTC settings.
    /// 
    /// </summary>
    public class RTCSettings : IRTCSettings
    {
        #region Properties
        /// <summary>
        /// 
        /// The primary RTC source.
        /// 
        /// </summary>
        public RTCSourceType Source { get; set; }

        /// <summary>
        /// 
        /// The backup RTC source.
        /// 
        /// </summary>
        public RTCBackupSourceType BackupSource { get; set; }

        /// <summary>
        /// 
        /// The maximum age of the RTC corrections.
        /// 
        /// </summary>
        public RTCAgeLimit RTCAgeLimit { get; set; }

        /// <summary>
        /// 
        /// The antenna type.
        /// 
        /// </summary>
        public int AntennaType { get; set; }
        #endregion

        #region ctor
        /// <summary>
        /// 
        /// Initializes a new instance of the RTCSettings class.
        /// 
        /// </summary>
        public RTCSettings()
        {
            Source = RTCSourceType.None;
            BackupSource = RTCBackupSourceType.None;
            // The property has the same name as its type. C# resolves RTCAgeLimit.TwoMinutes
            // against the type here, not against the property.
            RTCAgeLimit = RTCAgeLimit.TwoMinutes;
            // AntennaType starts at -1 rather than 0, so a default instance is unequal to one
            // whose antenna type is set to 0.
            AntennaType = -1;
        }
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
            // InvariantCulture keeps AntennaType formatted the same on every machine.
            return string.Format(CultureInfo.InvariantCulture,
                "[Source: {0}, BackupSource: {1}, RTCAgeLimit: {2}, AntennaType: {3}]",
                Source, BackupSource, RTCAgeLimit, AntennaType);
        }
        #endregion

        #region Clone

        #region Public Methods

        /// <summary>
        /// 
        /// Creates a deep copy of the <see cref="RTCSettings">RTC settings</see>.
        /// 
        /// </summary>
        /// <returns>
        /// 
        /// An copy of the <see cref="RTCSettings">RTC settings</see>.
        /// 
        /// </returns>
        public IRTCSettings Clone()
        {
            // Clone is the only caller of the private copy constructor and always passes this, so
            // that constructor never receives null.
            return new RTCSettings((IRTCSettings)this);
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
        /// <param name="lhs">
        /// 
        /// Left hand operand.
        /// 
        /// </param>
        /// <param name="rhs">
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
            RTCSettings lhs,
            IRTCSettings rhs)
        {
            // object.Equals settles same-reference and null operands, then calls Equals(object).
            return object.Equals(lhs, rhs);
        }

        /// <summary>
        /// 
        /// Indicates whether the two instances are not equal.
        /// 
        /// </summary>
        /// <param name="lhs">
        /// 
        /// Left hand operand.
        /// 
        /// </param>
        /// <param name="rhs">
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
            RTCSettings lhs,
            IRTCSettings rhs)
        {
            return !(lhs == rhs);
        }

        #endregion

        #region Hidden members

        /// <summary>
        /// 
        /// Fetches unique hashcode associated with the object.
        /// 
        /// <para>
        /// 
        /// Due to the mutable nature of the type this method always returns a 
        /// constant value of 0.
        /// 
        /// </para>
        /// </summary>
        /// <returns>
        /// 
        /// A hashcode suitable for use in hashing algorithms and 
        /// data structures such as a hash table.
        /// 
        /// </returns>
        public override int GetHashCode()
        {
            // Only rely on the immutable instances.  
            // This is less than ideal, but has to be done due to 
            // the mutable nature of this type.
            return 0;
        }

        #endregion

        #region object implementations

        /// <summary>
        /// 
        /// Indicates whether an instance is equal to another.
        /// 
        /// </summary>
        /// <param name="obj">
        /// 
        /// An object to compare to this instance.
        /// 
        /// </param>
        /// <returns>
        /// 
        /// True if <paramref name="obj" /> is an instance of RTCSettings 
        /// and has the same values as the instance; false otherwise.
        /// 
        /// </returns>
        public override bool Equals(
            object obj)
        {
            // Only RTCSettings and its subclasses get past the as-cast. Other IRTCSettings
            // implementations compare unequal.
            return Equals((IRTCSettings)(obj as RTCSettings));
        }

        #endregion

        #region IEquatable implementations
        /// <summary>
        /// 
        /// Indicates whether the current RTCSettings object and another 
        /// RTCSettings object are equal.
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
            IRTCSettings other)
        {
            // other is typed as the interface, so this is a reference comparison, not the
            // overloaded operator.
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Only the exact same runtime type can be equal.
            if (other.GetType() != GetType())
                return false;

            return Source == other.Source
                && BackupSource == other.BackupSource
                && RTCAgeLimit == other.RTCAgeLimit
                && AntennaType == other.AntennaType;
        }

        #endregion

        #endregion

        #region ctor
        /// <summary>
        /// 
        /// Provides a deep copy constructor for instances of RTCSettings class.
        /// 
        /// </summary>
        /// <param name="other">
        /// 
        /// The instance to copy properties from.
        /// 
        /// </param>
        private RTCSettings(
            IRTCSettings other)
        {
            // No null check is made here. The only caller is Clone, which passes this.
            Source = other.Source;
            BackupSource = other.BackupSource;
            RTCAgeLimit = other.RTCAgeLimit;
            AntennaType = other.AntennaType;
        }
        #endregion
    }
}
