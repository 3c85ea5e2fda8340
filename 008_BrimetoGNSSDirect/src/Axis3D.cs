/*
 * Three doubles named north, east and up, copied field by field by the second constructor; no
 * validation, and the setters are internal, so outside code cannot change them.
 */
namespace Brimeto.GNSSDirect
{
    [CLSCompliantEx(true)]
    public sealed class Axis3D
    {
        public double North { get; internal set; }
        public double East { get; internal set; }
        public double Up { get; internal set; }

        public Axis3D(double north, double east, double up)
        {
            North = north;
            East = east;
            Up = up;
        }

        public Axis3D(Axis3D other)
        {
            North = other.North;
            East = other.East;
            Up = other.Up;
        }
    }
}
