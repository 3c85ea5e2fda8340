using System;
using System.Collections.ObjectModel;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.GNSS.Core.Data;
using Brimeto.PacificBay.GNSS.System.Core;

namespace Brimeto.PacificBay.GNSS.System.GNSS.Data
{
    /// <summary>
    /// Sourced from: DeviceCapabilities sub-section of the Initialise transaction.
    /// </summary>
    public interface IReceiverCapabilities : IDeviceCapabilities
                                             , ICloneable
    {
        #region PowerLevelCapable
        /// <summary>
        /// Is the device powered by a power level.
        /// </summary>
        bool PowerLevelCapable { get; }
        #endregion

        #region BatteryCapable
        /// <summary>
        /// Is the device battery capable.
        /// </summary>
        bool HasSmartBattery { get; }
        #endregion

        #region InternalAntennaCapable
        /// <summary>
        /// Does the device have an internal antenna.
        /// </summary>
        bool HasInternalAntenna { get; }
        #endregion

        #region ExternalAntennaCapable
        /// <summary>
        /// Does the device have an external antenna.
        /// </summary>
        bool HasExternalAntenna { get; }
        #endregion

        #region BluetoothCapable
        /// <summary>
        /// Does the device support bluetooth.
        /// </summary>
        bool BluetoothCapable { get; }
        #endregion

        #region ResetCapable
        /// <summary>
        /// Is the device reset capable.
        /// </summary>
        bool ResetCapable{ get;}
        #endregion

        #region ResetRequiresReconnect
        /// <summary>
        /// Does the device require a reconnection after a reset
        /// </summary>
        bool ResetRequiresReconnect { get; }
        #endregion

        #region ResetWaitIntervalSecs
        /// <summary>
        /// Number of seconds the device will take for a reset and a re-connect.
        /// </summary>
        uint ResetWaitIntervalSecs { get; }
        #endregion

        #region ConfigurationCapable
        /// <summary>
        /// Can the device be configured.
        /// </summary>
        bool ConfigurationCapable { get; }
        #endregion

        #region ConnectedPort
        /// <summary>
        /// The Port on which the driver connects to the device.
        /// </summary>
        ReceiverPort ConnectedPort { get; }
        #endregion

        #region PortCapabilities
        /// <summary>
        /// A set of all the available Ports on the device.
        /// </summary>
        ReadOnlyCollection<ReceiverPort> ReceiverPorts { get; }
        #endregion

        #region GNSS
        /// <summary>
        /// Which satelite system the device supports.
        /// </summary>
        uint SupportedGNSS { get; }
        #endregion

        #region SupportedFrequencyBands
        /// <summary>
        /// Which frequency bands the device supports e.g: L1, L2 or L5.
        /// </summary>
        uint SupportedFrequencyBands { get; }
        #endregion

        #region MultiHzPositionsCapable
        /// <summary>
        /// Does the device support multiple Hz positions.
        /// </summary>
        bool MultiHzPositionsCapable { get; }
        #endregion

        #region RTXCapable
        /// <summary>
        /// Does the device have Brimeto RTX.
        /// </summary>
        bool RTXCapable { get; }
        #endregion

        #region SupportedLBand
        /// <summary>
        /// Which lband options do the device support 
        /// </summary>
        uint SupportedLBand { get; }

        #endregion

        #region InternetRealtimeCapable
        /// <summary>
        /// Does the device support internet realtime corrections.
        /// </summary>
        bool InternetRealtimeCapable { get; set; }
        #endregion

        #region RTXInternetCapable
        /// <summary>
        /// Does the device support RTX corrections over the internet.
        /// </summary>
        bool RTXInternetCapable { get; set; }
        #endregion

        #region NTRIPInternetCapable
        /// <summary>
        /// Does the device support NTRIP corrections over the internet.
        /// </summary>
        bool NTRIPInternetCapable { get; set; }
        #endregion

        #region DirectInternetCapable
        /// <summary>
        /// Whether the device takes corrections straight from an internet source.
        /// </summary>
        bool DirectInternetCapable { get; set; }
        #endregion

        #region LBandSettingsCapable
        /// <summary>
        /// Can the device configured for LBand settings
        /// </summary>
        bool LBandSettingsCapable { get; set; }
        #endregion

        #region DualRTXCapable
        /// <summary>
        /// Does the device support Dual RTX corrections.
        /// </summary>
        bool DualRTXCapable { get; set; }
        #endregion

        #region NMEAPortConfigCapable
        /// <summary>
        /// Does the device support NMEA Port configuration.
        /// </summary>
        bool NMEAPortConfigCapable { get; set; }
        #endregion

        #region InstallOptionCapable
        /// <summary>
        /// Does the device support application defined install of corrections
        /// </summary>
        bool InstallOptionCapable { get; set; }
        #endregion

        #region HasSystemConfigCapable
        /// <summary>
        /// Whether system configuration can be sent to the device.
        /// </summary>
        bool SystemConfigCapable { get; set; }
        #endregion

        #region LBandCapable
        /// <summary>
        /// Does the device support LBand Corrections
        /// </summary>
        bool LBandCapable { get; }
        #endregion

        #region OmniSTARLBandCapable
        /// <summary>
        /// Does the device Omni Star LBand Corrections
        /// </summary>
        bool OmniSTARLBandCapable { get; }
        #endregion

        #region RTXLBandCapable
        /// <summary>
        /// Does the device RTX LBand Corrections
        /// </summary>
        bool RTXLBandCapable { get; }
        #endregion
    }
}
