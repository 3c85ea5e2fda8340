/*
 * Turns the UBX messages gathered during boot into a ReceiverInfo and a capability set, publishes
 * both through Context, and then logs a summary of the detected device. MON-VER supplies the
 * device identity, through UBXDeviceInfoBuilder. CFG-PRT supplies the connected port. CFG-GNSS,
 * when the five-argument constructor was used, replaces the default constellation and band masks.
 * Each constructor validates its arguments before storing anything. Change then stops the boot
 * timer, builds both objects, publishes them, and logs only after publishing.
 */
using System;
using Brimeto.Logging;
using Brimeto.PacificBay.GNSS.System.Core;
using Brimeto.PacificBay.GNSS.System.GNSS.Capabilities;
using Brimeto.PacificBay.GNSS.System.GNSS.Data;
using Brimeto.PacificBay.GNSS.System.Protocols.UBX.ReceivedData;

namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX
{
    /// <summary>
    /// This state of the boot manager represents when a receiver has been successfully booted.
    /// </summary>
    internal sealed class UBXBootCompleteState : UBXBootManagerState
    {
        #region Method

        /// <summary>
        /// Constructor.
        /// </summary>
        public UBXBootCompleteState(string              deviceID,
                                    IVersionInfo        softwareVersion,
                                    ReceivedData_UBX_MON_VER   dataMONVER,
                                    ReceivedData_UBX_CFG_PRT   dataCFGPRT)
        {
            // Each argument is checked before any property is set, so Change can dereference
            // DataMONVER and DataCFGPRT without further null checks.
            if (String.IsNullOrEmpty(deviceID))
            {
                throw new ArgumentException();
            }

            if (null == softwareVersion)
            {
                throw new ArgumentNullException();
            }

            if (null == dataMONVER)
            {
                throw new ArgumentNullException();
            }
            if (null == dataCFGPRT)
            {
                throw new ArgumentNullException();
            }

            DeviceID        = deviceID;
            SoftwareVersion = softwareVersion;
            DataMONVER      = dataMONVER;
            DataCFGPRT      = dataCFGPRT;
            // A null CFG-GNSS here is what makes Change keep the default GPS|SBAS constellation
            // mask and the fixed L1|L1_OF|B1I band mask.
            DataCFGGNSS     = null;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public UBXBootCompleteState(string                          deviceID,
                                    IVersionInfo                    softwareVersion,
                                    ReceivedData_UBX_MON_VER        dataMONVER,
                                    ReceivedData_UBX_CFG_PRT        dataCFGPRT,
                                    ReceivedData_UBX_CFG_GNSS       dataCFGGNSS)
        {
            if (String.IsNullOrEmpty(deviceID))
            {
                throw new ArgumentException();
            }

            if (null == softwareVersion)
            {
                throw new ArgumentNullException();
            }

            if (null == dataMONVER)
            {
                throw new ArgumentNullException();
            }

            if (null == dataCFGPRT)
            {
                throw new ArgumentNullException();
            }

            // Unlike the four-argument constructor, this one throws on a null CFG-GNSS instead of
            // falling back to the default masks.
            if (null == dataCFGGNSS)
            {
                throw new ArgumentNullException();
            }

            DeviceID        = deviceID;
            SoftwareVersion = softwareVersion;
            DataMONVER      = dataMONVER;
            DataCFGPRT      = dataCFGPRT;
            DataCFGGNSS     = dataCFGGNSS;
        }

        /// <summary>
        /// Transits the current state to the appropriate state.
        /// </summary>
        public override void Change()
        {
            // The boot timer is stopped before the capabilities are built and published. The later
            // log lines run only after PublishBootComplete has returned.
            Log.Instance<UBXBootCompleteState>(this).Debug("[UBXBootCompleteState] Start");
            // Stop the boot timer
            Context.StopTimer();

            // Create ReceiverInfo
            ReceiverInfo  receiverInfo = new ReceiverInfo(UBXDeviceInfoBuilder.Build(DataMONVER))
                                            {
                                                // ReceiverID = 0x0112 = U-Blox protocol 1.12
                                                ReceiverID = 0x0112
                                            };

            #region Build receiver capabilities
            // Most capability fields below get fixed values for every device. Only the ports, the
            // GNSS and band masks, and the DGPS and PPP flags depend on the received messages or
            // on the device ID.
            var receiverCapabilities = new UBXReceiverCapabilities();

            // What we can assume for now
            // - fixed pwro pin followed by 60s shutdown = no low power 
            // - no smart battery
            // - cold boot = reset
            // - receiver will not reconnect automatically after reset
            // - configuration is required for correct data manipulation
            // - has internal antenna

            receiverCapabilities.PowerLevelCapable          = false;
            receiverCapabilities.HasSmartBattery            = false;
            receiverCapabilities.HasInternalAntenna         = true;
            receiverCapabilities.HasExternalAntenna         = false;
            receiverCapabilities.BluetoothCapable           = false;
            receiverCapabilities.ResetCapable               = true;
            receiverCapabilities.ResetRequiresReconnect     = false;
            receiverCapabilities.ResetWaitIntervalSecs      = 0;
            receiverCapabilities.ConfigurationCapable       = true;

            // Set up receiver port based on the connected port
            var currentPortID                               = (ReceivedData_UBX_CFG_PRT.PortID)DataCFGPRT.Data.PortID;
            // Through CreateReceiverPort, UART1 maps to serial 0, UART2 to serial 1 and USB to USB
            // 0. A None or unhandled port ID leaves ConnectedPort null.
            receiverCapabilities.ConnectedPort              = CreateReceiverPort(currentPortID);

            // Each handled case adds three ports in the order serial 0, serial 1, USB 0. The
            // connected port object fills its own slot, and the other two are new instances built
            // with NMEAOutput capability. For UART2, for example, the list is [serial 0 NMEA,
            // connected serial 1, USB 0 NMEA].
            var availablePorts = new global::System.Collections.Generic.List<ReceiverPort>(3);
            // A None or unhandled port ID adds nothing, so ReceiverPorts ends up as an empty
            // collection.
            switch (currentPortID)
            {
                case ReceivedData_UBX_CFG_PRT.PortID.UART1:
                    {
                        availablePorts.Add(receiverCapabilities.ConnectedPort);
                        ReceiverPort uartRecvPort = new SerialReceiverPort(1, ReceiverPort.PortCapabilitiesType.NMEAOutput);
                        availablePorts.Add(uartRecvPort);
                        ReceiverPort usbRecvPort = new USBReceiverPort(0, ReceiverPort.PortCapabilitiesType.NMEAOutput);
                        availablePorts.Add(usbRecvPort);
                        break;
                    }
                case ReceivedData_UBX_CFG_PRT.PortID.UART2:
                    {
                        ReceiverPort uartRecvPort = new SerialReceiverPort(0, ReceiverPort.PortCapabilitiesType.NMEAOutput);
                        availablePorts.Add(uartRecvPort);
                        availablePorts.Add(receiverCapabilities.ConnectedPort);
                        ReceiverPort usbRecvPort = new USBReceiverPort(0, ReceiverPort.PortCapabilitiesType.NMEAOutput);
                        availablePorts.Add(usbRecvPort);
                        break;
                    }
                case ReceivedData_UBX_CFG_PRT.PortID.USB:
                    {
                        ReceiverPort uartOneRecvPort = new SerialReceiverPort(0, ReceiverPort.PortCapabilitiesType.NMEAOutput);
                        availablePorts.Add(uartOneRecvPort);
                        ReceiverPort uartTwoRecvPort = new SerialReceiverPort(1, ReceiverPort.PortCapabilitiesType.NMEAOutput);
                        availablePorts.Add(uartTwoRecvPort);
                        availablePorts.Add(receiverCapabilities.ConnectedPort);
                        break;
                    }
            }

            // The list is wrapped read-only, so consumers of the capabilities cannot add or remove
            // ports.
            receiverCapabilities.ReceiverPorts = new global::System.Collections.ObjectModel.ReadOnlyCollection<ReceiverPort>(availablePorts);

            // GPS-only receivers U-Blox8-C060, U-Blox9-C001, U-Blox9-C008, U-Blox10-C6x0 
            // all share the same configuration. Note that we dont support filter frequencies
            // E1,E5a and E6 for Galileo either.
            receiverCapabilities.SupportedFrequencyBands = (uint)( FrequencyBand.L1 | FrequencyBand.L1_OF | FrequencyBand.B1I );
            // These defaults stay in effect only when no CFG-GNSS message was supplied.
            receiverCapabilities.SupportedGNSS           = (uint)( GNSSSignalConstellation.GPS | GNSSSignalConstellation.SBAS );

            // Add GNSS based on receiver configuration
            if (null != DataCFGGNSS)
            {
                // Both masks are cleared so that only enabled CFG-GNSS entries count. If no entry
                // has bit 0 set, both stay 0 rather than returning to the defaults.
                receiverCapabilities.SupportedGNSS           = 0;
                receiverCapabilities.SupportedFrequencyBands = 0;
                
                // Check for enabled UBX-GNSS constellations
                foreach (var entry in DataCFGGNSS.Data.GNSSConfigDataEntries)
                {
                    // Bit 0 of a block's flags enables its system.
                    if ((entry.Flags & 0x01) != 0)
                    {
                        // Each enabled system ORs in its constellation and band bit, and duplicates
                        // change nothing. For example, SBAS and Galileo entries give SBAS|GALILEO
                        // and L1|E1. System values without a case add nothing.
                        switch ((ReceivedData_UBX_CFG_GNSS.SystemType)entry.System)
                        {
                            case ReceivedData_UBX_CFG_GNSS.SystemType.SBAS:
                                {
                                    receiverCapabilities.SupportedGNSS           |= (uint)GNSSSignalConstellation.SBAS;
                                    receiverCapabilities.SupportedFrequencyBands |= (uint)FrequencyBand.L1;
                                } break;

                            case ReceivedData_UBX_CFG_GNSS.SystemType.Galileo:
                                {
                                    receiverCapabilities.SupportedGNSS           |= (uint)GNSSSignalConstellation.GALILEO;
                                    receiverCapabilities.SupportedFrequencyBands |= (uint)FrequencyBand.E1;
                                } break;

                            case ReceivedData_UBX_CFG_GNSS.SystemType.BeiDou:
                                {
                                    receiverCapabilities.SupportedGNSS           |= (uint)GNSSSignalConstellation.BEIDOU;
                                    receiverCapabilities.SupportedFrequencyBands |= (uint)FrequencyBand.B1I;
                                } break;

                            case ReceivedData_UBX_CFG_GNSS.SystemType.QZSS:
                                {
                                    receiverCapabilities.SupportedGNSS           |= (uint)GNSSSignalConstellation.QZSS;
                                    receiverCapabilities.SupportedFrequencyBands |= (uint)FrequencyBand.L1;
                                } break;

                            case ReceivedData_UBX_CFG_GNSS.SystemType.GLONASS:
                                {
                                    receiverCapabilities.SupportedGNSS           |= (uint)GNSSSignalConstellation.GLONASS;
                                    receiverCapabilities.SupportedFrequencyBands |= (uint)FrequencyBand.L1_OF;
                                } break;

                            // An entry whose system value is None contributes GPS and L1.
                            case ReceivedData_UBX_CFG_GNSS.SystemType.None:
                                {
                                    receiverCapabilities.SupportedGNSS           |= (uint)GNSSSignalConstellation.GPS;
                                    receiverCapabilities.SupportedFrequencyBands |= (uint)FrequencyBand.L1;
                                } break;
                        }
                    }
                }
            }

            // Differential capability and PPP shall be handled based on chipset type,
            // until we get a dynamic way of asking modules capabilities
            //
            // U-Blox8-C060: Built-in DGPS = YES, built-in PPP = NO
            // U-Blox9-C001: Built-in DGPS = NO,  built-in PPP = NO
            // NEO-7P      : Built-in DGPS = YES, built-in PPP = YES
            // NEO-6P      : Built-in DGPS = NO,  built-in PPP = YES
            switch (receiverInfo.DeviceID)
            {
                // The switch matches the uppercase ID produced by UBXDeviceInfoBuilder exactly.
                // For example, "NEO-7T", which the builder yields for major version 7 without
                // extensions, takes the default branch (DGPS yes, PPP no) rather than the "NEO-7P"
                // case.
                case "NEO-6P":
                    receiverCapabilities.DGPSCapable = false;
                    receiverCapabilities.PPPCapable = true;
                    break;
                case "NEO-7P":
                    receiverCapabilities.DGPSCapable = true;
                    receiverCapabilities.PPPCapable = true;
                    break;
                default:
                    receiverCapabilities.DGPSCapable = true;
                    receiverCapabilities.PPPCapable = false;
                    break;
            }
            // The remaining flags are the same for every device, whatever messages were received.
            receiverCapabilities.MultiHzPositionsCapable    = false;
            receiverCapabilities.RTXCapable                 = false;
            receiverCapabilities.SupportedLBand             = 0;
            receiverCapabilities.InternetRealtimeCapable    = true;
            receiverCapabilities.RTXInternetCapable         = false;
            receiverCapabilities.NTRIPInternetCapable       = true;
            receiverCapabilities.DirectInternetCapable      = true;
            receiverCapabilities.LBandSettingsCapable       = false;
            receiverCapabilities.DualRTXCapable             = false;
            receiverCapabilities.NMEAPortConfigCapable      = true;
            receiverCapabilities.InstallOptionCapable       = false;
            #endregion

            // Feed receiver info retrieved from the boot sequence into the app
            Context.PublishBootComplete(receiverInfo,receiverCapabilities);

            Log.Instance<UBXBootCompleteState>(this).Debug("[UBXBootCompleteState] Stop");

            // The block from here to the end only logs; it changes no state and runs after
            // publishing.
            Log.Instance<UBXBootCompleteState>(this).Debug("[UBXBootCompleteState] =============================== Detected Device ===============================");
            Log.Instance<UBXBootCompleteState>(this).DebugFormat("[UBXBootCompleteState] Device ID              : {0}", receiverInfo.DeviceID);
            Log.Instance<UBXBootCompleteState>(this).DebugFormat("[UBXBootCompleteState] Serial ID              : {0}", receiverInfo.SerialID);
            Log.Instance<UBXBootCompleteState>(this).DebugFormat("[UBXBootCompleteState] Protocol               : {0}", receiverInfo.Protocol);
            // The CFG-PRT port ID is cast again for logging. None is logged as DDC, and a value
            // without a case logs no port line at all.
            switch ((ReceivedData_UBX_CFG_PRT.PortID)DataCFGPRT.Data.PortID)
            {
                case ReceivedData_UBX_CFG_PRT.PortID.None:
                    Log.Instance<UBXBootCompleteState>(this).Debug("[UBXBootCompleteState] Connected Port ID      : DDC");
                    break;
                case ReceivedData_UBX_CFG_PRT.PortID.UART1:
                    Log.Instance<UBXBootCompleteState>(this).Debug("[UBXBootCompleteState] Connected Port ID      : UART1");
                    break;
                case ReceivedData_UBX_CFG_PRT.PortID.UART2:
                    Log.Instance<UBXBootCompleteState>(this).Debug("[UBXBootCompleteState] Connected Port ID      : UART2");
                    break;
                case ReceivedData_UBX_CFG_PRT.PortID.USB:
                    Log.Instance<UBXBootCompleteState>(this).Debug("[UBXBootCompleteState] Connected Port ID      : USB");
                    break;
            }
            // The firmware type is always logged as Release, in line with the builder always
            // setting AlphaBetaFirmware to false.
            Log.Instance<UBXBootCompleteState>(this).Debug("[UBXBootCompleteState] Firmware type          : " + "Release");
            // The product version line is skipped when ReceiverInfo has no product version.
            if (null != receiverInfo.ProductVersion)
            {
                Log.Instance<UBXBootCompleteState>(this).DebugFormat("[UBXBootCompleteState] Product Version        : {0}", receiverInfo.ProductVersion.Value);
            }
            Log.Instance<UBXBootCompleteState>(this).Debug("[UBXBootCompleteState] ===============================================================================");
        }

        /// <summary>
        /// Creates the receiver port for the given UBX port ID.
        /// </summary>
        public ReceiverPort CreateReceiverPort(ReceivedData_UBX_CFG_PRT.PortID ubxPortID)
        {
            // The method returns null for None and for any value without a case. Change stores
            // that null as ConnectedPort and adds no ports in that case.
            ReceiverPort connectedPort = null;
            switch (ubxPortID)
            {
                case ReceivedData_UBX_CFG_PRT.PortID.UART1:
                    {
                        // UART1 is serial index 0 and UART2 is index 1, the same numbering the
                        // available-port list in Change uses for its serial ports.
                        connectedPort = new SerialReceiverPort(0);
                    }
                    break;
                case ReceivedData_UBX_CFG_PRT.PortID.UART2:
                    {
                        connectedPort = new SerialReceiverPort(1);
                    }
                    break;
                case ReceivedData_UBX_CFG_PRT.PortID.USB:
                    {
                        connectedPort = new USBReceiverPort(0);
                    }
                    break;
                default:
                case ReceivedData_UBX_CFG_PRT.PortID.None:
                    break;
            }

            return connectedPort;
        }


        #endregion

        #region Property

        /// <summary>
        /// Device identification.
        /// This attribute specify the device ID based on the protocol.
        /// </summary>
        private string DeviceID
        {
            get;
            set;
        }

        /// <summary>
        /// This variable holds software version of the receiver.
        /// </summary>
        private IVersionInfo SoftwareVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Reference to the MON-VER UBX message.
        /// </summary>
        private ReceivedData_UBX_MON_VER DataMONVER
        {
            // The MON-VER message is the only input UBXDeviceInfoBuilder uses to build the
            // ReceiverInfo in Change.
            get;
            set;
        }

        /// <summary>
        /// Reference to the CFG-PRT UBX message.
        /// </summary>
        private ReceivedData_UBX_CFG_PRT DataCFGPRT
        {
            // Change reads the port ID from CFG-PRT twice: once to build the ports and once for
            // the log summary.
            get;
            set;
        }

        /// <summary>
        /// Reference to the CFG-GNSS UBX message.
        /// </summary>
        private ReceivedData_UBX_CFG_GNSS DataCFGGNSS
        {
            // This property is null only when the four-argument constructor was used, and Change
            // treats null as "use the default masks".
            get;
            set;
        }   
        #endregion
    } // End of class UBXBootCompleteState
} // End of namespace Brimeto.PacificBay.GNSS.System.Protocols.UBX
