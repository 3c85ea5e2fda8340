/*
 * Names system packet kinds as ushort codes, numbered implicitly from None as zero upward.
 */
namespace Brimeto.GNSSDirect.Internal
{
  internal enum SystemPacketID : ushort
  {
    None,
    Ping,
    PingResponse,
    RequestAuthorization,
    AuthorizationResponse,
    UnauthorizedAccessResponse,
    RequestClientClose,
  }
}
