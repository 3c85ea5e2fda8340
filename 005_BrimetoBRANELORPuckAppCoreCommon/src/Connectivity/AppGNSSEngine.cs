using Brimeto.GNSSDirect;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity
{
  /// <summary>
  /// App-specific wrapper class for IGNSSEngine. (Access to platform-specific USB Device and Bluetooth Socket which
  /// are an integral part of the App specification is disabled in IGNSSEngine. They are available only in inherited IGNSSEngine.)
  /// </summary>
  public class AppGNSSEngine : AppGNSSEngineBase, IGNSSEngine
  {
    public AppGNSSEngine (IGNSSEngine gnssEngine)
      : base (gnssEngine)
    { }

    /// <summary>
    /// Forwards to the wrapped engine with no checks of its own.
    /// </summary>
    public void ApplyNMEAOutputSettings (NMEAOutputSettings nmeaOutputSettings)
    {
      GNSSEngine.ApplyNMEAOutputSettings (nmeaOutputSettings);
    }
  }
}
