/*
 * Subscription tiers numbered one to four, after None at zero.
 */
namespace Brimeto.GNSSDirect
{
    [CLSCompliantEx(true)]
    public enum RTXSubscriptionType
    {
        None = 0x00,
        CenterPoint,
        RangePoint,
        FieldPoint,
        ViewPoint
    }
}
