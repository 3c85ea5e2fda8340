namespace Brimeto.GNSSDirect
{
    /// <summary>
    /// An object to express a 2D parameter
    /// </summary>
    /// <remarks>The values are reported in meters.</remarks>
    [CLSCompliantEx(true)]
    public sealed class Axis2D
    {
        /// <summary>
        /// The 2D horizontal axis reported in meters.
        /// </summary>
        public double Horizontal { get; internal set; }

        /// <summary>
        /// The 2D vertical axis reported in meters.
        /// </summary>
        public double Vertical { get; internal set; }

        /// <summary>
        /// The Axis2D constructor.
        /// </summary>
        public Axis2D(double horizontal, double vertical)
        {
            // Values are stored without range or sign checks; the unit is meters as the class
            // remarks state.
            this.Horizontal = horizontal;
            this.Vertical = vertical;
        }

        /// <summary>
        /// Copies values; a null argument throws NullReferenceException.
        /// </summary>
        public Axis2D(Axis2D other)
        {
            this.Horizontal = other.Horizontal;
            this.Vertical = other.Vertical;
        }
    }

    /// <summary>
    /// An object to express a 3D parameter
    /// </summary>
    /// <remarks>The values are reported in meters.</remarks>
    [CLSCompliantEx(true)]
    public sealed class Axis3D
    {
        /// <summary>
        /// The 3D north axis parameter reported in meters.
        /// </summary>
        public double North { get; internal set; }

        /// <summary>
        /// The 3D east axis parameter reported in meters.
        /// </summary>
        public double East { get; internal set; }

        /// <summary>
        /// The 3D up axis parameter reported in meters.
        /// </summary>
        public double Up { get; internal set; }

        /// <summary>
        /// Stores the three components as given, in meters, with no validation.
        /// </summary>
        public Axis3D(double north, double east, double up)
        {
            this.North = north;
            this.East = east;
            this.Up = up;
        }

        /// <summary>
        /// Copies values; a null argument throws NullReferenceException.
        /// </summary>
        public Axis3D(Axis3D other)
        {
            this.North = other.North;
            this.East = other.East;
            this.Up = other.Up;
        }
    }
}
