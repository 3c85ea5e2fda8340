/*
 * Pair of doubles with a copy constructor; nothing checks their range, and the internal setters
 * keep outside code from changing them.
 */
namespace Brimeto.GNSSDirect
{
    [CLSCompliantEx(true)]
    public sealed class Axis2D
    {
        public double Horizontal { get; internal set; }
        public double Vertical { get; internal set; }

        public Axis2D(double horizontal, double vertical)
        {
            Horizontal = horizontal;
            Vertical = vertical;
        }

        public Axis2D(Axis2D other)
        {
            Horizontal = other.Horizontal;
            Vertical = other.Vertical;
        }
    }
}
