using System;
namespace Brimeto.GNSSDirect
{
    /// <summary>
    /// An immutable aggregate of receiver settings.
    /// </summary>
    [CLSCompliantEx(true)]
    public sealed class ReceiverConfiguration : SettingsBase, IEquatable<ReceiverConfiguration>
    {
        private ReceiverSettings _receiverSettings;
        private RealtimeSettings _realtimeSettings;

        /// <summary>
        /// Groups the receiver settings.
        /// </summary>
        public ReceiverSettings ReceiverSettings
        {
            get
            {
                // Created on first read, so this getter never returns null. That first read also
                // assigns through the setter, so it raises PropertyChanged for "ReceiverSettings".
                if (_receiverSettings == null)
                {
                    var value = new ReceiverSettings();
                    value.PropertyChanged += RaisePropertyChanged;

                    ReceiverSettings = value;
                }

                return _receiverSettings;
            }
            set
            {
                // Null is rejected with NullReferenceException, not ArgumentNullException, so
                // callers catching the latter will not see it.
                if (value == null)
                {
                    throw new NullReferenceException("ReceiverSettings cannot be null");
                }

                // SetNotifyProperty moves this object's forwarding handler from the old group to
                // the new one, so changes inside the group surface on this object's
                // PropertyChanged.
                SetNotifyProperty(ref _receiverSettings, value);
            }
        }

        /// <summary>
        /// Groups the realtime settings.
        /// </summary>
        public RealtimeSettings RealtimeSettings
        {
            get
            {
                // Same lazy creation as ReceiverSettings: this getter never returns null, and the
                // first read raises PropertyChanged for "RealtimeSettings".
                if (_realtimeSettings == null)
                {
                    var value = new RealtimeSettings();
                    value.PropertyChanged += RaisePropertyChanged;
                    RealtimeSettings = value;
                }

                return _realtimeSettings;
            }
            set
            {
                if (value == null)
                {
                    throw new NullReferenceException("RealtimeSettings cannot be null");
                }

                SetNotifyProperty(ref _realtimeSettings, value);
            }
        }

        /// <summary>
        /// Constructs a ReceiverConfiguration
        /// </summary>
        public ReceiverConfiguration()
        {
        }

        /// <summary>
        /// Constructs a ReceiverConfiguration copied from the parameter
        /// </summary>
        /// <param name="other">The ReceiverConfiguration to copy.</param>
        public ReceiverConfiguration(ReceiverConfiguration other)
        {
            if (other == null)
            {
                throw new NullReferenceException("ReceiverConfiguration cannot be null");
            }

            // Reading the getter creates a default group on the source when it had none, so this
            // read can change and notify the source object.
            if (other.ReceiverSettings != null)
            {
                if (this.ReceiverSettings != null)
                {
                    this.ReceiverSettings.PropertyChanged -= RaisePropertyChanged;
                }

                // Each group is cloned, so edits to the copy never reach the source configuration
                // and edits to the source never reach the copy.
                var value = other.ReceiverSettings.Clone();
                value.PropertyChanged += RaisePropertyChanged;
                ReceiverSettings = value;
            }

            if (other.RealtimeSettings != null)
            {
                if (this.RealtimeSettings != null)
                {
                    this.RealtimeSettings.PropertyChanged -= RaisePropertyChanged;
                }

                var value = other.RealtimeSettings.Clone();
                value.PropertyChanged += RaisePropertyChanged;
                RealtimeSettings = value;
            }
        }

        /// <summary>
        /// Constructs a deep copy.
        /// </summary>
        /// <returns>A deep copy of this ReceiverConfiguration</returns>
        public ReceiverConfiguration Clone()
        {
            return new ReceiverConfiguration(this);
        }
        #region IEqutable<ReceiverConfiguration> implementation

        /// <summary>
        /// Determines whether the specified ReceiverConfiguration is equal to the current object.
        /// </summary>
        /// <param name="other">The object to compare with the current object.</param>
        /// <returns><c>true</c> if the specified ReceiverConfiguration is equal to the current object; otherwise, <c>false</c>.</returns>
        public bool Equals(ReceiverConfiguration other)
        {
            // Cast to object so this is a plain reference test rather than the overloaded
            // operator.
            if ((object)other == null)
            {
                return false;
            }

            // Groups compare by value through their own Equals. Because the getters create
            // defaults first, an untouched configuration equals one holding default-valued groups.
            if (!object.Equals(ReceiverSettings, other.ReceiverSettings))
            {
                return false;
            }

            if (!object.Equals(RealtimeSettings, other.RealtimeSettings))
            {
                return false;
            }

            return true;
        }

        #endregion // IEqutable<ReceiverConfiguration> implementation


        /// <summary>
        /// Determines whether the specified <see cref="object"/> is equal to the current <see cref="object"/>.
        /// </summary>
        /// <param name="obj">The object to compare with the current object. </param>
        /// <returns><c>true</c> if the specified <see cref="object"/> is equal to the current
        /// <see cref="object"/>; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as ReceiverConfiguration);
        }


        /// <summary>
        /// Determines whether two <see cref="ReceiverConfiguration"/> objects are equal.
        /// </summary>
        /// <param name="lhs">A <see cref="ReceiverConfiguration"/> object to compare for equality.</param>
        /// <param name="rhs">Another <see cref="ReceiverConfiguration"/> object to compare for equality.</param>
        /// <returns><c>true</c> if the specified <see cref="ReceiverConfiguration"/> objects are equal;
        /// otherwise, <c>false</c>.</returns>
        public static bool operator==(ReceiverConfiguration lhs, ReceiverConfiguration rhs)
        {
            // object.Equals settles null cases first: two nulls are equal and one null is not.
            // Only then does it call Equals(object).
            return object.Equals(lhs, rhs);
        }

        /// <summary>
        /// Determines whether two <see cref="ReceiverConfiguration"/> objects are not equal.
        /// </summary>
        /// <param name="lhs">A <see cref="ReceiverConfiguration"/> object to compare for inequality.</param>
        /// <param name="rhs">Another <see cref="ReceiverConfiguration"/> object to compare for inequality.</param>
        /// <returns><c>true</c> if the specified <see cref="ReceiverConfiguration"/> objects have different values;
        /// otherwise, <c>false</c>.</returns>
        public static bool operator!=(ReceiverConfiguration lhs, ReceiverConfiguration rhs)
        {
            return !(lhs == rhs);
        }


        /// <summary>
        /// Serves as a hash function for a <see cref="ReceiverConfiguration"/>.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // Every instance hashes to 0, so equal instances always share a hash code even though
            // their settings can change.
            return 0;
        }
    };

}
