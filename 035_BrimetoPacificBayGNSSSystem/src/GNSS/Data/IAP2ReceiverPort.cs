namespace Brimeto.PacificBay.GNSS.System.GNSS.Data
{
    /// <summary>
    /// The IAP2 port implementation for receiver ports
    /// </summary>
    /// <seealso cref="Brimeto.PacificBay.GNSS.System.Core.IDeviceCapabilities" />
    public class IAP2ReceiverPort : ReceiverPort
    {
        #region Constructors


        /// <summary>
        /// Initializes a new instance of the <see cref="IAP2ReceiverPort"/> class.
        /// </summary>
        /// <param name="portIndex">The port index.</param>
        public IAP2ReceiverPort(int portIndex) : base(portIndex) { }


        /// <summary>
        /// Initializes a new instance of the <see cref="IAP2ReceiverPort"/> class.
        /// </summary>
        /// <param name="portIndex">The port index.</param>
        /// <param name="capabilties">The capabilties.</param>
        public IAP2ReceiverPort(int portIndex, PortCapabilitiesType capabilties) : base(portIndex, capabilties) { }

        /// <summary>
        /// Creates a clone of the IAP2 receiver port.
        /// </summary>
        /// <returns>object.</returns>
        public override object Clone()
        {
            // The private copy constructor keeps the IAP2 port type on the clone, so type checks
            // on it behave as on the source.
            return new IAP2ReceiverPort(this);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IAP2ReceiverPort" /> class for clone operations.
        /// </summary>
        /// <param name="receiverPort">The receiver port.</param>
        private IAP2ReceiverPort(IAP2ReceiverPort receiverPort) : base(receiverPort) { }
        #endregion
    }
}
