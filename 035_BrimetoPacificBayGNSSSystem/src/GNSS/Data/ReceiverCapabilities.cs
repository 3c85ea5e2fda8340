using System;
using System.Collections.ObjectModel;
using Brimeto.PacificBay.GNSS.System.Core;


namespace Brimeto.PacificBay.GNSS.System.GNSS.Data
{
    /// <summary>
    /// Class to hold GNSS receiver capability and provision values
    /// </summary>
    /// <seealso cref="Brimeto.PacificBay.GNSS.System.Core.IDeviceCapabilities" />
    /// <remarks>
    /// Contains all supported capabilities of a given receiver to be used by applications.
    /// </remarks>
    public class ReceiverCapabilities : IReceiverCapabilities
    {
        #region Public Members

        /// <summary>
        /// Check if the receiver supports dynamic power regulation
        /// </summary>
        public bool PowerLevelCapable
        {
            get;
            set;
        }

        /// <summary>
        /// Check if the receiver supports it's own battery system
        /// </summary>
        public bool HasSmartBattery
        {
            get;
            set;
        }

        /// <summary>
        /// Check if the receiver has an internal antenna
        /// </summary>
        public bool HasInternalAntenna
        {
            get;
            set;
        }

        /// <summary>
        /// Describes if the receiver is plugged into a receiver barrel
        /// </summary>
        public bool HasExternalAntenna
        {
            get;
            set;
        }

        /// <summary>
        /// Check if the receiver is able to send data via Bluetooth
        /// </summary>
        public bool BluetoothCapable
        {
            get;
            set;
        }

        /// <summary>
        /// Check if the receiver is able to be reset
        /// </summary>
        public bool ResetCapable
        {
            get;
            set;
        }

        /// <summary>
        /// Check if the receiver needs to be reconnected after a reset
        /// </summary>
        public bool ResetRequiresReconnect
        {
            get;
            set;
        }

        /// <summary>
        /// The time the receiver will wait after reset before accepting new commands
        /// </summary>
        public uint ResetWaitIntervalSecs
        {
            // A value of zero means there is no wait after a reset. This is the default.
            get;
            set;
        }

        /// <summary>
        /// Check if the receiver can be configured
        /// </summary>
        public bool ConfigurationCapable
        {
            get;
            set;
        }

        /// <summary>
        /// The physical port number the receiver is connected via
        /// </summary>
        public ReceiverPort ConnectedPort
        {
            // This stays null until it is set, so callers must check before use.
            get;
            set;
        }

        /// <summary>
        /// A collection of all the physical ports that is supported by the receiver
        /// </summary>
        public ReadOnlyCollection<ReceiverPort> ReceiverPorts
        {
            // This stays null by default, not empty, so a null check is required.
            get;
            set;
        }

        /// <summary>
        /// Bitmap of supported GNSS systems
        /// </summary>
        /// <remarks>Use (1 &lt;&lt; n) to test for the availability of each  system</remarks>
        public uint SupportedGNSS
        {
            // Bit n set means GNSS system n is supported. For example, 5 (binary 101) means
            // systems 0 and 2.
            get;
            set;
        }

        /// <summary>
        /// Bitmap of supported GNSS frequency bands
        /// </summary>
        /// <remark>Use (1 &lt;&lt; n) to test for the availability of each frequency band</remark>
        public uint SupportedFrequencyBands
        {
            get;
            set;
        }

        /// <summary>
        /// Check if the receiver supports the ability to produce multiple (i.e. 1, 5, 10 Hz) position outputs
        /// </summary>
        public bool MultiHzPositionsCapable
        {
            get;
            set;
        }

        /// <summary>
        /// Check if the receiver supports RTX corrections
        /// </summary>
        public bool RTXCapable
        {
            get;
            set;
        }

        /// <summary>
        /// Check if the receiver supports correction feeds via satellite
        /// </summary>
        public uint SupportedLBand
        {
            // This is a bitmask, not a flag. Bit 0 marks OmniSTAR or generic L-Band and bit 1
            // marks RTX; the L-Band capability properties below are derived from it.
            get;
            set;
        }

        /// <summary>
        /// Check if the receiver supports corrections via Internet
        /// </summary>
        public bool InternetRealtimeCapable
        {
            get;
            set;
        }

        /// <summary>
        /// Check if the receiver supports RTX corrections via Internet
        /// </summary>
        public bool RTXInternetCapable
        {
            get;
            set;
        }

        /// <summary>
        /// Check if the receiver supports NTRIP corrections via Internet
        /// </summary>
        public bool NTRIPInternetCapable
        {
            get;
            set;
        }

        /// <summary>
        /// Check if the receiver supports connections to the Internet
        /// </summary>
        public bool DirectInternetCapable
        {
            get;
            set;
        }

        /// <summary>
        /// Check if the receiver supports L-Band corrections
        /// </summary>
        public bool LBandSettingsCapable
        {
            get;
            set;
        }

        /// <summary>
        /// Check if the receiver supports dual RTX corrections sources
        /// </summary>
        public bool DualRTXCapable
        {
            get;
            set;
        }

