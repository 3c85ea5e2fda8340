using System;

namespace Brimeto.GNSSDirect
{
    /// <summary>
    /// NTRIP settings.
    /// </summary>
    [CLSCompliantEx(true)]
    public sealed class SettingsNTRIP : SettingsBase, IEquatable<SettingsNTRIP>
    {
        /// <summary>
        /// Constructs a SettingsNTRIP
        /// </summary>
        public SettingsNTRIP()
        {
        }

        /// <summary>
        /// Constructs a SettingsNTRIP with custom source details, user ID, and password.
        /// </summary>
        /// <param name="sourceDetails">The source details.</param>
        /// <param name="userID">The user ID.</param>
        /// <param name="password">The password.</param>
        public SettingsNTRIP(string sourceDetails, string userID, string password)
        {
            // Any of the three may be null. RTCSettingsInternet passes an RTX mount point here
            // with no user name or password.
            SourceDetails = sourceDetails;
            Username = userID;
            Password = password;
        }

        /// <summary>
        /// Constructs a SettingsNTRIP copied from the parameter.
        /// </summary>
        /// <param name="other">SettingsNTRIP to copy.</param>
        public SettingsNTRIP(SettingsNTRIP other)
        {
            // A null other throws NullReferenceException. Strings are immutable, so sharing them
            // amounts to a full copy.
            this.SourceDetails = other.SourceDetails;
            this.Username = other.Username;
            this.Password = other.Password;
        }

        /// <summary>
        /// Constructs a deep copy.
        /// </summary>
        /// <returns>A deep copy of this SettingsNTRIP.</returns>
        public SettingsNTRIP Clone()
        {
            return new SettingsNTRIP(this);
        }

        // private data
        private string _sourceDetails;
        private string _userName;
        private string _password;

        /// <summary>
        /// Sets the source details.
        /// </summary>
        public string SourceDetails
        {
            get
            {
                return _sourceDetails;
            }

            set
            {
                SetProperty(ref _sourceDetails, value);
            }
        }

        /// <summary>
        /// Sets the user ID.
        /// </summary>
        public string Username
        {
            get
            {
                return _userName;
            }

            set
            {
                SetProperty(ref _userName, value);
            }
        }

        /// <summary>
        /// Sets the password.
        /// </summary>
        public string Password
        {
            get
            {
                return _password;
            }

            set
            {
                SetProperty(ref _password, value);
            }
        }

        /// <summary>
        /// Determines whether two <see cref="SettingsNTRIP"/> objects are equal.
        /// </summary>
        /// <param name="first">A <see cref="SettingsNTRIP"/> object to compare for equality.</param>
        /// <param name="second">Another <see cref="SettingsNTRIP"/> object to compare for equality.</param>
        /// <returns><c>true</c> if the specified <see cref="SettingsNTRIP"/> objects are equal;
        /// otherwise, <c>false</c>.</returns>
        public static bool operator==(SettingsNTRIP first, SettingsNTRIP second)
        {
            return object.Equals(first, second);
        }

        /// <summary>
        /// Determines whether two <see cref="SettingsNTRIP"/> objects are not equal.
        /// </summary>
        /// <param name="first">A <see cref="SettingsNTRIP"/> object to compare for inequality.</param>
        /// <param name="second">Another <see cref="SettingsNTRIP"/> object to compare for inequality.</param>
        /// <returns><c>true</c> if the specified <see cref="SettingsNTRIP"/> objects have different values;
        /// otherwise, <c>false</c>.</returns>
        public static bool operator!=(SettingsNTRIP first, SettingsNTRIP second)
        {
            return !(first == second);
        }

        /// <summary>
        /// Determines whether the specified <see cref="object"/> is equal to the current <see cref="object"/>.
        /// </summary>
        /// <param name="o">The object to compare with the current object. </param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object"/> is equal to the current <see cref="object"/>;
        /// otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object o)
        {
            // Null is never equal to an instance.
            if (o == null) {
                return false;
            }

            if (ReferenceEquals(this, o)) {
                return true;
            }

            // The class is sealed, so this fails only for an object of another type.
            if (this.GetType() != o.GetType()) {
                return false;
            }

            var other = (SettingsNTRIP)o;
            // SourceDetails compares ordinally. User name and password use the invariant-culture
            // comparer, which can treat canonically equivalent forms as equal, such as a
            // precomposed accented letter and a base letter followed by a combining accent. Null
            // matches only null.
            return object.Equals(this.SourceDetails, other.SourceDetails) &&
                StringComparer.InvariantCulture.Equals(this.Username, other.Username) &&
                StringComparer.InvariantCulture.Equals(this.Password, other.Password);
        }

        /// <summary>
        /// Determines whether the specified SettingsNTRIP is equal to the current object.
        /// </summary>
        /// <param name="other">The object to compare with the current object.</param>
        /// <returns>
        ///   <c>true</c> if the specified SettingsNTRIP is equal to the current
        /// object; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(SettingsNTRIP other)
        {
            // All comparison logic lives in Equals(object), so both overloads always agree.
            return this.Equals((object)other);
        }

        /// <summary>
        /// Serves as a hash function for a <see cref="SettingsNTRIP"/>.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // Every instance hashes to 0, so equal instances always share a hash code.
            return 0;
        }
    }
}
