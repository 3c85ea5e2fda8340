namespace Brimeto.GNSSDirect.Server
{
    /// <summary>
    /// Class that indicates whether user permission is handled by the server.
    /// </summary>
    public static class UserPermissionHandler
    {

        /// <summary>
        /// Gets a value indicating whether user permission is handled by the server.
        /// </summary>
        public static bool HandledByServer => true;
    }

}
