using System;

namespace Brimeto.GNSSDirect
{
    /// <summary>
    /// At runtime, the application developer must supply these parameters to the the GNSSEngine 
    /// class to give permission to the application to connect to the GNSS ROX receiver.
    /// </summary>
    [CLSCompliantEx(true)]
    public sealed class AuthorizationInfo
    {
        /// <summary>
        /// A unique applicaiton identification (GUID).
        /// </summary>
        public Guid AppID { get; internal set; }

        /// <summary>
        /// A short string to identify this applicaiton in the vendor's systems.
        /// </summary>
        public string AppName { get; internal set; }

        /// <summary>
        /// A key assigned by the vendor's systems.
        /// </summary>
        public string AuthorizationKey { get; internal set; }

        /// <summary>
        /// Ctor - fully initialize.
        /// </summary>
        /// <param name="appID">a unique applicaiton identification (GUID)</param>
        /// <param name="appName">a short string to identify this applicaiton in the vendor's systems</param>
        /// <param name="authorizationKey">a key assigned by the vendor's systems</param>
        public AuthorizationInfo(Guid appID, string appName, string authorizationKey)
        {
            // Null is rejected first with ArgumentNullException; the following check then catches
            // only "".
            if (appName == null)
                throw new ArgumentNullException("appName");
            if (string.IsNullOrEmpty(appName))
                throw new ArgumentException("appName is empty");
            // Guid.Empty is refused, so AppID always holds a non-empty value once constructed.
            if (appID == Guid.Empty)
                throw new ArgumentException("appID is empty");
            // Like appName, the key must be non-null and non-empty; a null or "" key fails here,
            // before any connection is attempted.
            if (authorizationKey == null)
                throw new ArgumentNullException("authorizationKey");
            if (string.IsNullOrEmpty(authorizationKey))
                throw new ArgumentException("authorizationKey is empty");

            this.AppID = appID;
            this.AppName = appName;
            this.AuthorizationKey = authorizationKey;
        }
    }
}
