/*
 * Error codes, with None at zero and MarineArea at one.
 */
namespace Brimeto.GNSSDirect
{
   public enum RTXErrorType : int
    {
        None = 0,
        MarineArea
    }
}
