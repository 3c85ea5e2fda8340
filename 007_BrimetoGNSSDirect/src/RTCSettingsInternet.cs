using System;

namespace Brimeto.GNSSDirect
{
    /// <summary>
    /// Contains the RTC settings on the Internet.
    /// </summary>
    [CLSCompliantEx(true)]
    public sealed class RTCSettingsInternet : SettingsBase, IEquatable<RTCSettingsInternet>
    {
        /// <summary>
        /// Constructs a RTCSettingsInternet
        /// </summary>
        public RTCSettingsInternet()
        {
        }

        /// <summary>
        /// Constructs a RTCSettingsInternet from a rtx mount point.
        /// </summary>
        /// <param name="rtxMountPoint">The rtx mount point.</param>
        public RTCSettingsInternet(string rtxMountPoint)
        {
            // Sets up an RTX server with an automatic source base and no URI. A mount point, if
            // given, becomes the NTRIP source details, with no user name or password.
            Server = InternetServerType.RTX;
            this.SourceBase = SourceBaseType.Auto;
            Uri = null;
            NTRIPSettings = null;
            // A null or empty mount point leaves NTRIPSettings null.
            if (string.IsNullOrEmpty(rtxMountPoint) == false) {
                var value = new SettingsNTRIP(rtxMountPoint, null, null);
                value.PropertyChanged += RaisePropertyChanged;
                NTRIPSettings = value;
            }
        }

        /// <summary>
        /// Constructs a RTCSettingsInternet with custom server type, source base and URI.
        /// </summary>
        /// <param name="server">The server type.</param>
        /// <param name="sourceBase">The source base.</param>
        /// <param name="uri">The URI.</param>
        public RTCSettingsInternet(InternetServerType server, SourceBaseType sourceBase, Uri uri)
        {
            // This form sets no NTRIP settings, even when server is NTRIP; NTRIPSettings stays
            // null until assigned.
            Server = server;
            SourceBase = sourceBase;
            Uri = uri;
            NTRIPSettings = null;
        }

        /// <summary>
        /// Constructs a RTCSettingsInternet with custom source base and URI, and with NTRIP settings.
        /// </summary>
        /// <param name="sourceBase">The source base.</param>
        /// <param name="uri">The URI.</param>
        /// <param name="ntripSettings">The NTRIP settings.</param>
        public RTCSettingsInternet(SourceBaseType sourceBase, Uri uri, SettingsNTRIP ntripSettings)
        {
            // The server is always NTRIP with this constructor.
            Server = InternetServerType.NTRIP;
            SourceBase = sourceBase;
            Uri = uri;
            // A null ntripSettings throws NullReferenceException here. The given instance is
            // stored, not cloned, so later edits to it raise PropertyChanged on this object.
            ntripSettings.PropertyChanged += RaisePropertyChanged;
            NTRIPSettings = ntripSettings;
        }

        /// <summary>
        /// Constructs a RTCSettingsInternet copied from the parameter
        /// </summary>
        /// <param name="other">RTCSettingsInternet to copy.</param>
        public RTCSettingsInternet(RTCSettingsInternet other)
        {
            // A null other throws NullReferenceException. System.Uri is immutable, so sharing the
            // reference is enough; the NTRIP settings are cloned below.
            this.Server = other.Server;
            this.SourceBase = other.SourceBase;
            this.Uri = other.Uri;

            // When the source has no NTRIP settings, the copy keeps null as well.
            if (other.NTRIPSettings != null) {
                if (this.NTRIPSettings != null) {
                    this.NTRIPSettings.PropertyChanged -= RaisePropertyChanged;
                }

                // A clone, not the source's instance, so edits to either side's user name or
                // password stay separate.
                var value = other.NTRIPSettings.Clone();
                value.PropertyChanged += RaisePropertyChanged;
                NTRIPSettings = value;
            }
        }

        /// <summary>
        /// Constructs a deep copy
        /// </summary>
        /// <returns>A deep copy of this RTCSettingsInternet.</returns>
        public RTCSettingsInternet Clone()
        {
            return new RTCSettingsInternet(this);
        }

        // private data
        private InternetServerType _server;

