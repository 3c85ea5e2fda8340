namespace Brimeto.PacificBay.GNSS.System.GNSS.Data
{
    /// <summary>
    /// The USB port implementation for reciver ports
    /// </summary>
    /// <seealso cref="Brimeto.PacificBay.GNSS.System.Core.IDeviceCapabilities" />
    public class USBReceiverPort : ReceiverPort
    {
        #region Constructors


        /// <summary>
        /// Initializes a new instance of the <see cref="USBReceiverPort"/> class.
        /// </summary>
        /// <param name="portIndex">The port index.</param>
        public USBReceiverPort(int portIndex) : base(portIndex) { }


        /// <summary>
        /// Initializes a new instance of the <see cref="USBReceiverPort"/> class.
        /// </summary>
        /// <param name="portIndex">The port index.</param>
        /// <param name="capabilties">The capabilties.</param>
        public USBReceiverPort(int portIndex, PortCapabilitiesType capabilties) : base(portIndex, capabilties) { }

        /// <summary>
        /// Creates a clone of the USB receiver port.
        /// </summary>
        /// <returns>object.</returns>
        public override object Clone()
        {
            // Going through the private copy constructor keeps the USB port type on the clone, not
            // the ReceiverPort base type.
            return new USBReceiverPort(this);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="USBReceiverPort" /> class for clone operations.
        /// </summary>
        /// <param name="receiverPort">The receiver port.</param>
        private USBReceiverPort(USBReceiverPort receiverPort) : base(receiverPort) { }
        #endregion
    }
}
