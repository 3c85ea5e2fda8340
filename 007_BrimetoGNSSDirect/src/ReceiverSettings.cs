using System;

namespace Brimeto.GNSSDirect
{
    /// <summary>
    /// Settings that control a set of receiver operations.
    /// </summary>
    [CLSCompliantEx(true)]
    public sealed class ReceiverSettings : SettingsBase, IEquatable<ReceiverSettings>
    {
        // private data
        private PositionFrequencyType _positionFrequency = PositionFrequencyType.OneHz;
        /// <summary>
        /// Defaults are one fix per second, elevation mask 5, and all four listed constellations
        /// tracked, so two new instances compare equal.
        /// </summary>
        private byte _elevationMask = 5;
        private bool _enableGLONASS = true;
        private bool _enableGalileo = true;
        private bool _enableBeiDou = true;
        private bool _enableQZSS = true;

        /// <summary>
        /// Sets the position update frequency.
        /// </summary>
        public PositionFrequencyType PositionFrequency
        {
            get
            {
                return _positionFrequency;
            }
            set
            {
                // SetProperty compares first, so assigning the current value raises no
                // PropertyChanged.
                SetProperty(ref _positionFrequency, value);
            }
        }

        /// <summary>
        /// Sets the minimum position elevation for satellites used in position calculation.
        /// </summary>
        public byte ElevationMask
        {
            get
            {
                return _elevationMask;
            }
            set
            {
                // A byte limits the mask to 0 through 255; no further range check is made here.
                SetProperty(ref _elevationMask, value);
            }
        }

        /// <summary>
        /// Sets whether GLONASS L1 tracking should be used.
        /// </summary>
        /// <value>If set to <c>true</c>, GLONASS L1 is tracked.</value>
        public bool EnableGLONASS
        {
            get
            {
                return _enableGLONASS;
            }
            set
            {
                // The GLONASS, Galileo, BeiDou and QZSS switches are independent, so any
                // combination, including none, is accepted.
                SetProperty(ref _enableGLONASS, value);
            }
        }

        /// <summary>
        /// Sets whether Galileo L1 tracking should be used.
        /// </summary>
        /// <value>If set to <c>true</c>, Galileo L1 is tracked.</value>
        public bool EnableGalileo
        {
            get
            {
                return _enableGalileo;
            }
            set
            {
                SetProperty(ref _enableGalileo, value);
            }
        }

        /// <summary>
        /// Sets whether BeiDou L1 tracking should be used.
        /// </summary>
        /// <value>If set to <c>true</c>, BeiDou L1 is tracked.</value>
        public bool EnableBeiDou
        {
            get
            {
                return _enableBeiDou;
            }
            set
            {
                SetProperty(ref _enableBeiDou, value);
            }
        }

        /// <summary>
        /// Sets whether QZSS L1 tracking should be used.
        /// </summary>
        /// <value>If set to <c>true</c>, QZSS L1 is tracked.</value>
        public bool EnableQZSS
        {
            get
            {
                return _enableQZSS;
            }
            set
            {
                SetProperty(ref _enableQZSS, value);
            }
        }

        /// <summary>
        /// Constructs a ReceiverSettings
        /// </summary>
        public ReceiverSettings()
        {
        }

        /// <summary>
        /// Constructs a deep copy.
        /// </summary>
        /// <returns>A deep copy of this ReceiverSettings.</returns>
        public ReceiverSettings Clone()
        {
            return new ReceiverSettings(this);
        }

        /// <summary>
        /// Constructs a deep copy from a ReceiverSettings
        /// </summary>
        /// <param name="other">ReceiverSettings to create a copy from.</param>
        public ReceiverSettings(ReceiverSettings other)
        {
            // Null is rejected with NullReferenceException, not ArgumentNullException.
            if (other == null)
            {
                throw new NullReferenceException("ReceiverSettings cannot be null");
            }

            // Copied through the setters. The new instance has no handlers yet, so no events are
            // observed. A setting added to this class must also be added here and in Equals, or
            // copies and comparisons will drop it.
            this.PositionFrequency = other.PositionFrequency;
            this.ElevationMask = other.ElevationMask;
            this.EnableGLONASS = other.EnableGLONASS;
            this.EnableGalileo = other.EnableGalileo;
            this.EnableBeiDou = other.EnableBeiDou;
            this.EnableQZSS = other.EnableQZSS;
        }

        #region IEqutable<ReceiverSettings> implementation


        /// <summary>
        /// Determines whether the specified ReceiverSettings is equal to the current object.
        /// </summary>
        /// <param name="other">The object to compare with the current object.</param>
        /// <returns>
        /// <c>true</c> if the specified ReceiverSettings is equal to the current object; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(ReceiverSettings other)
        {
            if ((object)other == null)
            {
                return false;
            }

            // Equal only when all six settings match. For example, elevation masks of 5 and 10
            // make otherwise identical instances unequal.
            return PositionFrequency == other.PositionFrequency &&
                ElevationMask == other.ElevationMask &&
                EnableGLONASS == other.EnableGLONASS &&
                EnableGalileo == other.EnableGalileo &&
                EnableBeiDou == other.EnableBeiDou &&
                EnableQZSS == other.EnableQZSS;
        }

        #endregion // IEqutable<ReceiverSettings> implementation

        /// <summary>
        /// Determines whether the specified <see cref="object"/> is equal to the current <see cref="object"/>.
        /// </summary>
        /// <param name="obj">The object to compare with the current object. </param>
        /// <returns>
        /// <c>true</c> if the specified <see cref="object"/> is equal to the current <see cref="object"/>;
        /// otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // An object of another type becomes null through as and compares unequal.
            return this.Equals(obj as ReceiverSettings);
        }


        /// <summary>
        /// Determines whether two <see cref="ReceiverSettings"/> objects are equal.
        /// </summary>
        /// <returns><c>true</c> if the specified <see cref="ReceiverSettings"/> objects are equal;
        /// otherwise, <c>false</c>.</returns>
        /// <param name="lhs">A <see cref="ReceiverSettings"/> object to compare for equality.</param>
        /// <param name="rhs">Another <see cref="ReceiverSettings"/> object to compare for equality.</param>
        public static bool operator==(ReceiverSettings lhs, ReceiverSettings rhs)
        {
            // object.Equals settles null cases first, then calls Equals(object).
            return object.Equals(lhs, rhs);
        }


        /// <summary>
        /// Determines whether two <see cref="ReceiverSettings"/> objects are not equal.
        /// </summary>
        /// <param name="lhs">A <see cref="ReceiverSettings"/> object to compare for inequality.</param>
        /// <param name="rhs">Another <see cref="ReceiverSettings"/> object to compare for inequality.</param>
        /// <returns><c>true</c> if the specified <see cref="ReceiverSettings"/> objects have different values;
        /// otherwise, <c>false</c>.</returns>
        public static bool operator!=(ReceiverSettings lhs, ReceiverSettings rhs)
        {
            return !(lhs == rhs);
        }


        /// <summary>
        /// Serves as a hash function for a <see cref="ReceiverSettings"/>.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // Every instance hashes to 0, so equal instances always share a hash code while their
            // fields stay mutable.
            return 0;
        }
    }
}
