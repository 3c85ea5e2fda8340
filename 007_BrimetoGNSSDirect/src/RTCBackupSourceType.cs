/*
 * Backup source codes: None is zero, Unknown one and SBAS two.
 */
namespace Brimeto.GNSSDirect
{
    [CLSCompliantEx( true )]
    public enum RTCBackupSourceType : int
    {
        None = 0,
        Unknown,
        SBAS
    }
}