        private SourceBaseType _sourceBase;

        private Uri _uri;

        private SettingsNTRIP _ntripSettings;

        /// <summary>
        /// Sets the preferred RTC internet server type RTX or NTRIP.
        /// </summary>
        /// <returns>The preferred RTC Internet server type.</returns>
        public InternetServerType Server
        {
            get
            {
                return _server;
            }
            set
            {
                SetProperty(ref _server, value);
            }
        }

        /// <summary>
        /// Sets the source base.
        /// </summary>
        public SourceBaseType SourceBase
        {
            get
            {
                return _sourceBase;
            }
            set
            {
                SetProperty(ref _sourceBase, value);
            }
        }

        /// <summary>
        /// Sets the URI.
        /// </summary>
        public Uri Uri
        {
            get
            {
                return _uri;
            }
            set
            {
                // Uri values compare with Uri.Equals, so assigning an equal Uri held in a new
                // instance raises no event.
                SetProperty(ref _uri, value);
            }
        }
            
        /// <summary>
        /// Sets the NTRIP settings.
        /// </summary>
        public SettingsNTRIP NTRIPSettings
        {
            get
            {
                return _ntripSettings;
            }
            set
            {
                // Null is accepted here. The replaced settings stop forwarding their changes to
                // this object.
                SetNotifyProperty(ref _ntripSettings, value);
            }
        }
           
        #region Equals
        /// <summary>
        /// Determines whether two <see cref="RTCSettingsInternet"/> objects are equal.
        /// </summary>
        /// <param name="first">A <see cref="RTCSettingsInternet"/> object to compare for equality.</param>
        /// <param name="second">Another <see cref="RTCSettingsInternet"/> object to compare for equality.</param>
        /// <returns><c>true</c> if the specified <see cref="RTCSettingsInternet"/> objects are equal;
        /// otherwise, <c>false</c>.</returns>
        public static bool operator==(RTCSettingsInternet first, RTCSettingsInternet second)
        {
            // object.Equals settles null cases first, then calls Equals(object).
            return object.Equals(first, second);
        }

        /// <summary>
        /// Determines whether two <see cref="RTCSettingsInternet"/> objects are not equal.
        /// </summary>
        /// <returns><c>true</c> if the specified <see cref="RTCSettingsInternet"/> objects have different values;
        /// otherwise, <c>false</c>.</returns>
        /// <param name="first">A <see cref="RTCSettingsInternet"/> object to compare for inequality.</param>
        /// <param name="second">Another <see cref="RTCSettingsInternet"/> object to compare for inequality.</param>
        public static bool operator!=(RTCSettingsInternet first, RTCSettingsInternet second)
        {
            return !(first == second);
        }

        /// <summary>
        /// Determines whether the specified <see cref="object"/> is equal to the current <see cref="object"/>.
        /// </summary>
        /// <param name="other">The object to compare with the current object. </param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="object"/> is equal to the current <see cref="object"/>;
        /// otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object other)
        {
            return Equals(other as RTCSettingsInternet);
        }

        /// <summary>
        /// Determines whether the specified RTCSettingsInternet is equal to the current <see cref="object"/>.
        /// </summary>
        /// <param name="other">RTCSettingsInternet to compare with the current <see cref="object"/>.</param>
        /// <returns>
        ///   <c>true</c> if the specified RTCSettingsInternet is equal to the current <see cref="object"/>;
        /// otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(RTCSettingsInternet other)
        {
            // This uses the overloaded operator. object.Equals returns as soon as either side is
            // null, so the check does not recurse.
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Uri and NTRIP settings go through object.Equals, so two nulls match. NTRIP settings
            // compare by value, including user name and password.
            return this.Server == other.Server &&
                this.SourceBase == other.SourceBase &&
                object.Equals(this.Uri, other.Uri) &&
                object.Equals(this.NTRIPSettings, other.NTRIPSettings);
        }


        /// <summary>
        /// Serves as a hash function for a <see cref="RTCSettingsInternet"/>.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // Every instance hashes to 0, so equal instances always share a hash code.
            return 0;
        }
        #endregion // Equals
    }
}
