namespace Brimeto.PacificBay.GNSS.System.GNSS.Data
{
    /// <summary>
    /// The Bluetooth port implementation for receiver ports
    /// </summary>
    /// <seealso cref="Brimeto.PacificBay.GNSS.System.Core.IDeviceCapabilities" />
    public class BluetoothReceiverPort : ReceiverPort
    {
        #region Constructors


        /// <summary>
        /// Initializes a new instance of the <see cref="BluetoothReceiverPort"/> class.
        /// </summary>
        /// <param name="portIndex">The port index.</param>
        public BluetoothReceiverPort(int portIndex) : base(portIndex) { }


        /// <summary>
        /// Initializes a new instance of the <see cref="BluetoothReceiverPort"/> class.
        /// </summary>
        /// <param name="portIndex">The port index.</param>
        /// <param name="capabilties">The capabilties.</param>
        public BluetoothReceiverPort(int portIndex, PortCapabilitiesType capabilties) : base(portIndex, capabilties) { }

        /// <summary>
        /// Creates a clone of the Bluetooth receiver port.
        /// </summary>
        /// <returns>object.</returns>
        public override object Clone()
        {
            // The private copy constructor keeps the runtime type, so callers can still test the
            // clone for BluetoothReceiverPort.
            return new BluetoothReceiverPort(this);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BluetoothReceiverPort" /> class for clone operations.
        /// </summary>
        /// <param name="receiverPort">The receiver port.</param>
        private BluetoothReceiverPort(BluetoothReceiverPort receiverPort) : base(receiverPort) { }
        #endregion
    }
}
