using System;

namespace Brimeto.GNSSDirect
{
    /// <summary>
    /// Holds the RTC settings that apply to the selected source.
    /// </summary>
    [CLSCompliantEx(true)]
    public sealed class RTCSettings : SettingsBase, IEquatable<RTCSettings>
    {
        /// <summary>
        /// Constructs a RTCSettings with default parameters.
        /// </summary>
        public RTCSettings()
        {
            // Defaults are no source, no backup and antenna type 0. Setting them here raises
            // nothing observable, since no handler can be attached yet.
            this.Source = RTCSourceType.None;
            this.BackupSource = RTCBackupSourceType.None;
            // 0 is also the value RTCStatus reports for an unknown or unsupported antenna.
            this.AntennaType = 0;
        }

        /// <summary>
        /// Constructs a deep copy from a RTCSettings
        /// </summary>
        /// <param name="other">RTCSettings to create copy from.</param>
        public RTCSettings(RTCSettings other)
        {
            // A null other throws NullReferenceException on this first read.
            this.Source = other.Source;
            this.BackupSource = other.BackupSource;
            this.AntennaType = other.AntennaType;
        }

        /// <summary>
        /// Constructs a deep copy.
        /// </summary>
        /// <returns>A deep copy of this RTCSettings.</returns>
        public RTCSettings Clone()
        {
            return new RTCSettings(this);
        }

        // private data
        private RTCSourceType _source;
        private RTCBackupSourceType _backupSource;
        private int _antennaType;

        /// <summary>
        /// Sets the preferred RTC data source type.
        /// </summary>
        /// <returns>The preferred RTC data source type.</returns>
        public RTCSourceType Source
        {
            get
            {
                return _source;
            }

            set
            {
                // SetProperty compares first, so assigning the current source raises no event.
                SetProperty(ref _source, value);
            }
        }

        /// <summary>
        /// Sets the type of backup RTC data source.
        /// </summary>
        public RTCBackupSourceType BackupSource
        {
            get
            {
                return _backupSource;
            }

            set
            {
                SetProperty(ref _backupSource, value);
            }
        }

        /// <summary>
        /// Sets the antenna type.
        /// Antenna type IDs can be read from the Antenna Type description file (e.g. PBAntennaTypes_0709.txt).
        /// Currently each AntennaID has three associated entries, each specific to a receiver family. 
        /// A configuration setting can be programmed for only one receiver family at a time. 
        /// In order to change the receiver family, you will need to unprogram and reprogram.
        /// </summary>
        /// <value>The antenna type as an integer.</value>
        /// <returns>The antenna type as an integer.</returns>
        public int AntennaType
        {
            get
            {
                return this._antennaType;
            }
            set
            {
                // Any int is accepted; nothing here checks the value against the antenna type
                // file.
                SetProperty(ref _antennaType, value);
            }
        }

        #region IEqutable<RTCSettings> implementation
        /// <summary>
        /// Determines whether the specified RTCSettings is equal to the current object.
        /// </summary>
        /// <param name="other">The object to compare with the current object.</param>
        /// <returns>
        ///   <c>true</c> if the specified RTCSettings is equal to the current
        /// object; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(RTCSettings other)
        {
            // This uses the overloaded operator. object.Equals returns as soon as either side is
            // null, so the check does not recurse back into this method.
            if (other == null) {
                return false;
            }

            // The same instance returns early, before any field compare.
            if (ReferenceEquals(this, other)) {
                return true;
            }

            if (other.GetType() != this.GetType()) {
                return false; 
            }

            // All three settings must match.
            return Source == other.Source
                && BackupSource  == other.BackupSource
                && AntennaType == other.AntennaType;
        }
        #endregion // IEqutable<RTCSettings> implementation

        /// <summary>
        /// Determines whether two <see cref="RTCSettings"/> objects are equal.
        /// </summary>
        /// <param name="lhs">A <see cref="RTCSettings"/> object to compare for equality.</param>
        /// <param name="rhs">Another <see cref="RTCSettings"/> object to compare for equality.</param>
        /// <returns><c>true</c> if the specified <see cref="RTCSettings"/> objects are equal;
        /// otherwise, <c>false</c>.</returns>
        public static bool operator==(RTCSettings lhs, RTCSettings rhs)
        {
            return object.Equals(lhs, rhs) ;
        }


        /// <summary>
        /// Determines whether two <see cref="RTCSettings"/> objects are not equal.
        /// </summary>
        /// <param name="lhs">A <see cref="RTCSettings"/> object to compare for inequality.</param>
        /// <param name="rhs">Another <see cref="RTCSettings"/> object to compare for inequality.</param>
        /// <returns><c>true</c> if the specified <see cref="RTCSettings"/> objects have different values;
        /// otherwise, <c>false</c>.</returns>
        public static bool operator!=(RTCSettings lhs, RTCSettings rhs)
        {
            return !(lhs == rhs);
        }

        /// <summary>
        /// Serves as a hash function for a <see cref="RTCSettings"/>.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // Every instance hashes to 0, so equal instances always share a hash code.
            return 0;
        }

        /// <summary>
        /// Determines whether the specified <see cref="object"/> is equal to the current <see cref="object"/>.
        /// </summary>
        /// <param name="obj">The object to compare with the current object. </param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object"/> is equal to the current <see cref="object"/>;
        /// otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // An object of another type becomes null through as and compares unequal.
            return this.Equals(obj as RTCSettings);
        }
    }
}
