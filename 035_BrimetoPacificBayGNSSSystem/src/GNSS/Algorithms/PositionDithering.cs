/*
 * Applies a core dithering algorithm to a position solution passed by reference. It checks that
 * the solution has a position, a known solution mode, sigmas and a week/time. It then copies
 * latitude, longitude, altitude and the east/north/up sigmas into locals, and hands them, with the
 * week and the time of week in milliseconds, to the core Dither. Only if that call succeeds does
 * it replace the solution's Position, QAQCInfo and Augmentation with new objects. On any failure
 * it returns false and leaves the solution untouched.
 */
using Brimeto.PacificBay.GNSS.Core.Data;
using Brimeto.PacificBay.GNSS.Core.Data.Epoch;
using Brimeto.Logging;


namespace Brimeto.PacificBay.GNSS.System.GNSS.Algorithms
{
    /// <summary>
    /// Class to convert an integer PositionSolution into a dithered PositionSolution
    /// </summary>
    public class PositionDithering
    {
        /// <summary>
        /// Core algorithm instance built once with the horizontal and vertical precisions; every
        /// Dither call on this wrapper goes through it.
        /// </summary>
        Brimeto.PacificBay.GNSS.Core.Algorithms.PositionDithering _positionDithering;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="horizPrecision">Horizontal Percision</param>
        /// <param name="vertPrecision">Vertical Percision</param>
        public PositionDithering(double horizPrecision, double vertPrecision)
        {
            _positionDithering = new Brimeto.PacificBay.GNSS.Core.Algorithms.PositionDithering(horizPrecision, vertPrecision);
        }

        /// <summary>
        /// Convert an integer position to a dithered position
        /// </summary>
        /// <param name="positionSolution">The position to dither</param>
        /// <returns>True if the positionSolution is dithered, otherwise false</returns>
        public bool Dither(ref IPositionSolution positionSolution)
        {
            // The null solution is tested first so the member accesses after it cannot throw, and
            // each later check logs the first missing input it finds.
            if ((positionSolution == null) || (positionSolution.Position == null) ||
                (positionSolution.SolutionMode == PositionSolutionModeType.Unknown))
            {
                Log.Instance(this).Debug("[Status] Position - unable generate dithered position, cause: No position.");
                return false;
            }

            if (positionSolution.QAQCInfo == null)
            {
                Log.Instance(this).Debug("[Status] Position - unable generate dithered position, cause: No sigmas.");
                return false;
            }

            if (positionSolution.WeekTime == null)
            {
                Log.Instance(this).Debug("[Status] Position - unable generate dithered position, cause: No week/time.");
                return false;
            }

            // The values are copied into locals because the core method takes them by ref, so the
            // solution's own objects are not altered until the core call has succeeded.
            double lat = positionSolution.Position.Latitude;
            double lon = positionSolution.Position.Longitude;
            double alt = positionSolution.Position.Altitude;
            double east = positionSolution.QAQCInfo.East;
            double north = positionSolution.QAQCInfo.North;
            double up = positionSolution.QAQCInfo.Up;

            // If the core algorithm rejects the input, false is returned with no log here and
            // nothing on the solution changed.
            if (!_positionDithering.Dither(positionSolution.WeekTime.Week,
                                           positionSolution.WeekTime.TimeOfWeekMS,
                                           ref lat,
                                           ref lon,
                                           ref alt,
                                           ref east,
                                           ref north,
                                           ref up))
            {
                return false;
            }

            // AltitudeIsHAE is read from the old Position before it is replaced, so the altitude
            // datum flag carries over to the dithered position.
            positionSolution.Position = new Position3D(lat, lon, alt, positionSolution.Position.AltitudeIsHAE);
            positionSolution.QAQCInfo = new Axis3D(east, north, up);
            // The incoming augmentation is discarded and replaced with a fixed descriptor: every
            // field is not applicable except static occupation and twin frequency.
            positionSolution.Augmentation = new Augmentation(Augmentation.SolutionType.NotApplicable,
                                                              Augmentation.EngineType.NotApplicable,
                                                              Augmentation.SourceType.NotApplicable,
                                                              Augmentation.OccupationType.Static,
                                                              Augmentation.FrequencyType.TwinFrequency,
                                                              Augmentation.NetworkType.NotApplicable,
                                                              Augmentation.RTXType.NotApplicable);

            return true;
        }
    }
}
