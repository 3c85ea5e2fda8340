/*
 * Registers the UBX protocol under the ID "UBX" and acts as its factory: each call returns a new
 * UBXRecogniser for device detection or a new UBXReceiver bound to the given correction engine.
 */
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.GNSS.Core.CorrectionEngine;
using Brimeto.PacificBay.GNSS.System.DeviceDetection;
using Brimeto.PacificBay.GNSS.System.GNSS.Device;

namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX
{
  /// <summary>
  /// Provide support for the UBX protocol.
  /// </summary>
  public sealed class UBXProtocol : IGNSSProtocol
  {
    #region Properties

    public string ID { get { return "UBX"; } }

    #endregion

    #region IGNSSProtocol implementation

    public IDeviceRecogniser CreateRecogniser()
    {
      return new UBXRecogniser();
    }

    public IGNSSReceiver CreateReceiver(ICorrectionEngine correctionEngine)
    {
      return new UBXReceiver(correctionEngine);
    }

    #endregion
  }
}
