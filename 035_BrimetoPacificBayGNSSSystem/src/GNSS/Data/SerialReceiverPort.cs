namespace Brimeto.PacificBay.GNSS.System.GNSS.Data
{
    /// <summary>
    /// The serial port inplemenation for receiver ports
    /// </summary>
    /// <seealso cref="Brimeto.PacificBay.GNSS.System.Core.IDeviceCapabilities" />
    public class SerialReceiverPort : ReceiverPort
    {
        #region Constructors


        /// <summary>
        /// Initializes a new instance of the <see cref="SerialReceiverPort"/> class.
        /// </summary>
        /// <param name="portIndex">The port index.</param>
        public SerialReceiverPort(int portIndex) : base(portIndex) { }


        /// <summary>
        /// Initializes a new instance of the <see cref="SerialReceiverPort"/> class.
        /// </summary>
        /// <param name="portIndex">The port index.</param>
        /// <param name="capabilties">The capabilties.</param>
        public SerialReceiverPort(int portIndex, PortCapabilitiesType capabilties) : base(portIndex, capabilties) { }

        /// <summary>
        /// Creates a clone of the serial receiver port.
        /// </summary>
        /// <returns>object.</returns>
        public override object Clone()
        {
            // The private copy constructor preserves the runtime type, so a clone is still a
            // SerialReceiverPort and not a plain ReceiverPort.
            return new SerialReceiverPort(this);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SerialReceiverPort" /> class for clone operations.
        /// </summary>
        /// <param name="receiverPort">The receiver port.</param>
        private SerialReceiverPort(SerialReceiverPort receiverPort) : base(receiverPort) {}
        #endregion
    }
}
