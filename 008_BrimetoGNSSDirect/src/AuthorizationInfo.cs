/*
 * Holds an application's identity, name and key, validated once at construction and read-only to
 * code outside this assembly.
 */
using System;

namespace Brimeto.GNSSDirect
{
    [CLSCompliantEx(true)]
    public sealed class AuthorizationInfo
    {
        public Guid AppID { get; internal set; }
        public string AppName { get; internal set; }
        public string AuthorizationKey { get; internal set; }

        public AuthorizationInfo(Guid appID, string appName, string authorizationKey)
        {
            // Null and empty are reported separately: null gives ArgumentNullException, empty
            // gives ArgumentException; whitespace-only strings pass.
            if (appName == null)
                throw new ArgumentNullException("appName");
            if (string.IsNullOrEmpty(appName))
                throw new ArgumentException("appName is empty");
            // A default Guid is rejected, so every constructed instance starts with a non-default
            // AppID.
            if (appID == Guid.Empty)
                throw new ArgumentException("appID is empty");
            if (authorizationKey == null)
                throw new ArgumentNullException("authorizationKey");
            if (string.IsNullOrEmpty(authorizationKey))
                throw new ArgumentException("authorizationKey is empty");

            AppID = appID;
            AppName = appName;
            AuthorizationKey = authorizationKey;
        }
    }
}
