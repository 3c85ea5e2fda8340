/*
 * When the receiver workflow reports that a receiver is initialized, applies the saved NMEA output
 * to the matching port, but only if the user preference to output on connect is set. The port is
 * found by comparing NMEAConfigurator.GetPortName with the saved port name, and the saved message
 * types and version are sent at 1 Hz. Unlike NMEAConfigurator.Apply, it does not track apply
 * state. Dispose removes the workflow subscription.
 */
using System;
using System.Linq;
using Brimeto.GNSSDirect;
using Brimeto.Logging;
using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.Events;
using Brimeto.PacificBay.Core;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.NMEA
{
  public class NMEAStarter : IDisposable
  {
    private readonly IAppSettingsManager _settingsManager;

    private readonly ReceiverWorkflow _receiverWorkflow;

    private readonly NMEAConfigurator _nmeaConfigurator;

    private const int ONE_HERTZ = 1;

    public NMEAStarter (IAppSettingsManager settingsManager, ReceiverWorkflow receiverWorkflow, NMEAConfigurator nmeaConfigurator)
    {
      _settingsManager = settingsManager;

      _receiverWorkflow = receiverWorkflow;
      
      _nmeaConfigurator = nmeaConfigurator;

      _receiverWorkflow.ReceiverInitialized += OnReceiverInitialized;
    }

    public void Dispose ()
    {
      _receiverWorkflow.ReceiverInitialized -= OnReceiverInitialized;
    }

    private void OnReceiverInitialized (ReceiverWorkflow receiverWorkflow,
                                        BasicWorkflowEventArgs args)
    {
      try
      {
        // Each early return leaves the receiver's NMEA output as it is.
        if (!_settingsManager.UserSettings.UserPreferences.OutputNMEAOnConnect) return;

        var engine = receiverWorkflow.GNSSEngine;
        if (engine == null) return;

        string portName = _settingsManager.UserPreferences.NMEAOutputPortName;
        if (String.IsNullOrEmpty (portName)) return;

        var capabilities = engine.Details.Capabilities;
        // A port is used only if the receiver supports NMEA port configuration and the port itself
        // has the NMEAOutput capability.
        if (capabilities.NMEAPortConfigCapable && capabilities.ReceiverPorts != null)
        {
          foreach (var port in capabilities.ReceiverPorts)
          {
            string name = NMEAConfigurator.GetPortName (port);
            if ((port.PortCapabilities & ReceiverPort.PortCapabilitiesType.NMEAOutput) == ReceiverPort.PortCapabilitiesType.NMEAOutput &&
                name == portName)
            {
              var messages = _settingsManager.UserPreferences.NMEAOutputMessages
                .Select (nt => new NMEAOutputSettingsItem (nt, 1)).ToList();
              var version = _settingsManager.UserPreferences.NMEAOutputVersion;
              var outputSettings = new NMEAOutputSettings (port, version, messages);
              engine.ApplyNMEAOutputSettings (outputSettings);
              // Only the first port whose name matches is configured.
              break;
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Any failure is logged and not rethrown, so it does not reach the workflow that raised
        // the event.
        Log.Instance (this).Error (ex.Message, ex);
      }
    }
  }
}