        /// <summary>
        /// Check if the receiver provides a method for configuring the NMEA port settings
        /// </summary>
        public bool NMEAPortConfigCapable
        {
            get;
            set;
        }

        /// <summary>
        /// Check if the receiver provides a method get the install options
        /// </summary>
        public bool InstallOptionCapable
        {
            get;
            set;
        }

        /// <summary>
        /// Check if the receiver provides a method for configuring the device system setup settings
        /// </summary>
        public bool SystemConfigCapable
        {
            get;
            set;
        }

        /// <summary>
        /// L-Band capability flag (false if not capable, true if capable)
        /// </summary>
        public bool LBandCapable
        {
            get
            {
                // Any set bit in SupportedLBand counts as L-Band capable, including bits that no
                // property here reads.
                if (SupportedLBand == 0)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// OmniSTAR (or generic L-Band) correction capability flag (false if not capable, true otherwise)
        /// </summary>
        public bool OmniSTARLBandCapable
        {
            get
            {
                // Only bit 0 is tested. For example, SupportedLBand = 3 gives true here and true
                // for RTX as well.
                if ((SupportedLBand & 1u) != 1u)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// RTX correction capability flag (false if not capable, true otherwise)
        /// </summary>
        public bool RTXLBandCapable
        {
            get
            {
                // Only bit 1 is tested. For example, SupportedLBand = 1 gives false here.
                if ((SupportedLBand & 2u) != 2u)
                    return false;
                return true;
            }
        }

        #endregion


        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ReceiverCapabilities"/> class
        /// </summary>
        /// <remarks>
        /// Parameters and capabilities are initialised to defaults that reflect a receiver that does not posses the capability
        /// </remarks>
        public ReceiverCapabilities()
        {
            PowerLevelCapable = false;
            HasSmartBattery = false;
            HasInternalAntenna = false;
            HasExternalAntenna = false;
            BluetoothCapable = false;
            ResetCapable = false;
            ResetRequiresReconnect = false;
            ResetWaitIntervalSecs = 0;
            ConfigurationCapable = false;
            // The default is null, not an empty value, so every consumer must handle null for both
            // port members.
            ConnectedPort = null;
            ReceiverPorts = null;
            SupportedGNSS = 0;
            SupportedFrequencyBands = 0;
            MultiHzPositionsCapable = false;
            RTXCapable = false;
            SupportedLBand = 0;
            InternetRealtimeCapable = false;
            RTXInternetCapable = false;
            NTRIPInternetCapable = false;
            DirectInternetCapable = false;
            LBandSettingsCapable = false;
            DualRTXCapable = false;
            NMEAPortConfigCapable = false;
            InstallOptionCapable = false;
            SystemConfigCapable = false;
        }

        #endregion


        /// <summary>
        /// Create a clone of this receiver capabilities
        /// </summary>
        public virtual object Clone()
        {
            // The copy is shallow: ConnectedPort and ReceiverPorts are shared with the source
            // object, not cloned.
            return new ReceiverCapabilities(this);
        }


        #region ICloneable implementation

        /// <summary>
        /// Create a clone of this receiver capabilities
        /// </summary>
        protected ReceiverCapabilities(ReceiverCapabilities other)
        {
            // Cloning only ever passes this, so the null check matters only for subclasses that
            // call this constructor directly.
            if (other == null)
            {
                throw new ArgumentNullException("ReceiverCapabilities parameter is null");
            }

            PowerLevelCapable = other.PowerLevelCapable;
            HasSmartBattery = other.HasSmartBattery;
            HasInternalAntenna = other.HasInternalAntenna;
            HasExternalAntenna = other.HasExternalAntenna;
            BluetoothCapable = other.BluetoothCapable;
            ResetCapable = other.ResetCapable;
            ResetRequiresReconnect = other.ResetRequiresReconnect;
            ResetWaitIntervalSecs = other.ResetWaitIntervalSecs;
            ConfigurationCapable = other.ConfigurationCapable;
            // The port references are copied as they are, so the clone and the source object share
            // the same port instances.
            ConnectedPort = other.ConnectedPort;
            ReceiverPorts = other.ReceiverPorts;
            SupportedGNSS = other.SupportedGNSS;
            SupportedFrequencyBands = other.SupportedFrequencyBands;
            MultiHzPositionsCapable = other.MultiHzPositionsCapable;
            RTXCapable = other.RTXCapable;
            SupportedLBand = other.SupportedLBand;
            InternetRealtimeCapable = other.InternetRealtimeCapable;
            RTXInternetCapable = other.RTXInternetCapable;
            NTRIPInternetCapable = other.NTRIPInternetCapable;
            DirectInternetCapable = other.DirectInternetCapable;
            LBandSettingsCapable = other.LBandSettingsCapable;
            DualRTXCapable = other.DualRTXCapable;
            NMEAPortConfigCapable = other.NMEAPortConfigCapable;
            InstallOptionCapable = other.InstallOptionCapable;
            SystemConfigCapable = other.SystemConfigCapable;
        }

        #endregion
    }
}
