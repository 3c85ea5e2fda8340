using System;

namespace Brimeto.PacificBay.Authorization.Core
{
    /// <summary>
    /// The credentials an application presents for authorization.
    /// </summary>
    public interface IAuthorizationInfo
    {
        Guid AppID { get; }

        string AppName { get; }

        string AuthorizationKey { get; }
    }
}
