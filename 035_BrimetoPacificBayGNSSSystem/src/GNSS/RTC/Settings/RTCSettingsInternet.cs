using System;
using System.Globalization;
using Brimeto.PacificBay.GNSS.Corrections;

namespace Brimeto.PacificBay.GNSS.System.GNSS.RTC.Settings
{
    /// <summary>
    /// 
    /// Represents settings for Internet sources.
    /// 
    /// </summary>
    public class RTCSettingsInternet : IRTCSettingsInternet
    {
        #region Properties
        /// <summary>
        /// 
        /// The internet server type to connect to.
        /// 
        /// </summary>
        public InternetServerType Server { get; set; }

        /// <summary>
        /// 
        /// The source base type to use.
        /// 
        /// </summary>
        public SourceBaseType SourceBase { get; set; }

        /// <summary>
        /// 
        /// The uri to display in the user interface.
        /// 
        /// </summary>
        public Uri Uri { get; set; }

        /// <summary>
        /// 
        /// The NTRIP settings to use when connecting to an NTRIP source.
        /// 
        /// </summary>
        public ISettingsNTRIP NTRIPSettings { get; set; }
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
            // The (object) casts give ?? a common type between the member and the string. A null
            // Uri or NTRIP setting prints as "(null)" rather than as an empty slot.
            return string.Format(CultureInfo.InvariantCulture,
                "[Server: {0}, SourceBase: {1}, Uri: {2}, NTRIPSettings: {3}]",
                Server, SourceBase, Uri ?? (object)"(null)", NTRIPSettings ?? (object)"(null)");
        }

        #endregion

        #region ctor
        /// <summary>
        /// 
        /// Initializes a new instance of the RTCSettingsInternet class.
        /// 
        /// </summary>
        public RTCSettingsInternet()
        {
            // A default instance has no Uri and no NTRIP settings. ToString shows both as
            // "(null)".
            Server = InternetServerType.None;
            SourceBase = SourceBaseType.Auto;
            Uri = null;
            NTRIPSettings = null;
        }

        /// <summary>
        /// 
        /// Initializes a new instance of the RTCSettingsInternet class.
        /// 
        /// </summary>
        /// <param name="mountPoint">
        /// 
        /// The mount point to connect to when using an NTRIP source.
        /// 
        /// </param>
        public RTCSettingsInternet(
            string mountPoint)
        {
            // This overload sets Server to RTX but still builds NTRIPSettings from the mount
            // point. Only the overload taking ntripSettings sets Server to NTRIP.
            Server = InternetServerType.RTX;
            SourceBase = SourceBaseType.Auto;
            Uri = null;
            NTRIPSettings = new SettingsNTRIP(
                new NTRIPSourceTableEntry(mountPoint), null, null);
        }

        /// <summary>
        /// 
        /// Initializes a new instance of the RTCSettingsInternet class.
        /// 
        /// </summary>
        /// <param name="server">
        /// 
        /// The internet server type.
        /// 
        /// </param>
        /// <param name="sourceBase">
        /// 
        /// The source base type.
        /// 
        /// </param>
        /// <param name="uri">
        /// 
        /// The uri.
        /// 
        /// </param>        
        public RTCSettingsInternet(
            InternetServerType server,
            SourceBaseType sourceBase,
            Uri uri)
        {
            // NTRIPSettings stays null in this overload, whatever server is passed.
            Server = server;
            SourceBase = sourceBase;
            Uri = uri;
            NTRIPSettings = null;
        }

        /// <summary>
        /// 
        /// Initializes a new instance of the RTCSettingsInternet class.
        /// 
        /// </summary>
        /// <param name="sourceBase">
        /// 
        /// The source base type.
        /// 
        /// </param>
        /// <param name="uri">
        /// 
        /// The uri.
        /// 
        /// </param>
        /// <param name="ntripSettings">
        /// 
        /// Settings used when connecting to an NTRIP source.
        /// 
        /// </param>
        public RTCSettingsInternet(
            SourceBaseType sourceBase,
            Uri uri,
            ISettingsNTRIP ntripSettings)
        {
            // ntripSettings is stored as passed, not cloned, so the caller and this instance share
            // it. A null value is accepted.
            Server = InternetServerType.NTRIP;
            SourceBase = sourceBase;
            Uri = uri;
            NTRIPSettings = ntripSettings;
        }
        #endregion

        #region Clone
        /// <summary>
        /// 
        /// Provides a deep copy constructor for instances of RTCSettingsInternet class.
        /// 
        /// </summary>
        /// <param name="other">
        /// 
        /// The instance to copy properties from.
        /// 
        /// </param>
        public RTCSettingsInternet(
            IRTCSettingsInternet other)
        {
            // No null check is made, so a null other throws NullReferenceException on this first
            // read.
            Server = other.Server;
            SourceBase = other.SourceBase;
            // The Uri reference is shared with the source. System.Uri exposes no setters, so
            // neither side can change it through this reference.
            Uri = other.Uri;
            // When the source has no NTRIP settings, NTRIPSettings keeps its default of null.
            if (other.NTRIPSettings != null)
                NTRIPSettings = other.NTRIPSettings.Clone();
        }

        /// <summary>
        /// 
        /// Creates a deep copy of the <see cref="RTCSettingsInternet">internet settings</see>.
        /// 
        /// </summary>
        /// <returns>
        /// 
        /// An copy of the <see cref="RTCSettingsInternet">internet settings</see>.
        /// 
        /// </returns>
        public virtual IRTCSettingsInternet Clone()
        {
            // A subclass that does not override Clone gets a plain RTCSettingsInternet. The
            // GetType check in Equals then treats that copy as unequal to its source.
            return new RTCSettingsInternet(this);
        }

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
            RTCSettingsInternet first, 
            IRTCSettingsInternet second)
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
            RTCSettingsInternet first, 
            IRTCSettingsInternet second)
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
        /// RTCSettingsInternet and has the same value as the instance; 
        /// false otherwise.
        /// 
        /// </returns>
        public override bool Equals(object other)
        {
            // Only RTCSettingsInternet and its subclasses get past the as-cast. Other
            // implementations compare unequal.
            return Equals((IRTCSettingsInternet)(other as RTCSettingsInternet));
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
            IRTCSettingsInternet other)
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

            // Object.Equals treats two null Uris, or two null NTRIP settings, as equal and a
            // single null as unequal. Only when both sides are non-null does it call the member's
            // own Equals.
            return Object.Equals(Uri, other.Uri)
                && Server == other.Server
                && SourceBase == other.SourceBase
                && Object.Equals(NTRIPSettings, other.NTRIPSettings);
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
