/*
 * Identifiers for system packets, stored as 16-bit unsigned values.
 */
namespace Brimeto.GNSSDirect.Internal
{
    internal enum SystemPacketID : ushort
    {
        /// <summary>
        /// Zero is reserved for no packet type.
        /// </summary>
        None = 0,
        Ping = 1,
        PingResponse = 2,
        RequestAuthorization = 3,
        AuthorizationResponse = 4,
        UnauthorizedAccessResponse = 5,
        RequestClientClose = 6
    }
}
