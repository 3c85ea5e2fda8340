using System;

namespace Brimeto.PacificBay.Authorization.Core
{
    /// <summary>
    /// Holds an application's credentials as given; the checks are left to the validators.
    /// </summary>
    public class AuthorizationInfo : IAuthorizationInfo
    {
        public Guid AppID { get; private set; }

        public string AppName { get; private set; }

        public string AuthorizationKey { get; private set; }

        public AuthorizationInfo()
          : this(Guid.Empty, null, null)
        {
        }

        public AuthorizationInfo(Guid appID, string appName, string authorizationKey)
        {
            AppID = appID;
            AppName = appName;
            AuthorizationKey = authorizationKey;
        }
    }
}
