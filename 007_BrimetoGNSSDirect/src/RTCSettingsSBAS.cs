using System;

namespace Brimeto.GNSSDirect
{
    /// <summary>
    /// SBAS settings.
    /// </summary>
    [CLSCompliantEx(true)]
    public sealed class RTCSettingsSBAS : SettingsBase, IEquatable<RTCSettingsSBAS>
    {
        // private data
        private bool _allowTestMode;

        /// <summary>
        /// Whether test mode is allowed.
        /// </summary>
        public bool AllowTestMode
        {
            get
            {
                return _allowTestMode;
            }
            set
            {
                // False by default. Assigning the current value raises no event.
                SetProperty(ref _allowTestMode, value);
            }
        }

        /// <summary>
        /// Constructs a RTCSettingsSBAS.
        /// </summary>
        public RTCSettingsSBAS()
        {
        }

        /// <summary>
        /// Constructs a RTCSettingsSBAS with custom parameters.
        /// </summary>
        /// <param name="allowTestMode">Whether test mode is allowed.</param>
        public RTCSettingsSBAS(bool allowTestMode)
        {
            // Runs through the setter; no handler is attached yet, so nothing is observed.
            AllowTestMode = allowTestMode;
        }

        /// <summary>
        /// Constructs a deep copy.
        /// </summary>
        /// <returns>A deep copy of this RTCSettingsSBAS.</returns>
        public RTCSettingsSBAS Clone()
        {
            // The copy holds only the test-mode flag and none of this instance's handlers.
            return new RTCSettingsSBAS(AllowTestMode);
        }

        /// <summary>
        /// Serves as a hash function for a <see cref="RTCSettingsSBAS"/>.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // Every instance hashes to 0, so equal instances always share a hash code.
            return 0;
        }

        /// <summary>
        /// Determines whether two <see cref="RTCSettingsSBAS"/> objects are equal.
        /// </summary>
        /// <param name="lhs">A <see cref="RTCSettingsSBAS"/> object to compare for equality.</param>
        /// <param name="rhs">Another <see cref="RTCSettingsSBAS"/> object to compare for equality.</param>
        /// <returns><c>true</c> if the specified <see cref="RTCSettingsSBAS"/> objects are equal;
        /// otherwise, <c>false</c>.</returns>
        public static bool operator==(RTCSettingsSBAS lhs, RTCSettingsSBAS rhs)
        {
            // object.Equals settles null cases first, then calls Equals(object).
            return object.Equals(lhs, rhs);
        }

        /// <summary>
        /// Determines whether two <see cref="RTCSettingsSBAS"/> objects are not equal.
        /// </summary>
        /// <param name="lhs">A <see cref="RTCSettingsSBAS"/> object to compare for inequality.</param>
        /// <param name="rhs">Another <see cref="RTCSettingsSBAS"/> object to compare for inequality.</param>
        /// <returns><c>true</c> if the specified <see cref="RTCSettingsSBAS"/> objects have different values;
        /// otherwise, <c>false</c>.</returns>
        public static bool operator!=(RTCSettingsSBAS lhs, RTCSettingsSBAS rhs)
        {
            return !(lhs == rhs);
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
            return Equals(obj as RTCSettingsSBAS);
        }

        /// <summary>
        /// Determines whether the specified RTCSettingsSBAS is equal to the current object.
        /// </summary>
        /// <param name="other">The object to compare with the current object.</param>
        /// <returns>
        ///   <c>true</c> if the specified RTCSettingsSBAS is equal to the current
        /// object; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(RTCSettingsSBAS other)
        {
            // Cast to object so this is a plain reference test rather than the overloaded
            // operator.
            if ((object)other == null) {
                return false;
            }

            if ((object)this == (object)other) {
                return true;
            }

            // base.GetType() is the same non-virtual call as GetType() and returns the runtime
            // type.
            if (other.GetType() != base.GetType ()) {
                return false; 
            }

            // Test mode is the only setting, so it alone decides equality.
            return AllowTestMode == other.AllowTestMode;
        }
    }
}
