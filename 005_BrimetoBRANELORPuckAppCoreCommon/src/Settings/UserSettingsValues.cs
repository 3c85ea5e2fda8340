/*
 * Groups the enumerations for user setting choices; each enum's first member is zero, the value an
 * unset field holds.
 */
namespace Brimeto.BRANELOR.PuckApp.Core.Common.Settings
{
    public class UserSettingsValues
    {
        public enum UnitSystemType { Metric = 0, US };
        public enum PositionDisplayFormatType { Degrees = 0, DecimalDegrees };
        public enum StartUpConnectionType { LastUsed = 0, LocationServices };
        public enum SatelliteSelectionMethodType {Auto, ID, Custom};
        public enum CorrectionSourceInUse {None, RTX, NTRIP, Direct, SBAS};
    }
}
