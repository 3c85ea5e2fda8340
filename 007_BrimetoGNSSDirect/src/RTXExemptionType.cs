/*
 * Exemption levels: None is zero, then E1 to E3 are 1 to 3.
 */
namespace Brimeto.GNSSDirect
{
    [CLSCompliantEx(true)]
    public enum RTXExemptionType
    {
        None = 0x00,
        E1,
        E2,
        E3,
    }
}
