namespace Brimeto.PacificBay.GNSS.System.GNSS.Data
{
    /// <summary>
    /// The network socket port implementation for receiver ports
    /// </summary>
    /// <seealso cref="Brimeto.PacificBay.GNSS.System.Core.IDeviceCapabilities" />
    public class NetworkSocketReceiverPort : ReceiverPort
    {
        #region Constructors


        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkSocketReceiverPort"/> class.
        /// </summary>
        /// <param name="portIndex">The port index.</param>
        public NetworkSocketReceiverPort(int portIndex) : base(portIndex) { }


        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkSocketReceiverPort"/> class.
        /// </summary>
        /// <param name="portIndex">The port index.</param>
        /// <param name="capabilties">The capabilties.</param>
        public NetworkSocketReceiverPort(int portIndex, PortCapabilitiesType capabilties) : base(portIndex, capabilties) { }

        /// <summary>
        /// Creates a clone of the Network Socket receiver port.
        /// </summary>
        /// <returns>object.</returns>
        public override object Clone()
        {
            // The clone is built by the private copy constructor, so its runtime type stays
            // NetworkSocketReceiverPort.
            return new NetworkSocketReceiverPort(this);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkSocketReceiverPort" /> class for clone operations.
        /// </summary>
        /// <param name="receiverPort">The receiver port.</param>
        private NetworkSocketReceiverPort(NetworkSocketReceiverPort receiverPort) : base(receiverPort) { }
        #endregion
    }
}
