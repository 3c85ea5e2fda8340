using System;

namespace Brimeto.PacificBay.Authorization.Core
{
    /// <summary>
    /// Thrown when an operation needs an authorization that is not in place.
    /// </summary>
    public class AuthorizationException : Exception
    {
        public AuthorizationException()
        {
        }
    }
}
